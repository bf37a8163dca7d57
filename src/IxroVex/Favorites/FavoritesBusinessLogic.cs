/*
 * Coordinates the favourites lists between the backend API, the shared FavoritesDataModel and live
 * backend events. RefreshViewAsync loads all lists, replaces the model's collection and picks the
 * active list. A change of active list makes the Initialize handler reload that list's favourites
 * into the shared collection. Each load records the server revision for its resource in
 * EventsManager. Events pushed for that resource are run, queued or dropped by comparing their
 * revision with the recorded one. Mutating calls only send requests and leave the local model to a
 * later refresh or event. Initialize must run once before events flow.
 */
using jData.events;
using jData.media;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using BelsaTra.Log;
using BelsaTra.Log.Enums;
using IxroVex.TormeraServerAPI;
using IxroVex.TormeraSessions;
using IxroVex.TormeraEvents;
using IxroVex.RecentlyPlayed;
using jData.favorites;
using BelsaTra.Utils;
using jData.broadcast.radio;

namespace IxroVex.Favorites
{
	public partial class FavoritesBusinessLogic
	{
		/// <summary>
		/// Process-wide singleton. The constructor is private, so every caller shares this instance
		/// and its EventsManager.
		/// </summary>
		public static FavoritesBusinessLogic Instance { get; } = new FavoritesBusinessLogic();

		private bool initialized = false;

		private FavoritesDataModel dataModel = FavoritesDataModel.Instance;
		public FavoritesDataModel DataModel { get { return dataModel; } }

		private EventsManager eventsManager = new EventsManager();

		#region Living favorites list
		/// <summary>
		/// Holds the favourites of the active list. RefreshFavoritesAsync replaces it, and the
		/// predecessor-index lookups read it. It is static, so it is shared across the whole
		/// process.
		/// </summary>
		private static FavoritesCollection livingFavoritesCollection = new FavoritesCollection();
		#endregion

		private FavoritesBusinessLogic()
		{
		}

		#region Handle session and message events

		/// <summary>
		/// The bool argument is ignored. Any session change triggers a full reload on the UI
		/// dispatcher.
		/// </summary>
		private void TormeraSession_TormeraSessionChanged(bool obj)
		{
            UIDispatcher.BeginInvoke(async () => await RefreshViewAsync());
		}

		#endregion

		#region Public Methods
		/// <summary>
		/// The initialized guard keeps listeners and event handlers from being registered twice. A
		/// second registration would deliver each event and active-list change more than once.
		/// </summary>
		public void Initialize()
		{
			if (initialized)
				return;

			// Register for events delivered periodically from backend.
			eventsManager.AddMessageListener("FavListResource", FavListMessageEventHandler);
			eventsManager.AddMessageListener("FavoritesResource", FavoritesMessageEventHandler);

			// Singleton events
			this.dataModel.PropertyChanged += async (s, e) =>
			{
				// The reload is forced because RefreshFavoritesAsync skips active lists otherwise.
				// When no list is active, the value passed is null and the call returns at once.
				if (e.PropertyName == "ActiveList")
					await RefreshFavoritesAsync(dataModel.ActiveList, true);
			};

			TormeraSession.Instance.TormeraSessionChanged += TormeraSession_TormeraSessionChanged;
			initialized = true;
		}

		/// <summary>
		/// The order matters. Fetching the lists records their revision first, so ProcessAll then
		/// runs queued events that match that revision. UpdateActiveList may change ActiveList,
		/// which starts a favourites reload through the Initialize handler.
		/// </summary>
		public async Task RefreshViewAsync()
		{
			List<FavoriteListItem> favLists = await GetFavoriteListsAsync();
			dataModel.AllFavLists.Clear();
			favLists.ForEach(f => dataModel.AllFavLists.Add(f));
			dataModel.UpdateActiveList();
			eventsManager.ProcessAll();
		}

		/// <summary>
		/// An inactive list is always fetched. An active list is fetched only when force is true,
		/// and then the fetch uses its resource so its revision is tracked. For example, an active
		/// item with force false returns without any request. The fetched favourites of an active
		/// list become the shared collection, and DataChanged is raised.
		/// </summary>
		public async Task RefreshFavoritesAsync(FavoriteListItem item, bool force = false)
		{
			if (item == null)
				return;

			bool isActive = item.IsActive;

			if (isActive && !force)
				return;
			else
				item.Favorites = await GetFavoritesAsync(item, isActive);

			if (isActive)
			{
				livingFavoritesCollection = item.Favorites;
				dataModel.TriggerDataChanged();
			}
		}

		/// <summary>
		/// This only sends the activation request. It does not update the local model.
		/// </summary>
		public async Task SetFavoriteAsync(FavoriteListItem item)
		{
			if (item != null)
				await FavoritesAPI.Activate(item.Uid).RequestAsync();
		}

		public void SetFavorite(FavoriteListItem item)
		{
			if (item != null)
				FavoritesAPI.Activate(item.Uid).Request();
		}

		public async Task DeleteAsync(FavoriteListItem item)
		{
			if (item != null)
				await FavoritesAPI.Delete(item.Uid).RequestAsync();
		}

		public async Task SetColorAsync(FavoriteListItem item, int colorIndex)
		{
			if (item != null)
				await FavoritesAPI.SetColor(item.Uid, colorIndex).RequestAsync();
			// The refresh runs even when item is null and nothing was sent.
			await RefreshViewAsync(); // unfortunately we cannot trust the event backend always send this...
		}

		private async Task<List<FavoriteListItem>> GetFavoriteListsAsync()
		{
			return GetFavoriteLists((await FavoritesAPI.GetFavLists().RequestAsync()) as FavlistResultSet);
		}

		/// <summary>
		/// A null result set or null data gives an empty list and leaves the recorded revision
		/// unchanged.
		/// </summary>
		private List<FavoriteListItem> GetFavoriteLists(FavlistResultSet resultSet)
		{
			List<Favlist> favs = resultSet?.data;
			if (favs == null)
				return new List<FavoriteListItem>();

			eventsManager.SetRevision(resultSet.resource, resultSet.revision);
			return favs.Select(i => new FavoriteListItem(i)).ToList();
		}

		private async Task<FavoritesCollection> GetFavoritesAsync(FavoriteListItem item, bool useResource)
		{
			return GetFavorites((await FavoritesAPI.GetFavorites(item.Uid, useResource).RequestAsync()) as FavoritesResultSet);
		}

		private FavoritesCollection GetFavorites(FavoritesResultSet resultSet)
		{
			if (resultSet == null)
				return new FavoritesCollection();

			// The revision is recorded before the collection is built, so later events are
			// compared against this load.
			eventsManager.SetRevision(resultSet.resource, resultSet.revision);
			FavoritesCollection collection = new FavoritesCollection();
			foreach (var artist in resultSet.artists)
				collection.Artists.Add(new Artist(artist));
			foreach (var stream in resultSet.streams)
				collection.Streams.Add(new Stream(stream));
			return collection;
		}

		public async Task RenameAsync(FavoriteListItem item, string newName)
		{
			if (item != null)
				await FavoritesAPI.Rename(item.Uid, newName).RequestAsync();
		}

		public async Task NewAsync(string name, int colorIndex)
		{
			await FavoritesAPI.New(name, colorIndex).RequestAsync();
		}

		public async Task AddAsync(FavoriteListItem item, params string[] favoriteUids)
		{
			if (item == null)
				return;

			// Null and empty ids are dropped. If none remain, no request is sent at all.
			favoriteUids = favoriteUids.Where(f => !string.IsNullOrEmpty(f)).ToArray();

			if (favoriteUids.Any())
				await FavoritesAPI.Add(item.Uid, favoriteUids).RequestAsync();
		}

		public async Task RemoveAsync(FavoriteListItem item, params string[] favoriteUids)
		{
			await RemoveInternalAsync(item, FavoritesAPI.TargetModifiers.specified, favoriteUids);
		}

		public async Task RemoveFromOtherAsync(FavoriteListItem item, params string[] favoriteUids)
		{
			await RemoveInternalAsync(item, FavoritesAPI.TargetModifiers.allOthersButNotSpecified, favoriteUids);
		}

		public async Task RemoveFromAllAsync(FavoriteListItem item, params string[] favoriteUids)
		{
			await RemoveInternalAsync(item, FavoritesAPI.TargetModifiers.specifiedAndAllOthers, favoriteUids);
		}

		/// <summary>
		/// Shared by the three public remove methods, which differ only in the target modifier they
		/// pass. Null and empty ids are filtered the same way as in AddAsync.
		/// </summary>
		private async Task RemoveInternalAsync(FavoriteListItem item, FavoritesAPI.TargetModifiers targetModifier, string[] favoriteUids)
		{
			if (item == null)
				return;

			favoriteUids = favoriteUids.Where(f => !string.IsNullOrEmpty(f)).ToArray();

			if (favoriteUids.Any())
				await FavoritesAPI.Remove(item.Uid, targetModifier, false, favoriteUids).RequestAsync();
		}
		#endregion

		/// <summary>
		/// Returns the position of the matching artist in a snapshot of the shared collection, not
		/// the item id itself. Throws if no artist matches.
		/// </summary>
		private int getIndexOfPredecessorItemFromArtists(int predecessorItemId)
		{
			Artist[] artists = livingFavoritesCollection.Artists.ToArray();
			for (int i = 0; i < artists.Length; ++i)
			{
				Artist artist = artists[i];
				if (artist.ItemId == predecessorItemId)
				{
					return i;
				}
			}
			throw new Exception("Artist item with predecessorItemId not found");
		}

		private int getIndexOfPredecessorItemFromStreams(int predecessorItemId)
		{
			Stream[] streams = livingFavoritesCollection.Streams.ToArray();
			for (int i = 0; i < streams.Length; ++i)
			{
				Stream stream = streams[i];
				if (stream.ItemId == predecessorItemId)
				{
					return i;
				}
			}

			throw new Exception("Stream item with predecessorItemId not found");
		}

		/// <summary>
		/// Maps each resource name to an EventsHost. Events from the facade are routed by resource
		/// and then run or queued by revision.
		/// </summary>
		private class EventsManager
		{
			private Dictionary<string, EventsHost> eventsDictionary = new Dictionary<string, EventsHost>();

			/// <summary>
			/// Any existing host for the resource is replaced. The shared InternalHandler is
			/// registered with the facade under "favorites" once per call.
			/// </summary>
			public void AddMessageListener(string resource, MessageEventDelegate listener)
			{
				eventsDictionary[resource] = new EventsHost(listener);
				TormeraEventsFacade.Instance.AddMessageListener("favorites", resource, InternalHandler);
			}

			/// <summary>
			/// Resources with no listener are ignored.
			/// </summary>
			public void SetRevision(string resource, int revision)
			{
				if (eventsDictionary.ContainsKey(resource))
					eventsDictionary[resource].SetRevision(revision);
			}

			/// <summary>
			/// Events that are not LivingAPIEventBase, or whose resource has no registered host,
			/// are dropped.
			/// </summary>
			private void InternalHandler(TormeraAPIEventBase tormeraEvent)
			{
				LivingAPIEventBase livingEvent = tormeraEvent as LivingAPIEventBase;
				if (livingEvent == null)
					return;

				if (eventsDictionary.ContainsKey(livingEvent.resource))
					eventsDictionary[livingEvent.resource].AddEvent(livingEvent);
			}

			public void ProcessAll()
			{
				foreach (EventsHost host in eventsDictionary.Values)
					host.ProcessEvents();
			}

			public void Process(string resource)
			{
				if (eventsDictionary.ContainsKey(resource))
					eventsDictionary[resource].ProcessEvents();
			}

			private class EventsHost
			{
				private MessageEventDelegate action;
				/// <summary>
				/// Stays -1 until the first SetRevision call, so before any load only events with
				/// revision -1 run at once.
				/// </summary>
				private int currentRevision = -1;
				private List<LivingAPIEventBase> events = new List<LivingAPIEventBase>();

				public EventsHost(MessageEventDelegate action)
				{
					this.action = action;
				}

				/// <summary>
				/// An event at the current revision runs on the UI dispatcher right away. A newer
				/// one is queued for ProcessEvents, and an older one is discarded. For example,
				/// with revision 5, an event at 5 runs, one at 7 waits and one at 3 is lost.
				/// </summary>
				public void AddEvent(LivingAPIEventBase e)
				{
					if (e.revision == currentRevision)
					{
						UIDispatcher.BeginInvoke(() => action(e));
					}
					else if (e.revision > currentRevision)
					{
						// The lock guards the queue against a concurrent ProcessEvents call.
						lock (events)
						{
							events.Add(e);
						}
					}
				}

				public void SetRevision(int revision)
				{
					currentRevision = revision;
				}

				public void ProcessEvents()
				{
					List<LivingAPIEventBase> pendingEvents;
					lock (events)
					{
						// Only the events at exactly the current revision run; they and stale
						// ones are removed, later ones stay queued. For example, with revision 5
						// and queued revisions 4, 5 and 6: 4 is dropped, 5 runs once, 6 waits.
						pendingEvents = events.Where(e => e.revision == currentRevision).ToList();
						events.RemoveAll(e => e.revision <= currentRevision);
					}

					// Listeners run after the lock is released, on the caller's thread, unlike
					// AddEvent, which goes through the UI dispatcher.
					pendingEvents.ForEach(e => action(e));
				}
			}
		}
	}
}
