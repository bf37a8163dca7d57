/*
 * Fetches episode details from the server and reshapes them into client-side info objects. Each
 * public lookup goes through getEpisodeInfo, which runs a GET on broadcastepisode/{uid}/episode
 * synchronously and casts the parsed response to the expected jData type. The TV play lookup
 * always returns an object, while the podcast and download lookups return null when no matching
 * reply comes back.
 */
using System.Text.RegularExpressions;
using System.Windows;
using ManagedConfig;
using SolneTor;

namespace IxroVex.TormeraServerAPI
{
	public class PodcastEpisode_PlayingInfo
	{
		public string url = string.Empty;
		public string episodeName = string.Empty;
		public string episodeUID = string.Empty;
		public string podcastUID = string.Empty;
		public bool isHtml = false;
	}

	public class BroadcastEpisodeDownloadInfo
	{
		public string url = string.Empty;
		public string parentName = string.Empty;
		public string episodeName = string.Empty;
		public string parentUrl = string.Empty;
		public string episodeDescription = string.Empty;
		public string logo = string.Empty;
		public bool isVideo = false;
	}

	public class BroadcastEpisodeAPI : TormeraServerBaseAPI
	{
		private BroadcastEpisodeAPI(TormeraServerBaseAPI apiBase) : base(apiBase)
		{ }

		/// <summary>
		/// The as cast gives null instead of throwing when the parsed response is not a T.
		/// </summary>
		private static T getEpisodeInfo<T>(string episodeUID) where T : class
		{
			var api = GET(string.Empty, "broadcastepisode/" + episodeUID + "/episode");
			api.Request();
			return api.Response as T;
		}

		/// <summary>
		/// For an empty UID or a missing reply, this returns an empty TVProgramsPlayInfo rather
		/// than null.
		/// </summary>
		public static TVProgramsPlayInfo getTVPlayInfo(string playingEpisodeUID)
		{
			var tvInfo = new TVProgramsPlayInfo();

			if (!string.IsNullOrEmpty(playingEpisodeUID))
			{
				var tvEpisodeInfo = getEpisodeInfo<jData.broadcast.tv.EpisodeDownload>(playingEpisodeUID);

				if (tvEpisodeInfo != null)
				{
					tvInfo.programName = tvEpisodeInfo.programName;
					tvInfo.playableUrl = tvEpisodeInfo.url;
					if (!string.IsNullOrEmpty(tvEpisodeInfo.viewport))
					{
						// "10,20,640,360" becomes an Int32Rect with x=10, y=20, width=640 and
						// height=360. Any other part count, or a part that is not a number, leaves
						// viewport unset.
						var viewportParts = tvEpisodeInfo.viewport.Split(',');
						if (viewportParts.Length == 4)
						{
							try
							{
								tvInfo.viewport = new Int32Rect(int.Parse(viewportParts[0]), int.Parse(viewportParts[1]), int.Parse(viewportParts[2]), int.Parse(viewportParts[3]));
							}
							catch
							{ }
						}
					}
				}
			}

			return tvInfo;
		}

		public static PodcastEpisode_PlayingInfo getPodcastEpisodePlayingInfo(string episodeUID)
		{
			PodcastEpisode_PlayingInfo info = null;
			var episodeInfo = getEpisodeInfo<jData.broadcast.podcast.EpisodeDownload>(episodeUID);
			if (episodeInfo != null)
			{
				info = new PodcastEpisode_PlayingInfo();
				info.url = episodeInfo.url;
				info.isHtml = IsHtml(episodeInfo.mediaType, episodeInfo.url);
				info.episodeName = episodeInfo.episodeName;
				info.episodeUID = episodeInfo.episodeUID;
				info.podcastUID = episodeInfo.podcastUID;
			}

			return info;
		}

		/// <summary>
		/// "html" counts as HTML outright, and "undefined" falls back to the URL. The unanchored
		/// pattern matches ".htm" anywhere, so both "a/page.html" and "a/page.htm?x=1" count. Any
		/// other media type is not HTML.
		/// </summary>
		private static bool IsHtml(string mediaType, string Url)
		{
			if (mediaType == "html")
			{
				return true;
			}
			else if (mediaType == "undefined")
			{
				if (Regex.IsMatch(Url, @".*\.htm(l)?"))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Only the podcast and TV source types are handled; any other type returns null.
		/// </summary>
		public static BroadcastEpisodeDownloadInfo getBroadcastEpisodeDownloadInfo(string episodeUID, SourceType itemType)
		{
			BroadcastEpisodeDownloadInfo info = null;
			switch(itemType)
			{
				case SourceType.enterPrisePodcastsUID:
					{
						var episodeInfo = getEpisodeInfo<jData.broadcast.podcast.EpisodeDownload>(episodeUID);
						if (episodeInfo != null)
						{
							info = new BroadcastEpisodeDownloadInfo();
							info.url = episodeInfo.url;
							info.parentName = episodeInfo.podcastName;
							info.episodeName = episodeInfo.episodeName;
							info.parentUrl = episodeInfo.web;
							info.episodeDescription = episodeInfo.episodeDescription;
							info.logo = episodeInfo.logo;
							info.isVideo = (episodeInfo.mediaType == "video");
						}
						break;
					}
				case SourceType.tvProgrammsUID:
					{
						var episodeInfo = getEpisodeInfo<jData.broadcast.tv.EpisodeDownload>(episodeUID);
						if (episodeInfo != null)
						{
							info = new BroadcastEpisodeDownloadInfo();
							// For TV, the download URL becomes url and the episode's playback url
							// becomes parentUrl. episodeDescription stays empty, and isVideo is
							// always true.
							info.url = episodeInfo.downloadUrl;
							info.parentName = episodeInfo.programName;
							info.episodeName = episodeInfo.episodeName;
							info.parentUrl = episodeInfo.url;
							info.logo = episodeInfo.thumbnailUrl;
							info.isVideo = true;
						}
						break;
					}
			}
			return info;
		}

		/// <summary>
		/// Returns the request unsent, unlike the lookups above.
		/// </summary>
		public static BroadcastEpisodeAPI getSubscribedEpisodes()
		{
			return new BroadcastEpisodeAPI(GET(string.Empty, "broadcastepisode/subscribedepisodes"));
		}
	}
}
