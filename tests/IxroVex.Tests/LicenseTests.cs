using System;
using System.Collections.Generic;
using IxroVex;
using ManagedInterfaces;
using Xunit;

namespace IxroVex.Tests
{
    public class LicenseTests
    {
        /// <summary>
        /// The test tool starts in demo: the demo row gives the bounded limitation. A product the test
        /// tool offers under its own name finds its matrix row once registered; an override beats
        /// the matrix until it is cleared.
        /// </summary>
        [Fact]
        public void TestToolLicenceLimitsFeaturesByProductRegistrationAndOverride()
        {
            var manager = MessagingTestToolLicenseManager.Instance;
            var limits = FeatureLimitations.Instance;
            var feature = EnumTormeraFeatures.RIP_PMP_RADIO;
            Assert.Equal(FeatureLimitationType.IfConditionSatisfied, limits.getCurrentFeatureLimitation(feature, manager));
            Assert.Equal(3u, limits.getDemoLimit(feature));

            var product = MessagingTestToolLicenseManager.getValidProductsForView(TormeraViewType.TOTALCD_JUKEBOX_STANDARD)[0];
            var registered = new List<Tuple<TormeraProductId, TormeraRegistrationType>> { Tuple.Create(product, TormeraRegistrationType.STANDARD) };
            Assert.Equal(FeatLvl.level1, limits.getBestFeatureLevel(feature, registered));
            // A demo of any product reads the one demo row.
            Assert.Equal(FeatLvl.None, limits.getFeatureGroupLevel(TormeraProductId.Tunebite, feature, TormeraRegistrationType.Demo));

            limits.overrideFeatureLimitation(feature, FeatureLimitationType.NotAllowed);
            Assert.Equal(FeatureLimitationType.NotAllowed, limits.getCurrentFeatureLimitation(feature, manager));
            limits.overrideFeatureLimitation(feature, null);
            Assert.Equal(FeatureLimitationType.IfConditionSatisfied, limits.getCurrentFeatureLimitation(feature, manager));
        }

        /// <summary>
        /// Within a group a feature that some level enables beats one that the walk from level 0
        /// finds not allowed; a feature of another group is skipped; an empty list gives no feature.
        /// </summary>
        [Fact]
        public void MaxFeatureFromVectorPicksTheFeatureNeedingTheHighestLevel()
        {
            var limits = FeatureLimitations.Instance;
            var search = new List<EnumTormeraFeatures> { EnumTormeraFeatures.musicStoreDownload, EnumTormeraFeatures.RIP_PMP_RADIO, EnumTormeraFeatures.MEDIALOAD_DOWNLOAD_ENABLED };

            Assert.Equal(EnumTormeraFeatures.MEDIALOAD_DOWNLOAD_ENABLED, limits.getMaxFeatureFromVector(search));
            Assert.Equal((EnumTormeraFeatures)(-1), limits.getMaxFeatureFromVector(new List<EnumTormeraFeatures>()));
        }
    }
}
