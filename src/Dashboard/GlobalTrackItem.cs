/*
 * Represents a playable track built from either a server Track or a local MoFileInfo, and
 * IsServerItem tells which one is set. Both constructors copy artist, album and title, derive
 * DisplayTitle and a minutes:seconds duration text, and pick a default tab. Covers come from a URL
 * through the image cache or from a local file, and display data is either created lazily for
 * local tracks or attached from outside.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using ManagedInterfaces;
using jData.media;
using BelsaTra.Utils;
using IxroVex.Utils;
using IxroVex;
using static GlobalPlayer.CNGlobalPlayer;

namespace Dashboard
{
  public class GlobalTrackItem : GlobalItem
  {
    private GlobalTrackItemDisplayData itemDisplayData = null;
    protected GlobalTrackItemDisplayData playItemDisplayData = null;

    public GlobalTrackItem(Track track, bool anyArtist, TormeraTabViews defaultTab) : base(track)
    {
      DefaultTab = defaultTab;
      JDataTrack = track;
      OwnTrack = null;
      IsAnyArtist = anyArtist;

      Artist = track.artist;
      Album = track.album;
      Title = track.title;
      updateTexts();
      setDuration(track.duration);

      IsSelectable = false;
      IsPlayable = true;
    }

    public GlobalTrackItem(MoFileInfo track) : base(null)
    {
      JDataTrack = null;
      OwnTrack = track;
      IsAnyArtist = false;
      // OwnTrack must already be set here because IsMae reads it: a local non-music file opens in
      // the Player tab, a music file in the Music tab.
      DefaultTab = IsMae ? TormeraTabViews.Player : TormeraTabViews.Music;

      Artist = track.Artist;
      Album = track.Album;
      Title = track.Title;
      updateTexts();
      // The local duration is divided by 1000 before formatting, so 185000 becomes 185 seconds,
      // shown as 3:05.
      setDuration(track.Duration / 1000);

      IsSelectable = true;
      IsPlayable = true;
    }

    public Track JDataTrack { get; private set; }
    public MoFileInfo OwnTrack { get; private set; }
    public bool IsServerItem { get { return JDataTrack != null; } }

    public bool IsAnyArtist { get; private set; }

    public String Artist { get; set; }
    public String Album { get; set; }
    public String Title { get; set; }
    public String ArtistLine { get; set; }
    /// <summary>
    /// DisplayTitle is rebuilt only here, so later changes to Artist or Title do not show until
    /// this runs again.
    /// </summary>
    protected void updateTexts() { DisplayTitle = Artist + " - " + Title; }

    public String DurationText { get; private set; }
    private void setDuration(int duration)
    {
      // Whole minutes are unpadded and seconds are padded to two digits, so 65 gives 1:05 and 600
      // gives 10:00.
      DurationText = string.Format("{0:D}:{1:D2}", (duration / 60), (duration % 60));
    }

    public bool IsMae { get { return (OwnTrack != null) && !OwnTrack.IsMusic; } }
    protected override void requestCoverAsync()
    {
      // Server covers arrive later through the cache callback, while local covers load
      // immediately; a local track with an empty cover path leaves Cover unchanged.
      if (JDataTrack != null)
      {
        ImageCache.Instance.RequestImage(JDataTrack.coverURL, (BitmapImage img) => Cover = img);
      }
      else if (!String.IsNullOrEmpty(OwnTrack.CoverPath))
      {
        Cover = ImageUtils.GetImageFromFile(OwnTrack.CoverPath);
      }
    }

    /// <summary>
    /// Returns the item's display data, created on demand for local tracks; otherwise null
    /// </summary>
    public override SolneTor.ItemDisplayData getDisplayItem()
    {
      // Server items never create display data here and return null unless data was attached
      // through setLivingItemDisplayData.
      if (itemDisplayData == null  &&  OwnTrack != null)
      {
        itemDisplayData = GlobalTrackItemDisplayData.createGlobalTrackItemDisplayData(this);
      }

      return itemDisplayData;
    }

    public void setLivingItemDisplayData(GlobalTrackItemDisplayData itemDisplayData)
    {
      this.itemDisplayData = itemDisplayData;
      this.itemDisplayData.setAttachedTabPlayingItem(this);
    }
    public void setPlayItemDisplayData(GlobalTrackItemDisplayData playItemDisplayData)
    {
      this.playItemDisplayData = playItemDisplayData;
      this.playItemDisplayData.setAttachedTabPlayingItem(this);
    }


    /// <summary>
    /// Make a copy of the current item
    /// </summary>
    public GlobalTrackItem clone()
    {
      // Rebuilding through the matching constructor recomputes texts, duration and default tab,
      // and then copyTo is applied to the new item.
      GlobalTrackItem newTrackItem = null;
      if (IsServerItem)
        newTrackItem = new GlobalTrackItem(JDataTrack, IsAnyArtist, DefaultTab);
      else
        newTrackItem = new GlobalTrackItem(OwnTrack);
      copyTo(newTrackItem);
      return newTrackItem;
    }
  }
}
