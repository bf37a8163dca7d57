/*
 * Turns user actions in the podcast view into server requests and turns the responses back into
 * list items on the data model. Navigation, search, refresh and subscription queries run on a
 * BackgroundWorker held in one field, and each new request cancels a busy one. The completion
 * handler marshals the returned API object to the UI thread, where updateData picks a builder by
 * response type to set breadcrumbs, the detail podcast or the item list. Favorites, pinning and
 * drag-and-drop reordering call the API directly and then refresh the current view, with
 * overlapping refreshes collapsed into one follow-up. Items are linked to the currently displayed
 * and playing living item by broadcast UID and origin resource, and setTabView and setListBox must
 * be called before selection or drag-and-drop can work.
 */
using IxroVex;
using IxroVex.TormeraServerAPI;
using SolneTor;
using SolneTor.ActivityNotifier;
using DragDropManager;
using GlobalPlayer;
using jData.broadcast.podcast;
using ManagedInterfaces;
using Microsoft.Win32;
using BelsaTra.RSControls.ListBoxBehaviors;
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Web;
using System.Windows.Controls;

namespace Podcast
{
	/// <summary>
	/// This class contains the Model of the Podcast - UI part, it implements all callback to the UI
	/// CAUTION: this business logic is also used for the - Dashboard Podcast - section
	/// </summary>
	public class PodcastBusinessLogic : IStateChangeListener, ItemDisplaySetterInterface
	{
		private PodcastDataModel dataModel = new PodcastDataModel();
		private ITormeraInterfaces tormeraInterfaces = null;
		private PostProcessing.IPostProcessing postProcessing = null;
		IBroadcastTabView tabView = null;
		private ListViewDragDropManager<PodcastItem> dragManager = null;
		/// <summary>
		/// Sub-resource name shared by the drag manager built in setListBox and the drop request
		/// sent in MoveItem, so both sides name the same list.
		/// </summary>
		const string dragAndDropSubResource = "data";
		ListBox listBox = null;

		/// <summary>
		/// Only the most recent worker is kept here; startNewWorkerAsync replaces it for every
		/// request, so an older worker is reachable only through its own completion callback.
		/// </summary>
		BackgroundWorker asyncNavigationWorkerThread = new BackgroundWorker();
		/// <summary>
		/// True while a refresh request is outstanding; cleared in updateData once a PodcastAPI or
		/// BroadcastAPI response is handled.
		/// </summary>
		bool isRefreshRequestInProgress = false;
		/// <summary>
		/// Set when refreshCurrentView is called while a refresh is outstanding; any number of such
		/// calls lead to exactly one follow-up refresh.
		/// </summary>
		bool launchNewRefreshRequestAfterPreviousRequestIsAnswered = false;
		/// <summary>
		/// Items of the last browse list keyed by BroadcastUID; the item builders reuse entries
		/// found here so existing objects are updated in place, and updateBrowseListView replaces
		/// the whole dictionary with each new list.
		/// </summary>
		Dictionary<string, PodcastItem> currentPodcastItemsCache = new Dictionary<string, PodcastItem>();

		/// <summary>
		/// Podcast and episode of the last detail response; updateEpisodeListView needs
		/// singlePodcast to build episode rows and uses singleEpisode to choose the row to select.
		/// </summary>
		jData.broadcast.podcast.Podcast singlePodcast = null;
		jData.broadcast.podcast.PodcastEpisode singleEpisode = null;
		/// <summary>
		/// Guards initializePodcasts so the recorded-episodes file is loaded and the subscription
		/// request sent only once, and gates onInternetReconnected and unitializePodcasts.
		/// </summary>
		bool initialized = false;
		PlayList playlist = null;
		
		/// <summary>
		/// Constructor
		/// </summary>
		public PodcastBusinessLogic(ITormeraInterfaces tormeraInterfaces)
		{
			// The field is assigned before the null check, but the throw aborts construction, so
			// no instance ever exists with a null interface.
			this.tormeraInterfaces = tormeraInterfaces;
			if (tormeraInterfaces == null)
			{
				throw new ArgumentNullException("tormeraInterfaces");
			}

			CommonConfig = RSConfigWrapper.Instance.getCommonConfig();
			Config = RSConfigWrapper.Instance.getPodcastConfig();

			postProcessing = tormeraInterfaces.getPostProcessing();
			// AllSubscribedPodcasts is a shared singleton, so every newly constructed instance
			// overwrites its post-processing reference.
			AllSubscribedPodcasts.Instance.postProcessing = tormeraInterfaces.getPostProcessing();

			// set language based on config
			DataModel.setLanguageFromConfig(Config);
		}
		
		/// <summary>
		/// Sets concrete Tab view GUI part, this MUST be called from the view before any actions can be taken
		/// </summary>
		public void setTabView(IBroadcastTabView tabView)
		{
			this.tabView = tabView;
		}

		/// <summary>
		/// Retrieves page request parameters
		/// </summary>
		public void getPodcastRequestParamsForItemDisplay(out string primaryLanguage, out string secondaryLanguage, out string mediaType)
		{
			// The parameters come from the data model's current state; the three out values are
			// copied from them, with the media type turned into its string form.
			PodcastAPI_ParametersData parameters = dataModel.getCurrentParameters(false);
			primaryLanguage = parameters.primaryLanguage;
			secondaryLanguage = parameters.secondaryLanguage;
			mediaType = parameters.mediaTypeToString();
		}
		
		/// <summary>
		/// Performs a server transaction
		/// </summary>
		private void startNewWorkerAsync(DoWorkEventHandler eventHandler)
		{
			// CancelAsync only signals the old worker; it keeps its RunWorkerCompleted
			// subscription, and onNavigateDone drops its result only if it ends with Cancelled
			// set.
			if (asyncNavigationWorkerThread.IsBusy)
			{
				// this is supposed to happen imidiatelly
				asyncNavigationWorkerThread.CancelAsync();
			}
			// A fresh worker is needed because RunWorkerAsync on a still-busy worker throws; the
			// DoWork handler is an API object's Request method, and updateData expects e.Result to
			// carry that API object.
			asyncNavigationWorkerThread = new BackgroundWorker();
			asyncNavigationWorkerThread.WorkerSupportsCancellation = true;
			asyncNavigationWorkerThread.DoWork += eventHandler;
			asyncNavigationWorkerThread.RunWorkerCompleted += onNavigateDone;
			asyncNavigationWorkerThread.RunWorkerAsync();
		}

		/// <summary>
		/// Gets the DataModel of the podcast
		/// </summary>
		public PodcastDataModel DataModel
		{
			get { return dataModel; }
		}

		/// <summary>
		/// Gets the config of the podcast
		/// </summary>
		public IPodcastConfig Config { get; private set; }

		/// <summary>
		/// Gets the common config of the podcast
		/// </summary>
		public ICommonConfig CommonConfig { get; private set; }

		/// <summary>
		/// Set ListBox reference
		/// </summary>
		public void setListBox(ListBox listBox)
		{
			this.listBox = listBox;
			// The drag callbacks map list indexes back to items through dataModel.CurrentListData,
			// so the list box must show that list in the same order.
			dragManager = new ListViewDragDropManager<PodcastItem>(listBox,dragAndDropSubResource);
			dragManager.OnDrop += onDrop;
			dragManager.IsSelectedItemDraggable += isSelectedItemDragable;
			dragManager.GetDragTarget += getDragTarget;
		}

		//*************************************
		// Browsing methods
		//*************************************
		/// <summary>
		/// Called when breadcrumb is clicked.
		/// </summary>
		private void breadcrumbClicked(BreadcrumbItem breadcrumbItem)
		{
			// Passed as the callback to dataModel.setBreadcrumbs, so clicking a breadcrumb
			// navigates to its NavigationUrl through doServerRequest.
			doServerRequest(ServerRequestType.navigate, breadcrumbItem);
            TormeraConcept.resetCurrentTormeraConcept();
        }
		
		/// <summary>
		/// Called when Navigate back commmand has been executed
		/// </summary>
		public void NavigateBack()
		{
            // ParseQueryString on an empty string yields an empty, writable collection; the only
            // entry added is resource=podcast for the back request.
            NameValueCollection overrideDefaultParams = HttpUtility.ParseQueryString(string.Empty);
            overrideDefaultParams.Add("resource", "podcast");
            startNewWorkerAsync(IxroVex.TormeraServerAPI.BroadcastAPI.Back(overrideDefaultParams).Request);
            TormeraConcept.resetCurrentTormeraConcept();
        }


		/// <summary>
		/// Called to acquire today's episode list for the specified podcast
		/// </summary>
		private void RequestPodcastEpisodeList(string podcastUid)
		{
			// Sent right after a single-podcast or single-episode response; its EpisodeListView
			// answer fills the list under the detail header.
			startNewWorkerAsync(PodcastAPI.podcastEpisodeList(podcastUid, dataModel.getCurrentParameters(false)).Request);
		}
		
		/// <summary>
		/// Does refresh, home, search or navigate
		/// </summary>
		public void doServerRequest(ServerRequestType requestType, object parameter = null)
		{
			// Every branch ends in startNewWorkerAsync, directly or through refreshCurrentView, so
			// each request cancels a worker still busy with an earlier one.
			switch (requestType)
			{
				case ServerRequestType.refresh:
					refreshCurrentView();
					break;
				case ServerRequestType.home:
					{
						// Home discards any earlier search text before building its parameters.
						dataModel.resetSearchTextTo(string.Empty);
                        startNewWorkerAsync(PodcastAPI.navigateHome(dataModel.getCurrentParameters(false)).Request);
						break;
					}
				case ServerRequestType.search:
					{
						startNewWorkerAsync(PodcastAPI.search(dataModel.SearchText, dataModel.getCurrentParameters(false)).Request);
						break;
					}
				case ServerRequestType.navigate:
					{
						string navigationUrl = null;
						PodcastAPI_ParametersData overrideDefaultParams = dataModel.getCurrentParameters(false);
						// Type checks run in this order; within the BroadcastItem branch only a
						// PodcastItem also replaces the base path with the one it was listed
						// under.
						if (parameter is BroadcastItem)
						{
							navigationUrl = (parameter as BroadcastItem).NavigationURL;
                            if (parameter is PodcastItem) overrideDefaultParams.basePath = (parameter as PodcastItem).BasePath;
						}
						else if (parameter is BroadcastLabelItem)
						{
							navigationUrl = (parameter as BroadcastLabelItem).NavigationURL;
						}
						else if(parameter is Dialog_API.BroadcastNavigation)
						{
							navigationUrl = (parameter as Dialog_API.BroadcastNavigation).NavigationURL;
						}
						else if (parameter is BreadcrumbItem)
						{
							navigationUrl = (parameter as BreadcrumbItem).NavigationUrl;
						}

						// Unknown parameter types, a null parameter or an item without URL send
						// nothing and leave any running worker untouched.
						if (!string.IsNullOrEmpty(navigationUrl))
						{
							startNewWorkerAsync(PodcastAPI.navigate(navigationUrl, overrideDefaultParams).Request);
						}
						break;
					}
			}
		}
		
		//*************************************
		// Subscription methods
		//*************************************

		/// <summary>
		/// Sets the favorite status to true and updates the UI
		/// </summary>
		public void subscribeItems(List<PodcastItem> podcastsList)
		{
			// SetFavoriteStatus passes true both as setFav and as the third argument; only when it
			// reports success is the view refreshed and the subscribed episode list requested
			// again.
			if (SetFavoriteStatus(podcastsList, true, true))
			{
				refreshCurrentView();
                // request subscribed podcasts list to add this one too
                startNewWorkerAsync(BroadcastEpisodeAPI.getSubscribedEpisodes().Request);
            }
		}
		
		/// <summary>
		/// Sets subscribed status to false, << but does not update view!
		/// </summary>
		private void resetSubscribedStatus(IEnumerable<PodcastItem> podcastsList)
		{
			// do not call this SetFavoriteStatus, because no gui update is required, and the episodes will refresh
			AllSubscribedPodcasts.Instance.unsubscribePodcasts(podcastsList.Select(item => item.PodcastUID).ToList());
		}

		/// <summary>
		/// Sets the favorite status to false
		/// </summary>
		public void unSubscribeItems(List<PodcastItem> podcastsList, bool keepAsFavorites)
		{
			// The favorite flag becomes keepAsFavorites while false is sent as the third argument;
			// on success the view refreshes and the podcasts are dropped from
			// AllSubscribedPodcasts locally.
			if (SetFavoriteStatus(podcastsList, keepAsFavorites, false))
			{
				refreshCurrentView();
				resetSubscribedStatus(podcastsList);
			}
		}
		
		/// <summary>
		/// Toggle subscription from detail view
		/// </summary>
		public void toggleSubscribeDetailView()
		{
			PodcastItem podcast = dataModel.PodcastDetailView_Podcast;
			if (podcast != null)
			{
				List<PodcastItem> podcasts = new List<PodcastItem>();
				podcasts.Add(podcast);
				// Unsubscribing from the detail view passes keepAsFavorites true, so the podcast
				// stays a favorite.
				if (podcast.IsSubscribed)
				{
					unSubscribeItems(podcasts, true);
				}
				else
				{
					subscribeItems(podcasts);
				}
			}
		}

		/// <summary>
		/// Pins/unpins  item or label of current view
		/// </summary>
		public void pinUnpinCurrentViewOrLabel(int? itemID, bool pinState)
		{
			// setPinningState is called directly on the caller's thread; a refresh follows only
			// when it returns true.
			if (IxroVex.TormeraServerAPI.PodcastAPI.setPinningState(itemID, pinState, dataModel.getCurrentParameters(false)))
			{
				refreshCurrentView();
			}
		}

		//*************************************
		// UI update methods
		//*************************************
		/// <summary>
		/// Worker method callback, called when working thread is done
		/// </summary>
		private void onNavigateDone(object sender, RunWorkerCompletedEventArgs e)
		{
			// A cancelled worker's result is discarded; any other result is applied later on the
			// UI thread through BeginInvoke.
			if (e.Cancelled)
			{
				return;
			}
			else
			UIDispatcher.BeginInvoke(() => updateData(e.Result));
		}

		/// <summary>
		/// When new api response is received, it is called on main thread
		/// </summary>
		private void updateData(object requestObject)
		{
			// Handles navigation and refresh responses in the first branch and subscribed-episode
			// responses in the second; other result types are ignored.
			if ((requestObject is IxroVex.TormeraServerAPI.PodcastAPI)||(requestObject is IxroVex.TormeraServerAPI.BroadcastAPI))
			{
				IxroVex.TormeraServerAPI.BroadcastAPI currentApi = requestObject as IxroVex.TormeraServerAPI.BroadcastAPI;
				// Only refresh requests get the no-scroll treatment, so a refresh keeps the list
				// position while navigation may scroll.
				bool isRefreshRequest = (currentApi.RequestType == IxroVex.TormeraServerAPI.BroadcastAPI.eRequestType.refreshRequest);
				
				// Update list data values
				Autoscroll saveAutoscroll = dataModel.ListBoxAutoscrollType;
				if (isRefreshRequest)
				{
					// for refresh set the scroll at not move
					dataModel.ListBoxAutoscrollType = Autoscroll.No_Scroll;
				}

				// Common view data is taken from any ListView response before the type-specific
				// builders run.
				jData.broadcast.ListView response = currentApi.Response as jData.broadcast.ListView;
				if (currentApi.Response is jData.broadcast.ListView)
				{
					dataModel.updateCommonViewData(response);
				}
                // Idle item states of the podcast tab are cleaned up before the new items are
                // built.
                PodcastItemsStates.Instance.cleanupIdleItemStates(PodcastItemLocation.PodcastTab);
                if (currentApi.Response is jData.broadcast.podcast.BrowseListView)
				{
					updateBrowseListView(currentApi.Response as jData.broadcast.podcast.BrowseListView);
				}
				else if (currentApi.Response is jData.broadcast.podcast.SinglePodcastView)
				{
					updateSinglePodcastView(currentApi.Response as jData.broadcast.podcast.SinglePodcastView);
                    // singlePodcast was just set by updateSinglePodcastView, so the follow-up
                    // episode-list request uses this detail's podcast UID.
                    RequestPodcastEpisodeList(singlePodcast.podcastUID);
				}
				else if (currentApi.Response is jData.broadcast.podcast.SingleEpisodeView)
				{
					updateSingleEpisodeView(currentApi.Response as jData.broadcast.podcast.SingleEpisodeView);
					RequestPodcastEpisodeList(singlePodcast.podcastUID);
				}
				else if (currentApi.Response is jData.broadcast.podcast.EpisodeListView)
				{
					updateEpisodeListView(currentApi.Response as jData.broadcast.podcast.EpisodeListView);
				}

				// revert scrolling 
				if (isRefreshRequest)
				{
					dataModel.ListBoxAutoscrollType = saveAutoscroll;
				}

                // The playlist may auto-play the next item only while a podcast detail view is
                // shown.
                if (playlist != null) playlist.HasAutoPlayNextFeature = dataModel.IsPodcastDetailView;

                // The flag is cleared for every response in this branch, not just refreshes, so
                // any answer ends the wait.
                isRefreshRequestInProgress = false;
				if (launchNewRefreshRequestAfterPreviousRequestIsAnswered)
				{
					launchNewRefreshRequestAfterPreviousRequestIsAnswered = false; 
					// BeginInvoke defers the queued refresh until the current update has returned.
					UIDispatcher.BeginInvoke(() => refreshCurrentView());
				}
			}
			else if (requestObject is BroadcastEpisodeAPI)
			{
				jData.broadcast.podcast.SubscribedEpisodes response = (requestObject as BroadcastEpisodeAPI).Response as jData.broadcast.podcast.SubscribedEpisodes;
				if (response != null)
				{
					// The last argument tells AllSubscribedPodcasts whether auto update is
					// currently allowed, i.e. not suspended by StopAutoUpdate.
					AllSubscribedPodcasts.Instance.onNewSubscribedEpisodes(response.episodes, !dataModel.IsAutoUpdateSuspended);
				}
			
			}
		}

		/// <summary>
		/// Called to reload the current page again
		/// </summary>
		private void refreshCurrentView()
		{
			// Example: three refresh calls while one is pending set the flag three times; after
			// the answer updateData clears it and issues a single new refresh.
			if (isRefreshRequestInProgress)
			{
				launchNewRefreshRequestAfterPreviousRequestIsAnswered = true;
			}
			else
			{
				isRefreshRequestInProgress = true;
                startNewWorkerAsync(PodcastAPI.refresh(dataModel.getCurrentParameters(false)).Request);
            }
		}

		/// <summary>
		/// Called when navigate browse view loaded in response
		/// </summary>
		private void updateLeftSide(jData.broadcast.podcast.BrowseListView response)
		{
			// Browse views are always shown in single-column layout.
			dataModel.IsTwoColumnsViewOn = false;
		}

		/// <summary>
		/// True for raw server entries createItem can turn into a PodcastItem, plus Labels whose
		/// navigation target area is podcast.
		/// </summary>
		public static bool isPodcastListItem(object listItem)
		{
			return (listItem is jData.broadcast.podcast.PodcastListItem || listItem is jData.broadcast.podcast.EpisodeListItem ||
				(listItem is jData.broadcast.Label && ((jData.broadcast.Label)listItem).isNavigationTargetAreaPodcast()));
		}

		/// <summary>
		/// Matches GUI items rather than server entries: any PodcastGUIItemBase, or a label item
		/// for which isPodcastLabel is true.
		/// </summary>
		public static bool isPodcastItem(object item)
		{
			return (item is PodcastGUIItemBase || (item as BroadcastLabelItem)?.isPodcastLabel() == true);
		}

		/// <summary>
		/// Static builder with no cache: podcast and episode entries become new PodcastItems keyed
		/// by podcast or episode UID, labels go through tryCreateBroadcastLabelItem, and anything
		/// else yields null.
		/// </summary>
		public static ListItemBase createItem(object listItem, string basePath, string originResource)
		{
			ListItemBase retVal = null;
			if (listItem is jData.broadcast.podcast.PodcastListItem)
			{
				jData.broadcast.podcast.PodcastListItem li = listItem as jData.broadcast.podcast.PodcastListItem;
				PodcastItem item = new PodcastItem(li, false, li.podcast.podcastUID, PodcastItemLocation.PodcastTab);
				item.NavigationUrl = (li as jData.ListItem).navigationURL;
				item.updateFromServer(li.podcast, li.latestEpisode, li);
				retVal = item;
			}
			else if (listItem is jData.broadcast.podcast.EpisodeListItem)
			{
				jData.broadcast.podcast.EpisodeListItem li = listItem as jData.broadcast.podcast.EpisodeListItem;
				PodcastItem item = new PodcastItem(li, true, li.episode.episodeUID,PodcastItemLocation.PodcastTab);
				item.NavigationUrl = (li as jData.ListItem).navigationURL;
				item.updateFromServer(li.podcast, li.episode, li);
				retVal = item;
			}
			else if (listItem is jData.broadcast.Label)
			{
				retVal = BroadcastLabelItem.tryCreateBroadcastLabelItem(listItem);
			}
			
			// Only PodcastItems get base path, origin and living-item links; label items are
			// returned as created.
			if(retVal!=null && retVal is PodcastItem)
			{
				PodcastItem item = (retVal as PodcastItem);
				item.BasePath = basePath;
				item.OriginResource = originResource;
				Podcast_LivingItemDisplayData playItem = ItemDisplayAndPlayerBusinessLogic.Instance.getCurrentPlayItem<Podcast_LivingItemDisplayData>();
				Podcast_LivingItemDisplayData displayItem = ItemDisplayAndPlayerBusinessLogic.Instance.getCurrentDisplayItem<Podcast_LivingItemDisplayData>();
				linkToLivingItem(displayItem, playItem, item);
			}
			return retVal;
		}
		
		/// <summary>
		/// Returns null when the podcast or episode is missing; otherwise a cached item with the
		/// same podcast UID is reused and refreshed from the server data.
		/// </summary>
		private PodcastItem createPodcastItem(jData.ListItem listItem, jData.broadcast.podcast.Podcast podcast, jData.broadcast.podcast.PodcastEpisode episode,string basePath,string originResource)
		{
			PodcastItem retVal = null;
			if (podcast != null && episode != null)
			{
				if (currentPodcastItemsCache.ContainsKey(podcast.podcastUID))
				{
					retVal = currentPodcastItemsCache[podcast.podcastUID];
				}
				else
				{
					retVal = new PodcastItem(listItem, false,podcast.podcastUID, PodcastItemLocation.PodcastTab);
				}
				retVal.updateFromServer(podcast, episode, listItem);
				// The recorded count comes from PodcastRecordedEpisodes, so the item reflects
				// local downloads as well as server data.
				retVal.RecordedEpisodesCount = PodcastRecordedEpisodes.Instance.RecordedCount(podcast.podcastUID);
			}
			// Base path, origin and URL are set on every returned item, reused or new, so a cached
			// item takes the values of the current response.
			if(retVal!=null)
			{
				retVal.BasePath = basePath;
				retVal.OriginResource = originResource;
				retVal.NavigationUrl = listItem.navigationURL;
			}

			return retVal;
		}

		private PodcastItem createPodcastItem(PodcastListItem listItem, string basePath, string originResource)
		{
			return createPodcastItem(listItem as jData.ListItem, listItem.podcast, listItem.latestEpisode, basePath, originResource);
		}
		private PodcastItem createPodcastItem(EpisodeListItem listItem, string basePath, string originResource)
		{
			return createPodcastItem(listItem as jData.ListItem, listItem.podcast, listItem.episode, basePath, originResource);
		}
		/// <summary>
		/// Same pattern as createPodcastItem, but the cache key and item identity are the episode
		/// UID and the item is created as an episode.
		/// </summary>
		private PodcastItem createEpisodeItem(jData.broadcast.podcast.EpisodeListItem listItem, string basePath, string originResource)
		{
			PodcastItem retVal = null;
			if (listItem.podcast != null && listItem.episode != null)
			{
				if (currentPodcastItemsCache.ContainsKey(listItem.episode.episodeUID))
				{
					retVal = currentPodcastItemsCache[listItem.episode.episodeUID];
				}
				else
				{
					retVal = new PodcastItem(listItem, true, listItem.episode.episodeUID, PodcastItemLocation.PodcastTab);
				}
				// Even if element exists, update values, probably this clear the display data.
				retVal.updateFromServer(listItem.podcast, listItem.episode, listItem);
			}

			if (retVal != null)
			{
				retVal.BasePath = basePath;
				retVal.OriginResource = originResource;
				retVal.NavigationUrl = (listItem as jData.ListItem).navigationURL;
			}
			return retVal;
		}

		/// <summary>
		/// An item is linked only when both broadcast UID and origin resource match, so the same
		/// broadcast listed under another resource keeps no link; display and play links are
		/// checked independently.
		/// </summary>
		private static void linkToLivingItem(Podcast_LivingItemDisplayData displayItem, Podcast_LivingItemDisplayData playItem, PodcastGUIItemBase item)
		{
			if (item != null)
			{
				if ((displayItem != null) && (item.BroadcastUID == displayItem.LivingItemBroadcastUID) &&
					(item.OriginResource == displayItem.OriginResource))
				{
					item.setLivingItemDisplayData(displayItem);
				}
				if ((playItem != null) && (item.BroadcastUID == playItem.LivingItemBroadcastUID) &&
					(item.OriginResource == playItem.OriginResource))
				{
					item.setPlayItemDisplayData(playItem);
				}
			}
		}

		/// <summary>
		/// Client call to parse podcast List item response
		/// </summary>

		private void updateBrowseListView(jData.broadcast.podcast.BrowseListView response)
		{
			// Leaves detail mode first so the UI switches back to list layout before the new list
			// arrives.
			dataModel.IsPodcastDetailView = false;
			updateLeftSide(response);
			dataModel.setBreadcrumbs(response.breadcrumbs, breadcrumbClicked);
			Podcast_LivingItemDisplayData playItem = ItemDisplayAndPlayerBusinessLogic.Instance.getCurrentPlayItem<Podcast_LivingItemDisplayData>();
			Podcast_LivingItemDisplayData displayItem = ItemDisplayAndPlayerBusinessLogic.Instance.getCurrentDisplayItem<Podcast_LivingItemDisplayData>();
			List<object> newlist = new List<object>();
			Dictionary<string, PodcastItem> newCache = new Dictionary<string, PodcastItem>();
			// Labels that tryCreateBroadcastLabelItem rejects and podcast or episode entries
			// lacking data are left out of the new list.
			foreach (var item in response.data)
			{
				PodcastItem adaptedItem = null;
				if (item is PodcastListItem)
				{
					adaptedItem = createPodcastItem(item as PodcastListItem, response.basePath, response.resource);
				}
				else if (item is EpisodeListItem)
				{
					adaptedItem = createEpisodeItem(item as EpisodeListItem, response.basePath, response.resource);
				}
				else
				{
					var labelItem = BroadcastLabelItem.tryCreateBroadcastLabelItem(item);
					if ((labelItem) != null)
					{
						newlist.Add(labelItem);
					}
				}

				if (adaptedItem != null)
				{
					newlist.Add(adaptedItem);
					// Later entries with the same BroadcastUID overwrite earlier ones in the new
					// cache, though both stay in the list.
					newCache[adaptedItem.BroadcastUID] = adaptedItem;
					
					linkToLivingItem(displayItem, playItem, adaptedItem); 
				}
			}
			// The old cache is dropped, so items not in this response cannot be reused by a later
			// one.
			currentPodcastItemsCache = newCache;
			dataModel.CurrentListData = newlist;
		}

		/// <summary>
		/// Page with episodes of podcast
		/// </summary>
		private void updateEpisodeListView(jData.broadcast.podcast.EpisodeListView response)
		{
			// Rows are rebuilt on each response; only entries with an episode are added.
			EpisodeDetailItem selectedItem = null;
			List<object> newlist = new List<object>();
			if (response.data != null)
			{
				Podcast_LivingItemDisplayData playItem = ItemDisplayAndPlayerBusinessLogic.Instance.getCurrentPlayItem<Podcast_LivingItemDisplayData>();
				Podcast_LivingItemDisplayData displayItem = ItemDisplayAndPlayerBusinessLogic.Instance.getCurrentDisplayItem<Podcast_LivingItemDisplayData>();
				foreach (jData.broadcast.podcast.EpisodeDetailListItem episodeListItem in response.data)
				{
					if (episodeListItem.episode != null)
					{
						// Every row refers to singlePodcast from the preceding detail response.
						EpisodeDetailItem episodeItem = new EpisodeDetailItem(episodeListItem, singlePodcast, PodcastItemLocation.PodcastTab);
						episodeItem.BasePath = response.basePath;
						episodeItem.OriginResource = response.resource;
						linkToLivingItem(displayItem, playItem, episodeItem);
						newlist.Add(episodeItem);

						// Selects the row of the episode opened in a single-episode view; after a
						// single-podcast view singleEpisode is null and nothing is selected.
						if (singleEpisode != null && episodeItem.EpisodeUID.Equals(singleEpisode.episodeUID))
						{
							selectedItem = episodeItem;
						}
					}
				}
			}
			
			// Selection and focus go through tabView, which setTabView must have supplied.
			if (selectedItem != null) 
			{
				tabView.setSelectedItem(selectedItem);
				tabView.focus();
			}
			
			dataModel.CurrentListData = newlist;
		}

		/// <summary>
		/// Client call to parse single podcast(podcast detail) xml response
		/// </summary>
		private void updateSinglePodcastView(jData.broadcast.podcast.SinglePodcastView response)
		{
			// Detail mode with the list cleared; the episode rows arrive with the EpisodeListView
			// answer to the request updateData sends next.
			dataModel.IsPodcastDetailView = true;
			dataModel.IsTwoColumnsViewOn = false;
			PodcastItem podcast = createPodcastItem(response.data, response.basePath, response.resource);
			singlePodcast = response.data.podcast;
			// Cleared so no episode row is preselected for a plain podcast detail.
			singleEpisode = null;
			Podcast_LivingItemDisplayData playItem = ItemDisplayAndPlayerBusinessLogic.Instance.getCurrentPlayItem<Podcast_LivingItemDisplayData>();
			Podcast_LivingItemDisplayData displayItem = ItemDisplayAndPlayerBusinessLogic.Instance.getCurrentDisplayItem<Podcast_LivingItemDisplayData>();
			linkToLivingItem(displayItem, playItem, podcast); 
			dataModel.PodcastDetailView_Podcast = podcast;
			dataModel.CurrentListData = null ;
		}

		/// <summary>
		/// Like updateSinglePodcastView, but also remembers the episode so its row is selected when
		/// the episode list arrives.
		/// </summary>
		private void updateSingleEpisodeView(jData.broadcast.podcast.SingleEpisodeView response)
		{
			dataModel.IsPodcastDetailView = true;
			dataModel.IsTwoColumnsViewOn = false;
			PodcastItem podcast = createPodcastItem(response.data, response.basePath, response.resource);
			singlePodcast = response.data.podcast;
			singleEpisode = response.data.episode;
			Podcast_LivingItemDisplayData playItem = ItemDisplayAndPlayerBusinessLogic.Instance.getCurrentPlayItem<Podcast_LivingItemDisplayData>();
			Podcast_LivingItemDisplayData displayItem = ItemDisplayAndPlayerBusinessLogic.Instance.getCurrentDisplayItem<Podcast_LivingItemDisplayData>();
			linkToLivingItem(displayItem, playItem, podcast); 

			dataModel.PodcastDetailView_Podcast = podcast;
			dataModel.CurrentListData = null;
		}

		//*************************************
		// playback and recording methods
		//*************************************

		public void recordItems(IEnumerable<PodcastGUIItemBase> items, bool recordAsAudio)
        {
            // Casting ~0 sets every bit, so every flag of EnumTormeraFeatures is requested for the
            // downloads.
            const EnumTormeraFeatures allFeatures = unchecked((EnumTormeraFeatures)~0);
            AllSubscribedPodcasts.Instance.onRecordItems(items);
            // AllSubscribedPodcasts is told about the items before their downloads start.
            postProcessing.startDownloads(items.Select(item=>item.SolneTortate),SourceType.Podcast,recordAsAudio,allFeatures);
        }

		public void stopItems(IEnumerable<PodcastGUIItemBase> items)
		{
			// Only the items' SolneTortate values are handed over to stop their downloads.
			postProcessing.stopDownloads(items.Select(item => item.SolneTortate));
		}

		public void initializePodcasts()
		{
			if (!initialized)
			{
				initialized = true;
				// The count callback keeps RecordedEpisodesCount of listed items current while the
				// recorded-episodes store changes.
				PodcastRecordedEpisodes.Instance.Load(Path.Combine(Config.PodcastFolder, "RecordedEpisodes_A12.txt"), onPodcastEpisodesRecordedCountChanged);
				// for subscripted once connected request subscribed podcasts list
				startNewWorkerAsync(BroadcastEpisodeAPI.getSubscribedEpisodes().Request);
			}
		}

		/// <summary>
		/// Before initializePodcasts has run, a reconnect does nothing; afterwards it reloads the
		/// home view, clearing the search text.
		/// </summary>
		public void onInternetReconnected()
		{
            if (initialized)
			{
                // refresh current view to get past unsuccessfull server requests 
                doServerRequest(ServerRequestType.home);
            }
        }
        
		/// <summary>
		/// Saving happens only if loading happened in initializePodcasts.
		/// </summary>
		public void unitializePodcasts()
		{
			if(initialized)
			{
				PodcastRecordedEpisodes.Instance.Save();
			}
		}

		/// <summary>
		/// The suspended flag is also read by updateData when passing new subscribed episodes on.
		/// </summary>
		public void StopAutoUpdate()
		{
            dataModel.IsAutoUpdateSuspended = true;
			AllSubscribedPodcasts.Instance.doActionOnRecordingEpisodes(AllSubscribedPodcasts.ActionType.Stop);
		}

		public void ContinueAutoUpdate()
		{
			dataModel.IsAutoUpdateSuspended = false;
			AllSubscribedPodcasts.Instance.doActionOnRecordingEpisodes(AllSubscribedPodcasts.ActionType.Resume);
		}
		
		public void CancelSubscribedPodcastsRecording()
		{
			AllSubscribedPodcasts.Instance.doActionOnRecordingEpisodes(AllSubscribedPodcasts.ActionType.Cancel);
		}


		/// <summary>
		/// Called when user Changes language in options
		/// </summary>
		public void UpdateLanguageFilter()
		{
			// The language is re-read from Config before the refresh so the new request already
			// uses it.
			dataModel.setLanguageFromConfig(Config);
			refreshCurrentView();
		}

		/// <summary>
		/// Passes null as the third argument; after removing favorites, the podcasts are also
		/// dropped from AllSubscribedPodcasts locally.
		/// </summary>
		public void setFavorState(IEnumerable<PodcastItem> podcasts, bool setFav)
		{
			if (SetFavoriteStatus(podcasts, setFav, null))
			{
				refreshCurrentView();
				if (!setFav)
				{
					resetSubscribedStatus(podcasts);
				}
			}
		}

		/// <summary>
		/// Sets subscription status
		/// </summary>
		private static bool SetFavoriteStatus(IEnumerable<PodcastItem> podcasts, bool setFav, bool? favState)
		{
			// acquire resource type from item expected 
			string podcastResourcetype = (podcasts.FirstOrDefault() as PodcastItem)?.OriginResource;
			// The resource type follows the first item's origin: "dashboard" maps to Dashboard,
			// anything else, including an empty list, to Podcast, so a mixed list is sent under
			// one type.
			IxroVex.TormeraServerAPI.TormeraServerBaseAPI.ResourceType resourcetype = 
				(podcastResourcetype == "dashboard" ? 
				IxroVex.TormeraServerAPI.TormeraServerBaseAPI.ResourceType.Dashboard : 
				IxroVex.TormeraServerAPI.TormeraServerBaseAPI.ResourceType.Podcast);
				
			// Returns the API's success flag, which callers use to decide whether to refresh.
			return IxroVex.TormeraServerAPI.BroadcastAPI.setFavoriteStatus(resourcetype, podcasts.Select(podcast => podcast.ItemId), setFav, favState);
		}

		/// <summary>
		/// Kept so updateData can switch HasAutoPlayNextFeature after each view change; null means
		/// no playlist is updated.
		/// </summary>
		public void setPlaylist(PlayList playlist)
		{
			this.playlist = playlist;
		}

		#region IStateChangeListener
		/// <summary>
		/// Both listener callbacks are intentionally empty; state changes need no reaction here.
		/// </summary>
		void IStateChangeListener.OnActivityStateChanged()
		{
		}
		void IStateChangeListener.OnProcessingStateChanged()
		{
		}
		#endregion IStateChangeListener


		private PodcastItem getPodcastItemAtIndex(int index)
		{
			var currentItemsList = dataModel.CurrentListData;
			PodcastItem retVal = null;
			// Indexes outside the list yield null, and so does a row holding a label rather than a
			// PodcastItem.
			if (0 <= index && index < currentItemsList.Count())
			{
				retVal = currentItemsList[index] as PodcastItem;
			}
			return retVal;
		}

		/// <summary>
		/// Updates only the first listed item of that podcast; returns early when no list is shown,
		/// as in the detail views.
		/// </summary>
		private void onPodcastEpisodesRecordedCountChanged(string podcastUID, int count)
		{
			List<object> currentPodcastList = dataModel.CurrentListData;
			if (currentPodcastList == null)
			{
				return;
			}
			foreach (PodcastItem item in currentPodcastList.OfType<PodcastItem>())
			{
				if (item.PodcastUID == podcastUID)
				{
					item.RecordedEpisodesCount = count;
					break;
				}
			}
		}

		/// <summary>
		/// Dropping onto the drag origin is ignored before any index translation.
		/// </summary>
		private void onDrop(DropInfo dropInfo)
		{
			if (dropInfo.DragInfo.Index == dropInfo.InsertIndex)
			{
				// this drop will never be allowed !
				return;
			}

			int indexSource = -1;
			int indexTarget = -1;
			// The drag manager's helper converts drag and insert positions into list indexes for
			// source and target.
			DropInfo.defaultTranslateDragAndDropItems(dropInfo, ref indexSource, ref indexTarget);

			PodcastItem sourceItem = getPodcastItemAtIndex(indexSource);
			PodcastItem targetItem = getPodcastItemAtIndex(indexTarget);
			if (sourceItem != null && targetItem != null)
			{
				int sourceItemId = sourceItem.ItemId;
				int targetItemId = targetItem.ItemId;
				if (sourceItemId == targetItemId)
				{
					// this drop will also never be allowed !
					return;
				}

				// Example: dragging from index 5 onto index 2 sends "before"; from 2 onto 5 sends
				// "after".
				MoveItem(sourceItemId, targetItemId, indexTarget < indexSource);
			}
		}

		/// <summary>
		/// Labels and items that report IsDragable false cannot be picked up.
		/// </summary>
		private bool isSelectedItemDragable(DragInfo dragInfo)
		{
			PodcastItem currentItem = getPodcastItemAtIndex(dragInfo.Index);
			if (currentItem != null && currentItem.IsDragable)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Result: isSourceTarget when the list accepts the source's type, isTargetTarget when the
		/// row under the cursor does, isBothTarget for both, isNoTarget otherwise or when the
		/// source is not a PodcastItem.
		/// </summary>
		public DragInfo.eDropTarget getDragTarget(DropInfo dropInfo)
		{
			DragInfo.eDropTarget retVal = DragInfo.eDropTarget.isNoTarget;

			int sourceIndex = dropInfo.DragInfo.Index;
			int targetIndex = dropInfo.InsertIndex;
			PodcastItem sourceItem = getPodcastItemAtIndex(sourceIndex);
			if (sourceItem != null)
			{
				if (dataModel.isDropTargetForType(sourceItem.DragTargetType))
				{
					retVal = DragInfo.eDropTarget.isSourceTarget;
				}
				PodcastItem targetItem = getPodcastItemAtIndex(targetIndex);
				if (targetItem != null)
				{
					// check as target
					if (targetItem.isDropTargetForType(sourceItem.DragTargetType))
					{
						if (retVal == DragInfo.eDropTarget.isSourceTarget)
						{
							retVal = DragInfo.eDropTarget.isBothTarget;
						}
						else
						{
							retVal = DragInfo.eDropTarget.isTargetTarget;
						}
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Sends one source item and one target with before/after position; both use the broadcast
		/// resource, podcast type and the shared sub-resource.
		/// </summary>
		private void MoveItem(int itemIdSource, int itemIdTarget, bool moveBefore)
		{
			DragAndDropAPI.eDropPosition dropPosition = moveBefore ? DragAndDropAPI.eDropPosition.before : DragAndDropAPI.eDropPosition.after;

			List<DragAndDropAPI.DragSourceItem> dragSourceItemsList = new List<DragAndDropAPI.DragSourceItem>()
			{
				new DragAndDropAPI.DragSourceItem("broadcast", IxroVex.TormeraServerAPI.TormeraServerBaseAPI.ResourceType.Podcast,dragAndDropSubResource,itemIdSource.ToString())
			};
			DragAndDropAPI.DropTargetItem dropTarget = new DragAndDropAPI.DropTargetItem("broadcast", IxroVex.TormeraServerAPI.TormeraServerBaseAPI.ResourceType.Podcast, dragAndDropSubResource, itemIdTarget.ToString(), dropPosition.ToString());

			DragAndDropAPI request = DragAndDropAPI.DropItems(dragSourceItemsList, dropTarget);
			// Request runs on the calling thread; on error nothing changes, and on success the
			// whole view is refreshed rather than moved locally.
			request.Request();
			if (request.Error == null)
			{
				// update UI, server request was succeded, so update by fetching data from server, Instead.. another possibe 
				// solution to check is to move stuff in client UI to prevent another network request
				refreshCurrentView();
			}
		}

		/// <summary>
		/// Called when set item / set play item callbacks are called, immediate shoud list changed as false
		/// </summary>
		public static List<PodcastGUIItemBase> getLinkedItems(Podcast_LivingItemDisplayData livingItem, IEnumerable<object> items)
		{
			// Returns null when either argument is null, otherwise a possibly empty list of GUI
			// items with the living item's broadcast UID.
			List<PodcastGUIItemBase> retVal = null;
			if (items != null && livingItem != null)
			{
                // Unlike linkToLivingItem, origin resource is not compared here.
                retVal = items.OfType<PodcastGUIItemBase>().Where(itm=> itm.BroadcastUID == livingItem.LivingItemBroadcastUID).ToList();
			}
			return retVal;
		}

		/// <summary>
		/// Called by display item setter
		/// </summary>
		public static void setItemDisplay(Podcast_LivingItemDisplayData livingItem, IEnumerable<object> items)
		{
			// Nothing happens when getLinkedItems returns null.
			List<PodcastGUIItemBase> linkedItems = getLinkedItems(livingItem, items);
			if (linkedItems != null)
			{
				foreach (var item in linkedItems)
					item.setLivingItemDisplayData(livingItem);
			}
		}
		/// <summary>
		/// Called by play item setter
		/// </summary>
		public static void setItemPlay(Podcast_LivingItemDisplayData livingItem, IEnumerable<object> items)
		{
			List<PodcastGUIItemBase> linkedItems = getLinkedItems(livingItem, items);
			if (linkedItems != null)
			{
				foreach (var item in linkedItems)
					item.setPlayItemDisplayData(livingItem);
			}
		}
		/// <summary>
		/// If o is not Podcast_LivingItemDisplayData, li is null and no item is changed.
		/// </summary>
		public void setItemDisplay(object o)
		{
			Podcast_LivingItemDisplayData li = o as Podcast_LivingItemDisplayData;
			setItemDisplay(li, dataModel.CurrentListData);
		}
		public void setItemPlay(object o)
		{
			Podcast_LivingItemDisplayData li = o as Podcast_LivingItemDisplayData;
			setItemPlay(li, dataModel.CurrentListData);
		}
	}
}
