/*
 * Wishlist tab model that exposes itself as its own wish tree and holds track count and artist
 * settings for automatic music selection.
 */
using IxroVex;

namespace Wishlist
{
	public class AutoMusicTabDataModel : WishesVisualTreeDataModel { 
		
		public AutoMusicTabDataModel()
			: base(false)
		{
		}
		
		/// <summary>
		/// Defaults to 1000 tracks.
		/// </summary>
		private int tracksCount = 1000;
		
		public IxroVex.ArtistWishesSelectionType ArtistWishesSelection { get; set; } = ArtistWishesSelectionType.LoadEverything;
		
		/// <summary>
		/// Plain field, so changes raise no notification.
		/// </summary>
		public int MaxTracksPerArtist = -1;

		public WishesVisualTreeDataModel WishesTree { get { return this; } }
		/// <summary>
		/// Each setter goes through SetAndNotify with the property's name.
		/// </summary>
		public int TracksCount { get { return tracksCount; } set { SetAndNotify(ref tracksCount, value, "TracksCount"); } }
		double artistsSpread = 0.5;
		public double ArtistsSpread { get { return artistsSpread; } set { SetAndNotify(ref artistsSpread, value, "ArtistsSpread"); } }
		double artistsImportance = 0.5;
		public double ArtistsImportance { get { return artistsImportance; } set { SetAndNotify(ref artistsImportance, value, "ArtistsImportance"); } }
		
	}
}
