// Stands in for the engine's music organizer, capture core and post-processing queue: keeps the items it is given, processes none.
using System.Collections.Generic;
using System.Linq;
using ManagedInterfaces;
using PostProcessing;
using SolneTor;

namespace EngineStandIn
{
    public class StandInMusicOrganizer : MusicOrganizerManagedBase
    {
        public override bool isOwnCollectionEmpty() { return true; }
        public override void LoadSkin() { }
        public override List<string> getMusicArtists() { return new List<string>(); }
        public override List<MoArtistInfo> getMusicArtistsInfo(string searchText) { return new List<MoArtistInfo>(); }
        public override List<MoFileInfo> getTracks(string searchText, bool onlyMusic) { return new List<MoFileInfo>(); }
        public override List<MaeCategoryInfo> getMaeCategoriesInfo(string searchText) { return new List<MaeCategoryInfo>(); }
        public override MoFileInfo getBestDuplicate(string artist, string title, bool isVideo) { return null; }
    }

    public class StandInCaptureCore : ICaptureCoreManaged, IOpenedSourcesMonitor
    {
        public IOpenedSourcesMonitor GetConvertedOpenedSourcesMonitor() { return this; }
    }

    public class StandInPostProcessing : IPostProcessing
    {
        public List<PPQJob> Jobs { get; } = new List<PPQJob>();
        public List<BroadcastItemState> Downloads { get; } = new List<BroadcastItemState>();

        public void AddTormeraItem(TormeraItemData itemData, PPQJob job) { Jobs.Add(job); }
        public void startDownload(BroadcastItemState item, SourceType sourceType, EnumTormeraFeatures feature) { Downloads.Add(item); }
        public void startDownloads(IEnumerable<BroadcastItemState> items, SourceType sourceType, bool asAudio, EnumTormeraFeatures features) { Downloads.AddRange(items); }
        public void stopDownloads(IEnumerable<BroadcastItemState> items) { Downloads.RemoveAll(d => items.Contains(d)); }
    }
}
