using jData.events;

namespace IxroVex.Favorites
{
	public partial class FavoritesBusinessLogic
	{
		/// <summary>
		/// A change of the lists (new, deleted, renamed, coloured, activated) reloads them all.
		/// </summary>
		private async void FavListMessageEventHandler(TormeraAPIEventBase tormeraEvent)
		{
			await RefreshViewAsync();
		}

		/// <summary>
		/// A change of the active list's entries reloads that list.
		/// </summary>
		private async void FavoritesMessageEventHandler(TormeraAPIEventBase tormeraEvent)
		{
			await RefreshFavoritesAsync(dataModel.ActiveList, true);
		}
	}
}
