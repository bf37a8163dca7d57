/*
 * An artist tile that can be backed by server artist data, by local artist info or only by a name.
 * Every constructor sets Artist and then calls init, which shows the name as the title and makes
 * the tile neither selectable nor playable. The cover comes from the server's cover URL when
 * server data exists, otherwise it is looked up by artist name.
 */
using ManagedInterfaces;
using jData.media;
using IxroVex.Utils;

namespace Dashboard
{
	public class GlobalArtistItem : GlobalItem
	{
		public jData.media.Artist ServerInfo
		{
			get { return JDataListItem as jData.media.Artist; }     // this even works if 'JDataListItem' is 'null'
			set { JDataListItem = value; }
		}
		public MoArtistInfo LocalInfo { get; private set; }
		public string       Artist    { get; private set; }
		public bool         IsServerArtist { get { return ServerInfo != null; } }
		public bool         IsLocalArtist  { get { return LocalInfo  != null; } }

		public GlobalArtistItem(string                 artist,     TormeraTabViews defaultTab) : base(null)    { Artist = artist;        init(defaultTab); }
		public GlobalArtistItem(jData.media.Artist     artist,     TormeraTabViews defaultTab) : base(artist)  { Artist = artist.artist; init(defaultTab); }
		public GlobalArtistItem(MoArtistInfo artistInfo, TormeraTabViews defaultTab) : base(null)    { LocalInfo = artistInfo; Artist = artistInfo.Artist; init(defaultTab); }

		protected void init(TormeraTabViews defaultTab)
		{
			DefaultTab = defaultTab;
			DisplayTitle = Artist;
			IsSelectable = false;
			IsPlayable = false;
		}
		protected override void requestCoverAsync()
		{
			if (ServerInfo != null)
			{
				// Both requests finish through a callback that assigns Cover, so the cover appears
				// once the image arrives.
				ImageCache.Instance.RequestImage(ServerInfo.coverUrl, (img) => Cover = img);
			}
			else
			{
				ImageCache.Instance.RequestArtistImage(Artist, (img) => Cover = img);
			}
		}

		public GlobalArtistItem clone()
		{
			// Starts from the name-only constructor, which passes null to the base, then copies
			// both data sources through the setters and lets copyTo carry over the remaining base
			// state.
			GlobalArtistItem res = new GlobalArtistItem(Artist, DefaultTab);
			res.ServerInfo = ServerInfo;
			res.LocalInfo  = LocalInfo;
			copyTo(res);
			return res;
		}
	}
}
