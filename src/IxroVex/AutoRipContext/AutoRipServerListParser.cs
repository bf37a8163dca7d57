/*
 * Turns deserialized server responses (jData types) into the GUI-side list items and the
 * RadioViewServerResponse that the radio view uses. ParseNewApiResponse picks a branch by the
 * response's runtime type and copies its header fields. It hands item lists to JsonListToRTList,
 * which calls JSONItemToRTListItem for each item and drops the nulls it returns, while breadcrumbs
 * go through JsonToBreadcrumbList. Drop-target type lists are read by reflection from any response
 * object before that dispatch. ParseExtendedStreamBase separately copies mirrors and fingerprint
 * and cut settings into an ExtendedStreamData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using AutoRip;
using jData;
using jData.broadcast;
using BelsaTra.BaseServices.DebugUtils;

namespace IxroVex.AutoRipContext
{
	/// <summary>
	/// Stateless apart from PodcastItemsStates.Instance, which the single-station branch cleans up,
	/// so the static helpers can be called without an instance.
	/// </summary>
	public class AutoRipServerListParser
	{
		/// <summary> Determines whether the specified list item is a radio list item. </summary>
		/// <param name="listItem">The list item.</param>
		/// <returns>
		///   <c>true</c> if the specified list item is a radio list item; otherwise, <c>false</c>.
		/// </returns>
		public static bool isRadioListItem(object listItem)
		{
			// Stream list items always count as radio items; a Label counts only when its own
			// isNavigationTargetAreaRadio returns true. The as-cast cannot yield null because the
			// is-check runs first.
			return (listItem is jData.broadcast.radio.StreamListItem || (listItem is Label && (listItem as Label).isNavigationTargetAreaRadio()));
		}

		/// <summary> Determines whether the specified item is of type RTListItem. </summary>
		/// <param name="item">The item.</param>
		/// <returns>
		///   <c>true</c> if the specified item is a radio item; otherwise, <c>false</c>.
		/// </returns>
		public static bool isRadioItem(object item)
		{
			// Tests the GUI-side types produced by JSONItemToRTListItem, whereas isRadioListItem
			// tests the JSON-side types before conversion.
			return (item is RTListItem || item is RTListLabelItem);
		}

		/// <summary> Converts a JSON node (item) to the correct GUI List item. </summary>
		/// <param name="o">The node (item) from JSON.</param>
		/// <param name="leftSide">if set to <c>true</c> [left side].</param>
		/// <returns></returns>
		public static ListItemBase JSONItemToRTListItem(object o, bool leftSide, bool ownItems, string resource, string basePath)
		{
			// Stays null for unrecognized types, for podcast items missing either podcast or
			// latestEpisode, and for labels whose navigationTargetType fails validation;
			// JsonListToRTList drops such nulls.
			ListItemBase rtItem = null;
			if (o is jData.broadcast.radio.StreamListItem)
			{
				rtItem = new RTListServerItem(o as jData.broadcast.radio.StreamListItem);
			}
			else if (o is jData.broadcast.podcast.PodcastListItem)
			{
				var e = o as jData.broadcast.podcast.PodcastListItem;
				// Both parts are needed because updateFromServer receives them, and the podcast
				// UID is read from e.podcast.
				if ((e.podcast != null) && (e.latestEpisode != null))
				{
					var pa = new Podcast.PodcastItem(e, false, e.podcast.podcastUID, PodcastItemLocation.RadioSingleStation);
					pa.updateFromServer(e.podcast, e.latestEpisode, e);

					pa.BasePath = basePath;
					pa.NavigationUrl = e.navigationURL;
					pa.OriginResource = resource;
					rtItem = pa;
				}
			}
			else if ((o is Label) && ValidateJsonHelper.IsNavigationTargetTypeValid((o as Label).navigationTargetType))
			{
				// Left-side labels ignore the subtype chain below: own items always become
				// RTListLeftSideOwnItem, and otherwise only a Genre with a null navigationURL
				// becomes a sub-genre entry.
				if (leftSide)
				{
					var lbl = o as Label;

					if (!ownItems)
					{
						if (o is Genre && lbl.navigationURL == null)
						{
							rtItem = new RTListLeftSideSubGenre(o as Label);
						}
						else
						{
							rtItem = new RTListLeftSideItem(o as Label);
						}
					}
					else
						rtItem = new RTListLeftSideOwnItem(o as Label);
				}
				else
				{
					// The subtype checks run in order and the first match wins; any other Label
					// falls through to the navigationURL split.
					if (o is jData.broadcast.Country)
					{
						rtItem = new RTListCountryItem(o as Country);
					}
					else if (o is jData.broadcast.Genre)
					{
						rtItem = new RTListGenreItem(o as Genre);
					}
					else if (o is jData.broadcast.Artist)
					{
						rtItem = new RTListArtistItem(o as Artist);
					}
					else if (o is jData.broadcast.FavList)
					{
						rtItem = new RTFavListItem(o as FavList);
					}
					else if (o is jData.broadcast.PinnedItem)
					{
						rtItem = new RTListPinbarItem(o as PinnedItem);
					}
					else
					{
						var lbl = o as Label;
						// A null or empty navigationURL gives a static, non-navigating item; any
						// non-empty URL gives a clickable label item.
						if (!string.IsNullOrEmpty(lbl.navigationURL))
						{
							rtItem = new RTListLabelItem(lbl);
						}
						else
						{
							rtItem = new RTListStaticItem(lbl);
						}
					}
				}
			}
			else if (o is jData.broadcast.radio.TrackHistoryListItem)
			{
				rtItem = new RTHistoryItem(o as jData.broadcast.radio.TrackHistoryListItem);
			}
			// ResourceName and ViewPath are set only on items that are RTListItem; the podcast
			// branch instead sets BasePath and OriginResource on the item itself.
			if (rtItem != null)
			{
				if (rtItem is RTListItem)
				{
					(rtItem as RTListItem).ResourceName = resource;
					(rtItem as RTListItem).ViewPath = basePath;
				}
			}
			return rtItem;
		}

		/// <summary> Converts a JSON node (List) of nodes (items) to the correct GUI List items. </summary>
		/// <param name="o">The list of nodes (items) from JSON.</param>
		/// <param name="leftSide">if set to <c>true</c> [left side].</param>
		/// <returns></returns>
		private static List<object> JsonListToRTList(List<ListItem> jsonList, bool leftSide, bool ownItems, string resource, string basePath)
		{
			var rtList = new List<object>();

			// A null list yields an empty result rather than an exception.
			foreach( var item in jsonList ?? new List<ListItem>() )
			{
				var newItem = JSONItemToRTListItem(item, leftSide, ownItems, resource, basePath);
				if (newItem != null)
					rtList.Add(newItem);
			}
			return rtList;
		}

		/// <summary> Converts a JSON node (List) of nodes (item) to the correct GUI List items. </summary>
		/// <param name="o">The list of nodes (items) from JSON.</param>
		/// <returns></returns>
		private static List<RTListItem> JsonToBreadcrumbList(List<jData.broadcast.Label> brdList)
		{
			var rtList = new List<RTListItem>();
			// brdList must not be null, because foreach on it would throw, so both callers check
			// breadcrumbs first. Null entries fail every is-test and are skipped.
			foreach (var item in brdList)
			{
				if (item is jData.broadcast.Label && !ValidateJsonHelper.IsNavigationTargetTypeValid((item as jData.broadcast.Label).navigationTargetType))
					continue;

				// Artist is tested before Label so artists keep their own item type; every other
				// valid label becomes a plain label item.
				if (item is jData.broadcast.Artist)
				{
					rtList.Add(new RTListArtistItem(item as jData.broadcast.Artist));
				}
				else if (item is jData.broadcast.Label)
				{
					rtList.Add(new RTListLabelItem(item as jData.broadcast.Label));
				}
			}

			return rtList;
		}

		/// <summary>
		/// Collects every public or non-public instance property whose name ends in the suffix,
		/// keyed by the part before it; for example "station_dropTargetForTypes" becomes key
		/// "station". The cast throws if such a property is not a List&lt;string&gt;, and a null
		/// value is stored as null.
		/// </summary>
		private static Dictionary<string, List<string>> ExtractDropTargetTypes(object lst)
		{
			string dropTargetSuffix = "_dropTargetForTypes";

			var result = new Dictionary<string, List<string>>();

			var props = lst.GetType()
				.GetProperties(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public)
				.Where(f => f.Name.EndsWith(dropTargetSuffix)).ToList();

			foreach (var item in props)
			{
				var name = item.Name;
				var val = (List<string>)item.GetValue(lst, null);
				// IndexOf finds the first occurrence, so a name containing the suffix twice is cut
				// at the earlier one.
				var idx = name.IndexOf(dropTargetSuffix);

				if (idx != -1)
				{
					name = name.Substring(0, idx);
				}

				result.Add(name, val);
			}
			return result;
		}

		/// <summary> Parses the response (jSON) of the new API and converts it to proper data structures. </summary>
		/// <param name="jsn">The jSON.</param>
		/// <returns></returns>
		public object ParseNewApiResponse(object jsn)
		{
			using (new ScopedTraceNET("ParseNewApiResponse"))
			{
				// A null input or an unrecognized type returns this response with only its default
				// values.
				var ret = new RadioViewServerResponse();

				if (jsn != null)
				{
					// Runs for every non-null response, whatever branch below handles it.
					ret.DropTargetTypes = ExtractDropTargetTypes(jsn);

					if (jsn is jData.broadcast.radio.SimpleListView)
					{
						var slv = jsn as jData.broadcast.radio.SimpleListView;

						ret.Revision = slv.revision;
						ret.Resource = slv.resource;
						ret.BasePath = slv.basePath;

						ret.IsSimpleListViewResponse = true;

						if (slv.data != null)
						{
							// SimpleListView items are converted as right-side, non-own items; the
							// loop then gives each label item its OldContext, derived from the
							// base path and that item's navigation URL.
							ret.Data = JsonListToRTList(slv.data, false, false, slv.resource, ret.BasePath);
							if (ret.Data != null)
								foreach (var item in ret.Data.OfType<RTListItem>().ToList())
								{
									if (item is RTListLabelItem)
									{
										var node = item as RTListLabelItem;
										node.OldContext = RTListLabelItem.TranslateToNewApiToOldContext(ret.BasePath, node.NavigationUrl);
									}
								}
						}
					}
					else if (jsn is jData.broadcast.radio.SingleStationEntity)
					{
						var single = jsn as jData.broadcast.radio.SingleStationEntity;
						ret.Revision = single.revision;
						ret.Resource = single.resource;
						ret.BasePath = single.basePath;
						ret.IsBackEnabled = single.isBackEnabled;
						// The as-cast yields null when data does not convert to a server item,
						// leaving StationDetails null.
						ret.StationDetails = JSONItemToRTListItem(single.data, false, false, single.resource, ret.BasePath) as RTListServerItem;
					}
					else if (jsn is jData.broadcast.radio.SingleStationView)
					{
						// Podcast items built for this view use the RadioSingleStation location,
						// so idle states from earlier single-station views are cleared before new
						// ones are created.
						PodcastItemsStates.Instance.cleanupIdleItemStates(PodcastItemLocation.RadioSingleStation);
						var sdv = jsn as jData.broadcast.radio.SingleStationView;

						ret.Revision = sdv.revision;
						ret.Resource = sdv.resource;
						ret.BasePath = sdv.basePath;
						ret.IsBackEnabled = sdv.isBackEnabled;
						ret.TotalStationsCount = sdv.allStationsCount;
						ret.FilterStationsCount = sdv.filteredStationsCount;
						// A null isPinned leaves IsCurrentViewPinned at its default; any non-zero
						// value means pinned.
						if (sdv.isPinned != null)
							ret.IsCurrentViewPinned = sdv.isPinned != 0;
						ret.SearchQuery = sdv.query;
						ret.IsDeleteFavListEnabled = sdv.isDeleteFavListEnabled;
						ret.ActiveFavoritesList = sdv.activeFavList;
						ret.CurrentFavoritesList = sdv.favListName;

						if (sdv.breadcrumbs != null)
						{
							ret.BreadcrumbList = JsonToBreadcrumbList(sdv.breadcrumbs);
						}

						// Built directly rather than through JSONItemToRTListItem, so ResourceName
						// and ViewPath are not set on it here.
						ret.StationDetails = new RTListServerItem(sdv.stationDetails);
					}
					else if (jsn is jData.broadcast.radio.BrowseListView)
					{
						var blv = jsn as jData.broadcast.radio.BrowseListView;

						if (blv != null)
						{
							ret.Resource = blv.resource;
							ret.BasePath = blv.basePath;
							ret.Revision = blv.revision;
							ret.IsBackEnabled = blv.isBackEnabled;

							ret.MassRecordingTitle = blv.massrippingTitle;
							ret.TotalStationsCount = blv.allStationsCount;
							ret.FilterStationsCount = blv.filteredStationsCount;
							ret.MassRecordingUrl = blv.massrippingNavigationURL;
							ret.RestrictionType = blv.leftSideMode;
							ret.RestrictionValues = blv.leftSideSelectedItems;
							ret.OwnItemsRestrictionValues = blv.leftSideOwnSelectedItems;
							ret.Genre = blv.Genre;
							ret.ActiveFavoritesList = blv.activeFavList;
							ret.CurrentFavoritesList = blv.favListName;
							ret.IsDeleteFavListEnabled = blv.isDeleteFavListEnabled;
							if (blv.isPinned != null)
								ret.IsCurrentViewPinned = blv.isPinned != 0;
							ret.SearchQuery = blv.query;

							// Stays normal unless one of the listed subtypes matches; the checks
							// stop at the first match, so their order decides the type if one view
							// type derives from another.
							ret.RadioNavType = eRadioViewNavigationType.normal;

							ret.RecordingStationsNavigationURL = blv.recordingStationsNavigationURL;
							ret.SuitableForMassripping = blv.suitableForMassripping;

							if (blv is jData.broadcast.radio.HomeListView) ret.RadioNavType = eRadioViewNavigationType.main;
							else if (blv is jData.broadcast.radio.FavoriteListView) ret.RadioNavType = eRadioViewNavigationType.favorite;
							else if (blv is jData.broadcast.radio.FavoritesListView) ret.RadioNavType = eRadioViewNavigationType.favoritelist_manager;
							else if (blv is jData.broadcast.radio.SearchListView) ret.RadioNavType = eRadioViewNavigationType.search;
							else if (blv is jData.broadcast.radio.RecordingListView) ret.RadioNavType = eRadioViewNavigationType.recording;
							else if (blv is jData.broadcast.radio.WishListView) ret.RadioNavType = eRadioViewNavigationType.wishhunting;
							else if (blv is jData.broadcast.radio.BlackListView) ret.RadioNavType = eRadioViewNavigationType.banned;

							// blv.data is passed on without a null check here; a missing list
							// converts to an empty one.
							ret.Data = JsonListToRTList(blv.data, false, false, ret.Resource, ret.BasePath);
							// Same OldContext step as the simple list view; non-label items are
							// left unchanged.
							foreach (var item in ret.Data)
							{
								if (item is RTListLabelItem)
								{
									var node = item as RTListLabelItem;
									node.OldContext = RTListLabelItem.TranslateToNewApiToOldContext(ret.BasePath, node.NavigationUrl);
								}
							}

							// Favorite artists go before the second static item. For example, [S0,
							// A, S1, B] with static S0 and S1 becomes [S0, A, separator, artists…,
							// separator, S1, B]. With fewer than two static items, a separator and
							// the artists are appended at the end with no trailing separator.
							var favList = (blv as jData.broadcast.radio.FavoriteListView)?.artists;
							if (favList?.Count > 0)
							{
								var first = ret.Data.OfType<RTListStaticItem>().Skip(1).FirstOrDefault();

								int i = first != null ? ret.Data.IndexOf(first) : ret.Data.Count;

								ret.Data.Insert(i++, new RTSeparatorItem());

								ret.Data.InsertRange(i, favList.Select(a => new RTListArtistItem_WithoutNavigation(a)));

								if (first != null)
									ret.Data.Insert(ret.Data.IndexOf(first), new RTSeparatorItem());
							}

							if (blv.breadcrumbs != null)
							{
								ret.BreadcrumbList = JsonToBreadcrumbList(blv.breadcrumbs);
							}

							if (blv.leftSideItems != null)
							{
								// Left-side lists use leftSide true, and the own list also sets
								// ownItems. OfType keeps only RTListItem instances, dropping any
								// converted item of another type.
								var lft = JsonListToRTList(blv.leftSideItems, true, false, ret.Resource, ret.BasePath);

								if (lft != null)
								{
									ret.LeftSideList = lft.OfType<RTListItem>().ToList();
								}
							}

							if (blv.leftSideOwnItems != null)
							{
								var lftOwn = JsonListToRTList(blv.leftSideOwnItems, true, true, ret.Resource, ret.BasePath);

								if (lftOwn != null)
								{
									ret.LeftSideOwnList = lftOwn.OfType<RTListItem>().ToList();
								}
							}

							// Filters are rebuilt on every browse response, so filters from an
							// earlier response do not survive when the new one has none.
							ret.Filters.Clear();
							if (blv.filters != null)
							{
								// Boolean filters are passed through the dedicated
								// ServerSide_Filter overload; every other filter uses the general
								// one.
								blv.filters.ForEach(f => ret.Filters.Add(f is jData.broadcast.radio.filter.booleanFilter ? new ServerSide_Filter((jData.broadcast.radio.filter.booleanFilter)f) : new ServerSide_Filter(f)));
							}
						}
					}
				}
				return ret;
			}
		}

		/// <summary>
		/// Returns a default ExtendedStreamData for null or non-ExtendedStreambase input. mirrors
		/// must be non-null, since List.AddRange throws on null, and the mirrors are appended to
		/// ret.mirrorUrlList.
		/// </summary>
		public ExtendedStreamData ParseExtendedStreamBase(object jsn)
		{
			var ret = new ExtendedStreamData();
			if (jsn != null)
			{
				var ss = jsn as jData.broadcaststream.radio.ExtendedStreambase;
				if (ss != null)
				{
					ret.mirrorUrlList.AddRange(ss.mirrors);
					ret.fingerprintSecret = ss.fingerprintSecret;
					ret.fingerprintRecording = ss.fingerprintRecording;
					ret.silenceLength = ss.silenceLength;
					ret.offsetFromTagChange = ss.offsetFromTagChange;
					ret.preSearchWindowSize = ss.preSearchWindowSize;
					ret.postSearchWindowSize = ss.postSearchWindowSize;
					ret.prePad = ss.prePad;
					ret.postPad = ss.postPad;
				}
			}
			return ret;
		}
	}
}
