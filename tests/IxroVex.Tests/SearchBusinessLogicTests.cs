/*
 * Recording a search result: WishesAndSearchBusinessLogic asks the fake engine's StartRecord for
 * an item, keeps that item on the result, and on stop asks the item to cancel. The legal-warning
 * prompt is answered yes through a static delegate, which finally clears.
 */
using System.Linq;
using IxroVex.Start;
using jData.media;
using ManagedInterfaces;
using SearchMusic;
using SolneTor;
using Wishlist;
using Xunit;

namespace IxroVex.Tests
{
    [Collection("Start")]
    public class SearchBusinessLogicTests
    {
        [WpfFact]
        public void RecordedResultKeepsTheEnginesItemWhichStopCancels()
        {
            // Built only for its effect on the program's static state; the instance itself isn't
            // used.
            new StartKernel();
            var engine = new InterfaceFake<ISearchResultsManaged>();
            var item = new ManagedSolneTortate { IsProcessing = true };
            ManagedSolneTortate.Action? requested = null;
            item.ActionRequested += action => requested = action;
            // StartRecord answers with this item, so the result can be checked to keep the very
            // same object.
            engine.Values["StartRecord"] = item;
            var bl = new WishesAndSearchBusinessLogic(new InterfaceFake<ISearchPluginsManaged>().Object, engine.Object);
            var result = new SearchResultData(new TrackSearchResult { title = "Song", artist = "Band" }, null, null, false, false);
            // Answers the legal warning with yes; without it RecordAsAudio would stop at the
            // prompt.
            UserConfirmationDialogsManager.set_LegalWarning_SearchMusicRecord_Delegate(config => true);
            try
            {
                Assert.True(bl.RecordAsAudio(new[] { result }));
                Assert.Same(item, result.TormeraItem);
                // The second argument passed to StartRecord is true.
                Assert.Equal(true, engine.Calls.Single(c => c.Key == "StartRecord").Value[1]);

                bl.StopRecord(new[] { result });
                // Stopping doesn't cancel through the engine; it raises a Cancel request on the
                // item the result keeps.
                Assert.Equal(ManagedSolneTortate.Action.Cancel, requested);
            }
            finally
            {
                UserConfirmationDialogsManager.set_LegalWarning_SearchMusicRecord_Delegate(null);
            }
        }
    }
}
