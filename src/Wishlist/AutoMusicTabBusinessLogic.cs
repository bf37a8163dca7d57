/*
 * Runs the wishlist behind the auto-music tab as one shared instance. The constructor registers a
 * passive action for the auto-audio tab, and initAutoMusicTab subscribes two wishlist message
 * handlers that stopAutoMusicTab later removes. initAutoTabWishlist fetches the tab's wishlist,
 * makes it the wishes tree's parent and regenerates its wishes. Wishlist replace events are moved
 * to the UI thread and, when their id matches the parent, update it and push its fulfilling state
 * to the action status and the music organizer flag.
 */
using IxroVex;
using IxroVex.Favorites;
using IxroVex.TormeraEvents;
using IxroVex.TormeraServerAPI;
using BelsaTra.BaseServices.DebugUtils;
using jData.events.List;
using jData.wishlist;
using ManagedInterfaces;
using BelsaTra.Utils;
using System.Linq;
using System.Threading.Tasks;

namespace Wishlist
{
	public class AutoMusicTabBusinessLogic
	{
		/// <summary>
		/// The constructor is private, so every caller shares this instance and its DataModel.
		/// </summary>
		public static AutoMusicTabBusinessLogic Instance { get; } = new AutoMusicTabBusinessLogic();

		public AutoMusicTabDataModel DataModel { get; } = new AutoMusicTabDataModel();

		ITormeraAction tormeraLedPassiveAction = null;							/// ленька, что фулфиллинг всех вишлистов в автотабе идёт

		ITormeraInterfaces tormeraInterfaces = null;


		private AutoMusicTabBusinessLogic()
		{
			// Registered once here; stopAutoMusicTab unregisters this same object.
			tormeraLedPassiveAction = TormeraActionsMaster.Instance.registerPassiveAction(TormeraTabs.AUTO_AUDIO, "AutoTab");
		}


		public void initAutoMusicTab(ITormeraInterfaces tormeraInterfaces)
		{
			this.tormeraInterfaces = tormeraInterfaces;

			// Wish-level messages go straight to the wishes tree, while wishlist-level messages
			// pass through this class so it can refresh the fulfilling status.
			TormeraEventsFacade.Instance.AddMessageListener("wishlist", "automusic_wishes", DataModel.WishesTree.WishesAPIMessageEventsHandler);
			TormeraEventsFacade.Instance.AddMessageListener("wishlist", "automusic_wishlist", WishlistAPIMessageEventsHandler);
		}

		public ITormeraInterfaces getTormeraInterfaces()
		{
			return tormeraInterfaces;
		}


		public void stopAutoMusicTab()
		{
			tormeraLedPassiveAction.unregisterAction();

			// Method-group delegates compare equal by target and method, so these calls remove the
			// handlers added in initAutoMusicTab.
			TormeraEventsFacade.Instance.RemoveMessageListener("wishlist", "automusic_wishes", DataModel.WishesTree.WishesAPIMessageEventsHandler);
			TormeraEventsFacade.Instance.RemoveMessageListener("wishlist", "automusic_wishlist", WishlistAPIMessageEventsHandler);
		}


		// Метод синхронный, вызовем его из кода инициализации в отдельном таске в фоне, чтобы не вешать интерфейс большую часть запуска Аудиалса, когда вкладка автомузыки не активна.
		public void initAutoTabWishlist(string clientUID)
		{
			using (new ScopedTraceNET("AutoMusicTabBusinessLogic.initAutoTabWishlist"))
			{
				DataModel.WishesTree.MyClientUID = clientUID;

				Task<jData.wishlist.Wishlist> task = WishlistAPI.getAutoMusicWishlistAsync(clientUID);
				// Wait blocks the calling thread until the fetch completes; a failure in the task
				// is thrown here wrapped in an AggregateException.
				task.Wait();

				// With a null result the tree gets only the client UID and no parent wishlist, so
				// regenerateAutoTabWishes does nothing.
				if (task.Result != null)
				{
					var autoTabWishlist = new WishlistItem(task.Result, clientUID);
					DataModel.WishesTree.setParentWishlist(autoTabWishlist);

					DataModel.WishesTree.refreshWishesView(false, null);

					// Passing false lets generation run only while the wishlist is idle.
					regenerateAutoTabWishes(false);
				}
			}
		}




		private void WishlistAPIMessageEventsHandler(jData.events.TormeraAPIEventBase tormeraEvent)
		{
			if (tormeraEvent is ListAPIEventBase listEvent)
			{
				if (listEvent is ReplaceItems replaceEvent)
				{
					// OfType drops items that are not wishlists, and only the first wishlist found
					// is handled.
					var replacedWishlists = replaceEvent.data.OfType<jData.wishlist.Wishlist>().ToList();
					if (replacedWishlists.Count > 0)
					{
						// The update runs later on the UI thread, not inside this message handler.
						UIDispatcher.BeginInvoke(() => onUpdateWishlistsEvent(replacedWishlists[0]));
					}
				}
			}
		}


		private void onUpdateWishlistsEvent(jData.wishlist.Wishlist newData)
		{
			// Сообщение есть, проверим, что этот автотабный вишлист и затем обработаем, если так.
			if (DataModel.WishesTree.ParentWishlist?.ListItemId == newData.itemID)
			{
				DataModel.WishesTree.ParentWishlist.updateWishlistItem(newData, DataModel.WishesTree.MyClientUID);

				DataModel.WishesTree.onWishlistUpdated(DataModel.WishesTree.ParentWishlist);

				// This must follow updateWishlistItem, because it reads IsFulfilling from the
				// updated wishlist.
				updateFulfillingStatus();
			}
		}



		public void regenerateAutoTabWishes(bool forceCallOnFulfillingWishlists)
		{
			// For example, with forceCallOnFulfillingWishlists false and the wishlist fulfilling,
			// generate is not called.
			if (FavoritesDataModel.Instance.ActiveList != null &&
				DataModel.WishesTree.ParentWishlist != null &&
				(forceCallOnFulfillingWishlists || DataModel.WishesTree.ParentWishlist.IsIdle))
			{
				WishlistAPI.GenerateResponseData response = WishlistAPI.generate(DataModel.WishesTree.ParentWishlist.WishlistUID, FavoritesDataModel.Instance.ActiveList.Uid, DataModel.TracksCount, DataModel.ArtistsSpread, DataModel.ArtistsImportance);
				// On a null response, the previous MaxTracksPerArtist and ArtistWishesSelection
				// stay in place.
				if (response != null)
				{
					DataModel.MaxTracksPerArtist = response.maxArtists;
					DataModel.ArtistWishesSelection = response.strategy;
				}
			}
		}


		private void updateFulfillingStatus()
		{
			// No parent wishlist counts as not fulfilling.
			bool isAutoWishlistFulfilling = DataModel.WishesTree.ParentWishlist?.IsFulfilling ?? false;

			tormeraLedPassiveAction.setActionStatus(isAutoWishlistFulfilling);

			// Информируем организатор файлов, музыкального сервера.
			MusicOrganizerManagedBase.IsAutoTabFulfillingInProgress = isAutoWishlistFulfilling;

			DataModel.WishesTree.launchDelayedUpdateOwnTracksIfCurrentFulfillingStopped();
		}


		// Для установки каких-то статусов при закрытии Аудиалса.
		public void stopAllWishlistsFulfilling()
		{
			// Does nothing when no parent wishlist is set.
			DataModel.WishesTree.ParentWishlist?.stopWishlistFulfilling(DataModel.WishesTree.MyClientUID, false);
		}
	}
}
