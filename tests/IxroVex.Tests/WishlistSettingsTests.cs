/*
 * Tests WishlistJobSettingsDialogDataModel: choices are saved to the config store, read back by a
 * newly opened dialog, and turned into fulfillment job data by getCurrentFulfillmentJobData.
 * OpenDialog sets the edition flag, loads the settings, resets them to defaults and enables audio
 * recording from music websites, so each test starts from the same base before setting what it
 * checks. Other tests check how choosing one setting switches others at once.
 */
using System;
using ManagedConfig;
using Xunit;

namespace IxroVex.Tests
{
    /// <summary>
    /// The wishlist job settings live in the config store (XDG_CONFIG_HOME); each test writes what it reads.
    /// </summary>
    public class WishlistSettingsTests
    {
        private static WishlistJobSettingsDialogDataModel OpenDialog(bool tormeraOne)
        {
            // The edition flag decides which sources the job may use, as the last test shows:
            // false gives a radio recording job only.
            TormeraInfo.Instance.WishesJobSettings_TormeraOneMode = tormeraOne;
            var model = new WishlistJobSettingsDialogDataModel(false);
            model.initJobSettingsDataModel(true);
            // Resetting after loading keeps values saved by an earlier test from carrying over.
            model.resetToDefault(true);
            model.EnableRecordAudioFromMusicWebsites = true;
            return model;
        }

        [Fact]
        public void SavedDialogSettingsBecomeTheFulfillmentJobOfAStartedWishlist()
        {
            var dialog = OpenDialog(true);
            dialog.MaxVersionsPerSong = 2;
            dialog.RecordMusicWebsites_AudioFromVideoTracks = false;
            dialog.CombineSourcesMethod = WishlistCombineSourcesMethodType.Balanced;
            dialog.IsAutostopWishlistFulfillingEnabled = true;
            dialog.CurrentAutostopMethod = WishlistAutostopType.DataAmount;
            dialog.AutostopDataAmountMB = 500;
            dialog.StopIfAllWishesAreFulfilled = true;
            dialog.MaxWishesToFulfillInParallel = 4;
            dialog.saveToRegistry();

            // The getter is static and gets no dialog, so the job must come from the settings
            // saved just before.
            var job = WishlistJobSettingsDialogDataModel.getCurrentFulfillmentJobData(null);

            Assert.Equal("downloadPortalAndRecordRadio", job.kind);
            // Dialog values become job strings: 2 versions becomes "2", Balanced becomes
            // "balanced", the disabled audio-from-video option leaves downloadAudio, and the
            // data-amount autostop becomes sizeOfFilesAdded with 500.
            Assert.Equal("2", job.perWishedConceptTargetLimits.maxVersionsPerTrack);
            Assert.Equal("discography", job.perWishedConceptTargetLimits.strategyArtistWishes);
            Assert.Equal("balanced", job.downloadPortalAndRecordRadio.limitStrategy);
            Assert.Equal("downloadAudio", job.downloadPortal.avHandling);
            Assert.Equal("fillUpToLimit", job.recordRadio.limitStrategy);
            Assert.Equal("sizeOfFilesAdded", job.perFulfillmentSessionLimits.limitType);
            Assert.Equal(500, job.perFulfillmentSessionLimits.sizeOfFilesAdded);
            // StopIfAllWishesAreFulfilled set to true comes out negated, as
            // keepRunningEvenIfAllWishesAreFulfilled false.
            Assert.False(job.keepRunningEvenIfAllWishesAreFulfilled);
            Assert.Equal(4, job.maxObtainingsInParallel);
        }

        [Fact]
        public void EveryChoiceSurvivesSavingAndReopeningTheDialog()
        {
            var dialog = OpenDialog(true);
            var endTime = new DateTime(2031, 5, 6, 7, 8, 9);
            dialog.ArtistWishesSelection = ArtistWishesSelectionType.WellKnownTracks;
            dialog.CombineSourcesMethod = WishlistCombineSourcesMethodType.PreferRadioAndAllowOverwrite;
            dialog.IsAutostopWishlistFulfillingEnabled = true;
            dialog.CurrentAutostopMethod = WishlistAutostopType.EndTime;
            dialog.AutostopEndTime = endTime;
            dialog.IsMaxTotalFilesPerArtistLimited = false;
            dialog.MinimumStarRating = 3;
            dialog.saveToRegistry();

            // The new model loads from the store without resetToDefault, so these values can only
            // come from the save above.
            var reopened = new WishlistJobSettingsDialogDataModel(false);
            reopened.initJobSettingsDataModel(true);

            Assert.Equal(ArtistWishesSelectionType.WellKnownTracks, reopened.ArtistWishesSelection);
            Assert.Equal(WishlistCombineSourcesMethodType.PreferRadioAndAllowOverwrite, reopened.CombineSourcesMethod);
            // RecordRadioStrategyIsFillAndImprove is never set directly; it follows from the
            // PreferRadioAndAllowOverwrite combine method.
            Assert.True(reopened.RecordRadioStrategyIsFillAndImprove);
            Assert.True(reopened.IsAutostopWishlistFulfillingEnabled);
            Assert.Equal(WishlistAutostopType.EndTime, reopened.CurrentAutostopMethod);
            Assert.Equal(endTime, reopened.AutostopEndTime);
            Assert.False(reopened.IsMaxTotalFilesPerArtistLimited);
            Assert.Equal(3, reopened.MinimumStarRating);
        }

        [Fact]
        public void CombineMethodFallsBackToAnOfferedOneAndFillAndImproveRulesOutFileCountAutostop()
        {
            var dialog = OpenDialog(true);
            dialog.IsAutostopWishlistFulfillingEnabled = true;
            // Choosing PreferRadioAndAllowOverwrite after enabling autostop disallows the
            // file-count and data-amount stops, turns autostop off and sets its method to
            // Duration.
            dialog.CombineSourcesMethod = WishlistCombineSourcesMethodType.PreferRadioAndAllowOverwrite;

            Assert.False(dialog.AllowAutostopByFilesCountAndDataAmount);
            Assert.False(dialog.IsAutostopWishlistFulfillingEnabled);
            Assert.Equal(WishlistAutostopType.Duration, dialog.CurrentAutostopMethod);

            // Turning off counting existing versions makes the combine method fall back to
            // Balanced, which is not fill-and-improve.
            dialog.CountInExistingVersionsFromMusicCollection = false;
            Assert.Equal(WishlistCombineSourcesMethodType.Balanced, dialog.CombineSourcesMethod);
            Assert.False(dialog.RecordRadioStrategyIsFillAndImprove);

            // With one version per song the combine group is hidden, and turning counting back on
            // then selects PreferMusicWebsites.
            dialog.MaxVersionsPerSong = 1;
            Assert.False(dialog.IsCombineSourcesGroupVisible);
            dialog.CountInExistingVersionsFromMusicCollection = true;
            Assert.Equal(WishlistCombineSourcesMethodType.PreferMusicWebsites, dialog.CombineSourcesMethod);
        }

        [Fact]
        public void SourcesFollowTheEditionAndTheMediaType()
        {
            var musicRecorder = OpenDialog(false);
            musicRecorder.saveToRegistry();
            var radioJob = WishlistJobSettingsDialogDataModel.getCurrentFulfillmentJobData(null);

            var tormeraOne = OpenDialog(true);
            // For the other edition the media type is also switched to Video before saving.
            tormeraOne.WishJobMediaType = MediaTypes.Video;
            tormeraOne.saveToRegistry();
            var videoJob = WishlistJobSettingsDialogDataModel.getCurrentFulfillmentJobData(null);

            // Edition false gives a recordRadio job with no download part; edition true with Video
            // gives a downloadPortal job with downloadVideo and no radio part.
            Assert.Equal("recordRadio", radioJob.kind);
            Assert.Null(radioJob.downloadPortal);
            Assert.Equal("downloadPortal", videoJob.kind);
            Assert.Equal("downloadVideo", videoJob.downloadPortal.avHandling);
            Assert.Null(videoJob.recordRadio);
        }
    }
}
