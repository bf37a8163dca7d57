/*
 * Holds two lookup tables of feature access. The first maps each product-and-registration row to
 * one FeatLvl per feature group. The second lists, for each group, the features it contains and
 * the limitation each level grants. The level read from a product row at a group's position
 * selects one of the last four columns in that group's rows. Both tables are public instance
 * fields initialised inline, so every instance gets its own arrays, and nothing here checks that
 * rows have twelve cells or six columns.
 */
using ManagedInterfaces;

namespace IxroVex
{
    /// <summary>
    /// Level of each feature group per product and registration type, indexed in the order of
    /// FeatureLimitations.FeatureGroups: Radio, Wishlist, Search, CaptureVideo, ScreenCapturing,
    /// CaptureAudio, Convert, DVDrip, Codecs, TV, MOP, BuyNow.
    /// </summary>
    public class FeatureLimitations_Products_Matrix
    {
        /// <summary>
        /// Short aliases let each product row read as twelve cells in feature-group order.
        /// </summary>
        const FeatLvl N = FeatLvl.None, L1 = FeatLvl.level1, L2 = FeatLvl.level2, U = FeatLvl.unlimited;

        /// <summary>
        /// Every cell here is N, so each group resolves to the None column of the grouped matrix.
        /// </summary>
        public FeatLvl[] Tormera_Demo = { N, N, N, N, N, N, N, N, N, N, N, N };
        public FeatLvl[] Tormera_Standard = { L1, L1, L1, L1, L1, L1, L1, L1, L1, L1, L1, L1 };
        public FeatLvl[] Tormera_Platinum = { U, U, U, U, U, U, U, U, U, U, U, U };
        /// <summary>
        /// These rows grant only positions 0, 1 and 11 (Radio, Wishlist and BuyNow), at L1, L2 or U
        /// by tier.
        /// </summary>
        public FeatLvl[] RT_Standard = { L1, L1, N, N, N, N, N, N, N, N, N, L1 };
        public FeatLvl[] RT_Premium = { L2, L2, N, N, N, N, N, N, N, N, N, L2 };
        public FeatLvl[] RT_Platinum = { U, U, N, N, N, N, N, N, N, N, N, U };
        public FeatLvl[] TB_Standard = { N, N, L1, L1, L1, L1, L1, N, L1, N, N, L1 };
        public FeatLvl[] TB_Premium = { N, N, L2, L2, L2, L2, L2, N, L2, N, N, L2 };
        public FeatLvl[] TB_Platinum = { N, N, U, U, U, U, U, N, U, N, N, U };
        public FeatLvl[] Light_Standard = { L1, N, L1, L1, N, L1, N, N, N, N, N, L1 };
        public FeatLvl[] Moviebox_Standard = { N, N, N, L1, L1, N, L1, L1, L1, N, N, L1 };
        public FeatLvl[] Moviebox_Platinum = { N, N, N, U, U, N, U, U, U, N, N, U };
        public FeatLvl[] M_Rocket_Standard = { N, N, L1, L1, N, L1, L1, N, L1, N, N, L1 };
        public FeatLvl[] M_Rocket_Platinum = { N, N, U, U, N, U, U, N, U, N, N, U };
        /// <summary>
        /// Position 9 is TV and position 10 is MOP; in this row MOP is L1 while TV is N.
        /// </summary>
        public FeatLvl[] M_Rec_Standard = { L1, L1, L1, N, N, L1, N, N, L1, N, L1, L1 };
        /// <summary>
        /// These two rows are identical: they grant only CaptureVideo, Codecs, TV and BuyNow, all
        /// at U.
        /// </summary>
        public FeatLvl[] TVRecorder_Platinum = { N, N, N, U, N, N, N, N, U, U, N, U };
        public FeatLvl[] PelmeRelTVRecorder_Platinum = { N, N, N, U, N, N, N, N, U, U, N, U };
    }

    /// <summary>
    /// Rows per feature group: feature, demo limit, then the limitation at level None, level1,
    /// level2 and unlimited (0 NotAllowed, 1 Full, 2 IfConditionSatisfied, 3 WhiteLabelFullVersion).
    /// </summary>
    public class FeatureLimitations_GroupedFeatures_Matrix
    {
        /// <summary>
        /// The limitation values are cast to uint so they can sit in the same uint rows as the
        /// feature ids.
        /// </summary>
        const uint No = (uint)FeatureLimitationType.NotAllowed, Full = (uint)FeatureLimitationType.Full, Cond = (uint)FeatureLimitationType.IfConditionSatisfied;

        /// <summary>
        /// Casts a feature enum to uint so it can be the first cell of a row.
        /// </summary>
        static uint F(EnumTormeraFeatures feature) { return (uint)feature; }

        /// <summary>
        /// Each row has six cells. For RIP_PMP_RADIO, a product at level1 reads index 3 (0 is the
        /// feature, 1 the demo limit, 2 None), which is Full.
        /// </summary>
        public uint[][] FeatureGroup_Radio =
        {
            new uint[] { F(EnumTormeraFeatures.eUnlimitedMusicRippingServers), 0, No, Cond, Full, Full },
            new uint[] { F(EnumTormeraFeatures.RIP_PMP_RADIO), 3, Cond, Full, Full, Full },
            new uint[] { F(EnumTormeraFeatures.radioRelisting_or_broadcaster_labels), 0, No, Full, Full, Full },
        };
        public uint[][] FeatureGroup_Wishlist =
        {
            new uint[] { F(EnumTormeraFeatures.TormeraMusicRecorder_CreateAutomusicJobAndFulfill_InternetRadio), 3, Cond, Full, Full, Full },
        };
        /// <summary>
        /// MEDIALOAD_AUTO_DOWNLOAD_ENABLED is NotAllowed at both None and level1 and opens only at
        /// level2, so it differs between Standard and Premium products.
        /// </summary>
        public uint[][] FeatureGroup_Search =
        {
            new uint[] { F(EnumTormeraFeatures.musicStoreDownload), 0, No, Cond, Full, Full },
            new uint[] { F(EnumTormeraFeatures.MEDIALOAD_DOWNLOAD_ENABLED), 3, Cond, Full, Full, Full },
            new uint[] { F(EnumTormeraFeatures.MEDIALOAD_AUTO_DOWNLOAD_ENABLED), 0, No, No, Full, Full },
        };
        public uint[][] FeatureGroup_CaptureVideo =
        {
            new uint[] { F(EnumTormeraFeatures._VIDEO_STREAMS), 3, Cond, Full, Full, Full },
            new uint[] { F(EnumTormeraFeatures.ENABLE_TORMERA_LITE_ALLOW_BACKGROUND_SAVE), 0, No, Full, Full, Full },
        };
        /// <summary>
        /// Empty groups have no rows, so the level for ScreenCapturing, Convert or DVDrip controls
        /// no feature here.
        /// </summary>
        public uint[][] FeatureGroup_ScreenCapturing = { };
        public uint[][] FeatureGroup_CaptureAudio =
        {
            new uint[] { F(EnumTormeraFeatures.MESSAGING_TESTTOOL_VOICE), 0, Cond, Full, Full, Full },
        };
        public uint[][] FeatureGroup_Convert = { };
        public uint[][] FeatureGroup_DVDrip = { };
        public uint[][] FeatureGroup_Codecs =
        {
            new uint[] { F(EnumTormeraFeatures.EllemexEngine), 0, No, Full, Full, Full },
        };
        /// <summary>
        /// Here the MOP field comes before TV, while the product rows put TV at position 9 and MOP
        /// at 10.
        /// </summary>
        public uint[][] FeatureGroup_MOP =
        {
            new uint[] { F(EnumTormeraFeatures.MESSAGING_TESTTOOL_TAB), 0, Cond, Full, Full, Full },
        };
        public uint[][] FeatureGroup_TV =
        {
            new uint[] { F(EnumTormeraFeatures.TVPrograms), 3, Cond, Full, Full, Full },
        };
        /// <summary>
        /// BuyNow runs the other way. It is Full at None, conditional at level1, and NotAllowed at
        /// level2 and unlimited, so higher levels turn these features off.
        /// </summary>
        public uint[][] FeatureGroup_BuyNow =
        {
            new uint[] { F(EnumTormeraFeatures.startupBuynow), 0, Full, Cond, No, No },
            new uint[] { F(EnumTormeraFeatures.exitBuynow), 0, Full, Cond, No, No },
        };
    }
}
