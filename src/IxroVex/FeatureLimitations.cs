/*
 * Answers which limitation applies to a feature under the licensed products, using lookup tables
 * built once in the singleton's private constructor. The product table maps each product and
 * registration type pair to a level per feature group. The feature tables map each feature to its
 * group, its demo limit and one limitation per level. A query first resolves a level with
 * getFeatureGroupLevel, or the best level over several licenses. getFeatureLimitation then indexes
 * the feature's level array, and a runtime override wins over the table. Demo limits come from the
 * same feature rows, while demo counters are an in-memory store filled by callers.
 */
using System.Collections.Generic;
using System.Linq;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace IxroVex
{
  public class FeatureLimitations
  {
    #region singleton
    public static FeatureLimitations Instance { get; private set; } = new FeatureLimitations();
    /// <summary>
    /// Runs once, from the static initializer. The two tables share no data, so the two calls could
    /// run in either order.
    /// </summary>
    private FeatureLimitations()
    {
      initFeatureGroupLevelsForAllProducts();
      initAllFeatureGroups();
    }
    #endregion singleton
    #region private data structs

    /// <summary>
    /// Group levels for one product and registration type pair, found by a linear scan in
    /// getFeatureGroupLevel.
    /// </summary>
    private class ProductRegTypeFeaturesLevel
    {
      public ProductRegTypeFeaturesLevel(TormeraProductId productId, TormeraRegistrationType regType)
      {
        this.productId = productId;
        this.regType = regType;
      }

      public TormeraProductId productId { get; private set; }
      public TormeraRegistrationType regType { get; private set; }
      public Dictionary<FeatureGroups, FeatLvl> groupLevels { get; private set; } = new Dictionary<FeatureGroups, FeatLvl>();
    }
    /// <summary>
    /// The declared order fixes each group's column in the level arrays passed to addProduct, so
    /// reordering members shifts which column each group reads.
    /// </summary>
    enum FeatureGroups {Radio, Wishlist, Search, CaptureVideo, ScreenCapturing, CaptureAudio, Convert, DVDrip, Codecs, TV, MOP, BuyNow};

    #endregion private data structs


    #region private data
    /// <summary>
    /// Also decides whether a feature is known at all in getFeatureGroupLevel and
    /// getMaxFeatureFromVector.
    /// </summary>
    Dictionary<EnumTormeraFeatures, FeatureGroups> mapFeatureToGroup = new Dictionary<EnumTormeraFeatures, FeatureGroups>();
    Dictionary<EnumTormeraFeatures, FeatureLimitationType[]> mapFeaturesLevels = new Dictionary<EnumTormeraFeatures, FeatureLimitationType[]>();
    List<ProductRegTypeFeaturesLevel> m_ProductRegtypeFeatureGroupLevelMap = new List<ProductRegTypeFeaturesLevel>();
    Dictionary<EnumTormeraFeatures, FeatureLimitationType> featureLimitationOverrides = new Dictionary<EnumTormeraFeatures, FeatureLimitationType>();
    #endregion private data

    #region initialization
    /// <summary>
    /// A Demo row exists only for Radio, and getFeatureGroupLevel redirects every Demo query there.
    /// </summary>
    private void initFeatureGroupLevelsForAllProducts()
    {
      FeatureLimitations_Products_Matrix matrix = new FeatureLimitations_Products_Matrix();
      addProduct(TormeraProductId.Radio, TormeraRegistrationType.Demo, matrix.Tormera_Demo);
      addProduct(TormeraProductId.Radio, TormeraRegistrationType.Standard, matrix.Tormera_Standard);
      addProduct(TormeraProductId.Radio, TormeraRegistrationType.Platinum, matrix.Tormera_Platinum);

      addProduct(TormeraProductId.Rumba, TormeraRegistrationType.Standard, matrix.RT_Standard);
      addProduct(TormeraProductId.Rumba, TormeraRegistrationType.Premium, matrix.RT_Premium);
      addProduct(TormeraProductId.Rumba, TormeraRegistrationType.Platinum, matrix.RT_Platinum);

      addProduct(TormeraProductId.Tunebite, TormeraRegistrationType.Standard, matrix.TB_Standard);
      addProduct(TormeraProductId.Tunebite, TormeraRegistrationType.Premium, matrix.TB_Premium);
      addProduct(TormeraProductId.Tunebite, TormeraRegistrationType.Platinum, matrix.TB_Platinum);

      addProduct(TormeraProductId.Light, TormeraRegistrationType.Standard, matrix.Light_Standard);

      addProduct(TormeraProductId.Moviebox, TormeraRegistrationType.Standard, matrix.Moviebox_Standard);
      addProduct(TormeraProductId.Moviebox, TormeraRegistrationType.Platinum, matrix.Moviebox_Platinum);

      addProduct(TormeraProductId.MovieRocket, TormeraRegistrationType.Standard, matrix.M_Rocket_Standard);
      addProduct(TormeraProductId.MovieRocket, TormeraRegistrationType.Platinum, matrix.M_Rocket_Platinum);

      addProduct(TormeraProductId.MovieRecorder, TormeraRegistrationType.Standard, matrix.M_Rec_Standard);

      addProduct(TormeraProductId.TVRecorder, TormeraRegistrationType.Platinum, matrix.TVRecorder_Platinum);
      addProduct(TormeraProductId.PelmerelTVRecorder, TormeraRegistrationType.Platinum, matrix.PelmeRelTVRecorder_Platinum);
    }

    private void initAllFeatureGroups()
    {
      FeatureLimitations_GroupedFeatures_Matrix matrix = new FeatureLimitations_GroupedFeatures_Matrix();
      addFeaturesGroup(FeatureGroups.Radio, matrix.FeatureGroup_Radio);
      addFeaturesGroup(FeatureGroups.Wishlist, matrix.FeatureGroup_Wishlist);
      addFeaturesGroup(FeatureGroups.Search, matrix.FeatureGroup_Search);
      addFeaturesGroup(FeatureGroups.CaptureVideo, matrix.FeatureGroup_CaptureVideo);
      addFeaturesGroup(FeatureGroups.ScreenCapturing, matrix.FeatureGroup_ScreenCapturing);
      addFeaturesGroup(FeatureGroups.CaptureAudio, matrix.FeatureGroup_CaptureAudio);
      addFeaturesGroup(FeatureGroups.Convert, matrix.FeatureGroup_Convert);
      addFeaturesGroup(FeatureGroups.DVDrip, matrix.FeatureGroup_DVDrip);
      addFeaturesGroup(FeatureGroups.Codecs, matrix.FeatureGroup_Codecs);
      addFeaturesGroup(FeatureGroups.MOP, matrix.FeatureGroup_MOP);
      addFeaturesGroup(FeatureGroups.TV, matrix.FeatureGroup_TV);
      addFeaturesGroup(FeatureGroups.BuyNow, matrix.FeatureGroup_BuyNow);
    }

    /// <summary>
    /// Column (int)group supplies each group's level, so the array needs one entry per
    /// FeatureGroups member in enum order. Index 9 is TV and index 10 is MOP, although
    /// initAllFeatureGroups adds MOP first.
    /// </summary>
    private void addProduct(TormeraProductId productId, TormeraRegistrationType regType, FeatLvl[] groupLevels)
    {
      ProductRegTypeFeaturesLevel prl = new ProductRegTypeFeaturesLevel(productId, regType);
      foreach (FeatureGroups group in System.Enum.GetValues(typeof(FeatureGroups)))
      {
        prl.groupLevels[group] = groupLevels[(int)group];
      }
      m_ProductRegtypeFeatureGroupLevelMap.Add(prl);
    }

    private void addFeaturesGroup(FeatureGroups group, uint[][] groupMatrix)
    {
      for (int row = 0; row < groupMatrix.Length; ++row)
      {
        // Row layout is feature id, then demo limit, then one limitation per level starting at
        // level 0, so a row of 5 values defines levels 0 to 2. A later row for the same feature
        // replaces the earlier one.
        uint[] data = groupMatrix[row];
        EnumTormeraFeatures feature = (EnumTormeraFeatures)data[0];
        mapDemoLimits[feature] = data[1];
        mapFeatureToGroup[feature] = group;

        int size = data.Length - 2;
        mapFeaturesLevels[feature] = new FeatureLimitationType[size];
        for (int lvl = 0; lvl < size; ++lvl)
        {
          mapFeaturesLevels[feature][lvl] = (FeatureLimitationType)data[lvl + 2];
        }
      }
    }
    #endregion initialization
    
    #region public api
    /// <summary>
    /// Returns None and logs an error when the feature has no group, when no row matches the pair,
    /// or when the row lacks the group. Otherwise the first row with the exact product and
    /// registration type answers.
    /// </summary>
    public FeatLvl getFeatureGroupLevel(TormeraProductId productId, EnumTormeraFeatures feature, TormeraRegistrationType regType)
    {
      if (mapFeatureToGroup.ContainsKey(feature) == true)
      {
        if (regType == TormeraRegistrationType.Demo)
        {
          productId = TormeraProductId.Radio; // For demo, ignore product ID
        }

        foreach (ProductRegTypeFeaturesLevel prl in m_ProductRegtypeFeatureGroupLevelMap)
        {
          if (prl.productId == productId && prl.regType == regType)
          {
            FeatureGroups group = mapFeatureToGroup[feature];
            if (prl.groupLevels.ContainsKey(group))
            {
              return prl.groupLevels[group];
            }
            else
            {
              Logger.licenseManagerLog.ErrorFormat("FeatureLimitations: undefined feature group {0} for given feature", group);
              return FeatLvl.None;
            }
          }
        }
        Logger.licenseManagerLog.ErrorFormat("FeatureLimitations: no levels specified for product id {0} and registration type {1}", productId, regType);
        return FeatLvl.None;
      }
      else
      {
        Logger.licenseManagerLog.ErrorFormat("FeatureLimitations: no group found for feature {0} ", feature);
        return FeatLvl.None;
      }
    }

    /// <summary>
    /// An override wins for every level; otherwise the level indexes the feature's array. A level
    /// at or past the array's length logs an error and gives NotAllowed, and an unknown feature
    /// gives NotAllowed without logging.
    /// </summary>
    public FeatureLimitationType getFeatureLimitation(EnumTormeraFeatures feature, FeatLvl featureLevel)
    {
      if (featureLimitationOverrides.ContainsKey(feature))
      {
        return featureLimitationOverrides[feature];
      }

      if (mapFeaturesLevels.ContainsKey(feature))
      {
        FeatureLimitationType[] levels = mapFeaturesLevels[feature];
        if ((int)featureLevel < levels.Length)
        {
          return levels[(int)featureLevel];
        }
        Logger.licenseManagerLog.ErrorFormat("FeatureLimitations: feature level {0} not found for feature {1}", featureLevel, feature);
      }
      return FeatureLimitationType.NotAllowed;
    }

    public FeatureLimitationType getCurrentFeatureLimitation(EnumTormeraFeatures feature, ILicenseManager licenseManager)
    {
      FeatLvl level = getBestFeatureLevel(feature, licenseManager.getLicensedProducts());
      return getFeatureLimitation(feature, level);
    }

    /// <summary>
    /// Max compares FeatLvl by its underlying value, so the highest level over all licensed pairs
    /// wins, and failed lookups add None. The empty check avoids Max throwing on an empty sequence.
    /// </summary>
    public FeatLvl getBestFeatureLevel(EnumTormeraFeatures feature, List<System.Tuple<TormeraProductId, TormeraRegistrationType>> products)
    {      
      return products.Any() ? products.Max(product => getFeatureGroupLevel(product.Item1, feature, product.Item2)) : FeatLvl.None;
    }

    /// <summary>
    /// Walks levels upward from 0. NotAllowed yields -1, Full or IfConditionSatisfied yields that
    /// level, and any other value moves on to the next level. Example: [other, other, Full] gives
    /// 2, while [other, NotAllowed, Full] gives -1. Past the array's end the lookup answers
    /// NotAllowed, which ends the walk at -1 for a feature without an override.
    /// </summary>
    private int getMinLevelToEnableFeature(EnumTormeraFeatures feature)
    {
      int level = 0;
      while (true)
      {
        FeatureLimitationType limit = getFeatureLimitation(feature, (FeatLvl)level);
        switch (limit)
        {
          case FeatureLimitationType.NotAllowed:
            return -1;
          case FeatureLimitationType.Full:
          case FeatureLimitationType.IfConditionSatisfied:
            return level;
          default:
            ++level;
            break;
        }
      }
    }

    public EnumTormeraFeatures getMaxFeatureFromVector(List<EnumTormeraFeatures> features)
    {
      // Idea: In a vector of groups of features, return always the feature that, according to the feature matrix, allows the "highest.
      // We need this to ensure that once a user is enabled for a higher level, he never would see down-grading for all subsequent features in the same group.
      EnumTormeraFeatures ret = (EnumTormeraFeatures)(-1);

      // Only features in the first feature's group are compared; the others are logged and
      // skipped. Ties keep the earlier feature, and a walk ending at -1 never replaces the initial
      // -1. So an empty list, an unknown first feature, or a list of only never-enabled features
      // returns (EnumTormeraFeatures)(-1).
      if (features.Count > 0 && mapFeatureToGroup.ContainsKey(features[0]))
      {
        FeatureGroups featureGroup = mapFeatureToGroup[features[0]];
        int maxLvl = -1;
        foreach (EnumTormeraFeatures feature in features)
        {
          if (featureGroup != mapFeatureToGroup[feature])
          {
            Logger.licenseManagerLog.ErrorFormat("FeatureLimitations.getMaxFeatureFromVector: group {0} of feature {1} doesn't match first group {2}", mapFeatureToGroup[feature], feature, featureGroup);
            continue;
          }

          int lvl = getMinLevelToEnableFeature(feature);
          if (lvl > maxLvl)
          {
            maxLvl = lvl;
            ret = feature;
          }
        }
      }
      return ret;
    }

    /// <summary>
    /// Null removes the override and restores the matrix answer.
    /// </summary>
    public void overrideFeatureLimitation(EnumTormeraFeatures feature, FeatureLimitationType? newFeatureLimitation)
    {
      if (newFeatureLimitation.HasValue)
      {
        featureLimitationOverrides[feature] = newFeatureLimitation.Value;
      }
      else
      {
        featureLimitationOverrides.Remove(feature);
      }
    }

    /// <summary>
    /// Filled from each row's second value in addFeaturesGroup. As an instance field initializer it
    /// exists before the constructor body runs, despite its position in the class.
    /// </summary>
    Dictionary<EnumTormeraFeatures, uint> mapDemoLimits = new Dictionary<EnumTormeraFeatures, uint>();
    /// <summary>
    /// Unknown features log an error and get 0.
    /// </summary>
    public uint getDemoLimit(EnumTormeraFeatures feature)
    {
      if (mapDemoLimits.ContainsKey(feature))
      {
        return mapDemoLimits[feature];
      }
      Logger.licenseManagerLog.ErrorFormat("FeatureLimitations: no demo limit specified for feature {0}", feature);
      return 0;
    }

    Dictionary <EnumTormeraFeatures, uint> demoCounters = new Dictionary<EnumTormeraFeatures, uint>();
    public void setDemoCounter(EnumTormeraFeatures feature, uint counter)
    {
      demoCounters[feature] = counter;
    }
    /// <summary>
    /// On false the ref argument keeps the caller's value. Counters live only in memory and are
    /// filled through setDemoCounter.
    /// </summary>
    public bool getDemoCounter(EnumTormeraFeatures feature, ref uint counter)
    {
      if (demoCounters.ContainsKey(feature))
      {
        counter = demoCounters[feature];
        return true;
      }
      return false;
    }
    #endregion public api
  }
}
