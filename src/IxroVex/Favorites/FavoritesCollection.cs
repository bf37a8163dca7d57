/*
 * Groups the artist and stream favourites of one list into two observable collections. Enumeration
 * yields all artists first, then all streams, through the shared IFavoriteItem interface.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace IxroVex.Favorites
{
	public class FavoritesCollection : IEnumerable<IFavoriteItem>
	{
		public ObservableCollection<Artist> Artists { get; } = new ObservableCollection<Artist>();
		public ObservableCollection<Stream> Streams { get; } = new ObservableCollection<Stream>();

		public IEnumerator<IFavoriteItem> GetEnumerator()
		{
			return this.Artists.OfType<IFavoriteItem>().Concat(this.Streams).GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public bool IsFavorite(string uid)
		{
			// Ids are compared ordinally, ignoring case, across both artists and streams.
			return this.Any(f => string.Equals(uid, f.Uid, System.StringComparison.OrdinalIgnoreCase));
		}
	}
}
