/*
 * Search proposal items for compilations, radio stations, genres, a no-matches row and special
 * entries for top charts, my music and the active favourites list, all built on the base proposal
 * classes. Constructors set the base display text and, in some overloads, placeholder and display
 * images. The overrides tell the base how to compare two proposals of the same kind, which uid
 * identifies the item, which concept object to create and what top-picks row data to build. The
 * compilation item-type enum also labels the top-picks data of the radio, genre and favourites
 * proposals.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using IxroVex.TormeraServerAPI;
using IxroVex.Favorites;
using Dialog_API;
using jData;
using jData.broadcast.radio;
using jData.media;
using NewArtistBrowser;
using BelsaTra.Utils;

namespace BelsaTra.ArtistBrowser
{
  /// <summary>
  /// The only wishable proposal here; specialItemType decides which kind of concept object
  /// createTormeraConcept builds.
  /// </summary>
  public class CompilationProposal : WishableSearchProposalItem
  {
    /// <summary>
    /// These values are also used as labels by the radio station, genre and favourites proposals
    /// when they build top-picks data.
    /// </summary>
    public enum eItemType { NormalCompilation, TopPicks_similarTo, TopPicks_genre, TopPicks_radioHistory, TopPicks_compilation }
    public CompilationProposal.eItemType getSpecialItemType() { return this.specialItemType; }
    /// <summary>
    /// Chains to the overload that takes coverUrl, so the placeholder and cover image are set and
    /// the item type stays NormalCompilation.
    /// </summary>
    public CompilationProposal(Compilation compilation) : this(compilation.compilationUID, compilation.compilation, compilation.coverUrl) { }

    public string CompilationUid { get; } = string.Empty;
    private CompilationProposal.eItemType specialItemType = CompilationProposal.eItemType.NormalCompilation;

    /// <summary>
    /// Unlike the coverUrl overload, this one sets no placeholder or display image. The
    /// MusicSearchCompilation constructor uses it.
    /// </summary>
    public CompilationProposal(string uid, string title, CompilationProposal.eItemType specialItemType = CompilationProposal.eItemType.NormalCompilation) : base(SearchProposals.Compilation)
    {
      this.CompilationUid = uid;
      SearchProposal_DisplayText = title;
      this.specialItemType = specialItemType;
    }

    public CompilationProposal(string uid, string title, string coverUrl, CompilationProposal.eItemType specialItemType = CompilationProposal.eItemType.NormalCompilation) : base(SearchProposals.Compilation)
    {
      this.CompilationUid = uid;
      this.SearchProposal_DisplayText = title;
      // With the "as" cast, the placeholder becomes null if the resource is not a BitmapImage.
      this.SearchProposal_PlaceholderImageSource = GUIUtils.GetResource("ic_image_album_none") as BitmapImage;
      this.SearchProposal_DisplayImageSource = EvaluateAndSetImage(coverUrl);
      this.specialItemType = specialItemType;
    }
    public CompilationProposal(MusicSearchCompilation musicSearchCompilation) : this(musicSearchCompilation.CompilationUID, musicSearchCompilation.CompilationName, eItemType.NormalCompilation) { }

    /// <summary>
    /// Expects other to be a CompilationProposal, because the "as" result is dereferenced directly.
    /// string.Compare returns 0 when both uids are null.
    /// </summary>
    protected override bool hasSameProposalData(SearchProposalItem other) { return string.Compare(this.CompilationUid, (other as CompilationProposal).CompilationUid) == 0; }
    /// <summary>
    /// The wish takes the current display text as its title.
    /// </summary>
    protected override Wishlist.BaseWish createWishItem() { return new Wishlist.CompilationWish(this.CompilationUid, this.SearchProposal_DisplayText); }
    protected override IxroVex.TormeraConcept createTormeraConcept()
    {
      // With TopPicks_genre, a genre concept is built, using the display text as the genre name
      // and the uid as the genre uid. The default branch only runs for values cast outside the
      // enum.
      switch (specialItemType)
      {
        //all itemtypes can be handled as basic compilation, the group type is interested in different data
        case CompilationProposal.eItemType.NormalCompilation:
        case CompilationProposal.eItemType.TopPicks_similarTo:
        case CompilationProposal.eItemType.TopPicks_radioHistory:
        case CompilationProposal.eItemType.TopPicks_compilation:
          return new IxroVex.TormeraConcept_Compilation(this);
        case CompilationProposal.eItemType.TopPicks_genre: return new IxroVex.TormeraConcept_Genre(this.SearchProposal_DisplayText, this.CompilationUid);
        default: return null;
      }
    }
    public override string getMainItemUid() { return this.CompilationUid; }
    /// <summary>
    /// Always labelled TopPicks_compilation, whatever specialItemType the proposal was created
    /// with.
    /// </summary>
    public override SearchMusic.CompilationGuiItemData getTopPicksItem()
    {
      return new SearchMusic.CompilationGuiItemData(eItemType.TopPicks_compilation, this.CompilationUid, this.SearchProposal_DisplayText);
    }
  }

  /// <summary>
  /// Identity for deduplication comes from the stream uid, but getMainItemUid and the top-picks
  /// data use the station uid.
  /// </summary>
  public class RadioStationProposal : SearchProposalItem
  {
    /// <summary>
    /// The raw logo value is kept in StationLogoPath, and the display image uses it only after it
    /// passes through getStationLogo.
    /// </summary>
    public RadioStationProposal(jData.broadcast.radio.StreamListItem streamListItem) : base(SearchProposals.RadioStation)
    {
      this.StationUId = streamListItem.stream.stationUID;
      this.StationName = streamListItem.stream.name;
      this.SearchProposal_DisplayText = streamListItem.stream.name;
      this.StationLogoPath = streamListItem.stream.logo;
      this.SearchProposal_PlaceholderImageSource = GUIUtils.GetResource("ic_radioStationPlaceholderMediumTiles") as BitmapImage;
      this.SearchProposal_DisplayImageSource = EvaluateAndSetImage(ArtistBrowserAPI.getStationLogo(streamListItem.stream.logo));
      this.StreamUId = streamListItem.stream.streamUID;
    }
    /// <summary>
    /// This overload leaves StationLogoPath unset and uses the stream name as the station name.
    /// </summary>
    public RadioStationProposal(IxroVex.AutoRipContext.RTStreamItem streamItem) : base(SearchProposals.RadioStation)
    {
      this.StationUId = streamItem.StationUID;
      this.StreamUId = streamItem.StreamUID;
      this.StationName = streamItem.StreamName;
      this.SearchProposal_DisplayText = streamItem.StreamName;
      this.SearchProposal_PlaceholderImageSource = GUIUtils.GetResource("ic_radioStationPlaceholderMediumTiles") as BitmapImage;
      this.SearchProposal_DisplayImageSource = EvaluateAndSetImage(ArtistBrowserAPI.getStationLogo(streamItem.Logo));
    }
    /// <summary>
    /// Because proposals are compared by stream uid, two streams of one station are distinct
    /// proposals. Expects other to be a RadioStationProposal.
    /// </summary>
    protected override bool hasSameProposalData(SearchProposalItem other) { return string.Compare(this.StreamUId, (other as RadioStationProposal).StreamUId) == 0; }

    public string StreamUId { get; set; }
    public string StationUId { get; set; }
    public string StationName { get; set; }
    public string StationLogoPath { get; set; }

    protected override IxroVex.TormeraConcept createTormeraConcept() { return new IxroVex.TormeraConcept_RadioStation(this); }
    public override string getMainItemUid() { return this.StationUId; }
    public override SearchMusic.CompilationGuiItemData getTopPicksItem()
    {
      // Reuses the radio-history label and passes both the station uid and the station name.
      return new SearchMusic.CompilationGuiItemData(CompilationProposal.eItemType.TopPicks_radioHistory, this.StationUId, this.StationName);
    }
  }

  public class GenreProposal : SearchProposalItem
  {
    public bool IsDetailGenre { get; } = false;
    /// <summary>
    /// For example, if uid is "genre_xyz" and getMainGenreUid returns "g1" for the name, UId
    /// becomes "g1" and IsDetailGenre stays false. If it returns null, UId stays "genre_xyz" and
    /// IsDetailGenre becomes true. Any other uid is kept as given.
    /// </summary>
    public GenreProposal(string uid, string name) : base(SearchProposals.Genre)
    {
      SearchProposal_DisplayText = name;
      this.Name = name;
      UId = uid;
      //uses the detail-genre-ID only if there is no main-genre for that detail-genre
      if (uid == "genre_xyz")
      {
        string mainGenreUid = ArtistsDataProvider.getMainGenreUid(this.Name);
        if (mainGenreUid != null) UId = mainGenreUid;
        else IsDetailGenre = true;
      }
    }
    /// <summary>
    /// Unlike the two-argument overload, this one sets the display image directly from coverUrl and
    /// sets no placeholder. A null coverUrl leaves no image, and a relative or malformed string
    /// makes new Uri throw.
    /// </summary>
    public GenreProposal(string uid, string name, string coverUrl) : base(SearchProposals.Genre)
    {
      this.SearchProposal_DisplayText = name;
      this.SearchProposal_DisplayImageSource = coverUrl != null ? new BitmapImage(new Uri(coverUrl)) : null;
      this.Name = name;
      this.UId = uid;

      // Same main-genre substitution as the two-argument constructor.
      if (uid == "genre_xyz")
      {
        string mainGenreUid = ArtistsDataProvider.getMainGenreUid(this.Name);
        if (mainGenreUid != null) UId = mainGenreUid;
        else IsDetailGenre = true;
      }
    }

    /// <summary>
    /// The comparison uses the resolved UId, so two "genre_xyz" names that map to the same main
    /// genre count as equal.
    /// </summary>
    protected override bool hasSameProposalData(SearchProposalItem other) { return string.Compare(this.UId, (other as GenreProposal).UId) == 0; }

    public string Name { get; private set; }
    public string UId { get; private set; }

    protected override IxroVex.TormeraConcept createTormeraConcept() { return new IxroVex.TormeraConcept_Genre(this.Name, this.UId); }
    public override string getMainItemUid() { return UId; }
    /// <summary>
    /// Unlike the other proposals' top-picks data, no display name is passed here.
    /// </summary>
    public override SearchMusic.CompilationGuiItemData getTopPicksItem() { return new SearchMusic.CompilationGuiItemData(CompilationProposal.eItemType.TopPicks_genre, UId); }
  }

  /// <summary>
  /// Informational row that shows the search text in a localized message.
  /// </summary>
  public class NoMatchesFoundProposalItem : SearchProposalItem
  {
    public NoMatchesFoundProposalItem(string searchText) : base(SearchProposals.NoMatchesFound)
    {
      // searchText is passed as the first format argument of the resource string.
      this.SearchProposal_DisplayText = string.Format(GUIUtils.GetStringResource("SearchProposals_NoMatchesFound"), searchText);
      this.UseLeftIndentation = false;
      // Selecting this row should leave no history entry, so the flag is set for the base class.
      DontCreateHistoryItem = true;
    }
    public override string getMainItemUid() { return null; }
    /// <summary>
    /// Always false, so a no-matches row never counts as a duplicate of another one.
    /// </summary>
    protected override bool hasSameProposalData(SearchProposalItem other) { return false; }
  }

  /// <summary>
  /// Because hasSameProposalData returns true, any two top-charts proposals count as the same data.
  /// </summary>
  public class SpecialProposal_TopCharts : SearchProposalItem
  {
    public SpecialProposal_TopCharts() : base(SearchProposals.TopCharts)
    {
      this.SearchProposal_DisplayText = GUIUtils.GetStringResource("TasteMusic_Option_Popup_TopCharts");
      this.UseLeftIndentation = false;
    }
    protected override IxroVex.TormeraConcept createTormeraConcept() { return new IxroVex.TormeraConcept_SearchSpecial(SearchProposals.TopCharts); }
    /// <summary>
    /// The main uid is the all-genres constant rather than a chart-specific uid.
    /// </summary>
    public override string getMainItemUid() { return ArtistBrowserAPI.GENRE_ALL; }
    protected override bool hasSameProposalData(SearchProposalItem other) { return true; }
  }

  /// <summary>
  /// Like top charts, every instance matches every other one. It has no main uid, so getMainItemUid
  /// returns null.
  /// </summary>
  public class SpecialProposal_MyMusic : SearchProposalItem
  {
    public SpecialProposal_MyMusic() : base(SearchProposals.MyMusic)
    {
      this.SearchProposal_DisplayText = GUIUtils.GetStringResource("Search_GenreMenuItem_MyMusic");
      this.UseLeftIndentation = false;
    }
    protected override IxroVex.TormeraConcept createTormeraConcept() { return new IxroVex.TormeraConcept_SearchSpecial(SearchProposals.MyMusic); }
    public override string getMainItemUid() { return null; }
    protected override bool hasSameProposalData(SearchProposalItem other) { return true; }
  }

  /// <summary>
  /// Tracks whichever favourites list was active when the proposal was created. A later rename of
  /// that list updates the text, but a later switch of the active list does not.
  /// </summary>
  public class SpecialProposal_FavList : SearchProposalItem
  {
    /// <summary>
    /// Field initialisers run before the constructor body, so FavlistItem is already set when
    /// getDisplayText is called in the constructor.
    /// </summary>
    public FavoriteListItem FavlistItem { get; } = FavoritesDataModel.Instance.ActiveList;

    public SpecialProposal_FavList() : base(SearchProposals.FavList)
    {
      this.SearchProposal_DisplayText = getDisplayText();
      this.UseLeftIndentation = false;
      if (FavlistItem != null)
        FavlistItem.PropertyChanged += FavlistItem_PropertyChanged;
    }

    private void FavlistItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only a rename re-reads the display text; other property changes are ignored.
      if (e.PropertyName == nameof(FavoriteListItem.Name))
        this.SearchProposal_DisplayText = getDisplayText();
    }

    protected override bool hasSameProposalData(SearchProposalItem other) { return true; }
    protected override IxroVex.TormeraConcept createTormeraConcept() { return new IxroVex.TormeraConcept_SearchSpecial(SearchProposals.FavList); }
    /// <summary>
    /// Without an active list, the text is empty rather than null.
    /// </summary>
    public override string getDisplayText() { return this.FavlistItem?.Name ?? string.Empty; }
    public override string getMainItemUid() { return this.FavlistItem?.Uid ?? string.Empty; }
    public override SearchMusic.CompilationGuiItemData getTopPicksItem()
    {
      // Uses the genre label with the list uid, which is an empty string when there is no active
      // list.
      return new SearchMusic.CompilationGuiItemData(CompilationProposal.eItemType.TopPicks_genre, this.getMainItemUid());
    }

    /// <summary>
    /// An ordinal comparison of the list uids. When both sides have a null uid, they count as
    /// equal.
    /// </summary>
    public override bool Equals(SearchProposalItem other) => string.Equals(FavlistItem?.Uid, (other as SpecialProposal_FavList)?.FavlistItem?.Uid);
  }
}
