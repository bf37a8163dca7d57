/*
 * Shared view state for the favourites: the collection of all lists and the current active list.
 * Changes are published in three ways: the "ActiveList" property notification,
 * ActiveListPropertyChanged for the list's own property changes, and DataChanged when its
 * favourites are reloaded.
 */
using ManagedInterfaces;
using System;
using System.Linq;

namespace IxroVex.Favorites
{
	public class FavoritesDataModel : BindableObject
	{
		public static FavoritesDataModel Instance { get; } = new FavoritesDataModel();

		public event System.ComponentModel.PropertyChangedEventHandler ActiveListPropertyChanged;
		public event EventHandler DataChanged;

		private FavoriteListItem activeList;

		private void ActiveList_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			ActiveListPropertyChanged?.Invoke(this, e);
		}

		public void UpdateActiveList()
		{
			// Picks the first list flagged active, or null when none is, so several active flags
			// resolve to the earliest one.
			ActiveList = AllFavLists.FirstOrDefault(l => l.IsActive);
		}

		public void TriggerDataChanged()
		{
			DataChanged?.Invoke(this, EventArgs.Empty);
		}

		#region Properties
		public System.Collections.ObjectModel.ObservableCollection<FavoriteListItem> AllFavLists { get; } = new System.Collections.ObjectModel.ObservableCollection<FavoriteListItem>();

		/// <summary>
		/// Looks up a favourite only within the active list, with an exact case-sensitive id match.
		/// Returns null when there is no active list or no match.
		/// </summary>
		public IFavoriteItem this[string uid]
		{
			get
			{
				var activeList = ActiveList;
				if (activeList == null)
					return null;

				return activeList.Favorites.FirstOrDefault(f => f.Uid == uid);
			}
		}

		public FavoriteListItem ActiveList
		{
			get
			{
				return activeList;
			}

			// The PropertyChanged subscription moves from the old list to the new one, so only the
			// current list's changes are forwarded. Both notifications fire only when the
			// reference actually changes.
			private set
			{
				if (activeList != value)
				{
					if (activeList != null)
						activeList.PropertyChanged -= ActiveList_PropertyChanged;

					activeList = value;

					if (activeList != null)
						activeList.PropertyChanged += ActiveList_PropertyChanged;

					Notify("ActiveList");
					ActiveListPropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("ActiveList"));
				}
			}
		}
		#endregion
	}
}
