/*
 * Decides which music items one section shows at the parent's current zoom and pan. It works from
 * a copy of the items that Init sorts by visibility, highest first. It has two modes, switched by
 * UseFixedGroups. In fixed-group mode the top items fill two fixed-size groups in order. In
 * algorithm mode it looks up supporting-point tables for the current zoom level, blends them by
 * the parent's VisibilityFactor, and uses the result to band the items and give each one a size.
 * The tables and the group counts are edited as text and applied through two commands, and each
 * command then asks the parent's ViewPort to refilter.
 */
using log4net;
using ManagedInterfaces;
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;

namespace IxroVex
{
    /// <summary>
    /// Each property setter raises Notify only when the stored value actually changes.
    /// </summary>
    public class MUSectionDataModel : BindableObject
    {
        /// <summary>
        /// The default cap on how many items one visibility band may take in
        /// GetItemsToDisplay_ByAlg.
        /// </summary>
        const int DEFAULT_MAX_ITEMS = 1500;
        private int _maxItemsPerGroup = DEFAULT_MAX_ITEMS;
        /// <summary>
        /// The same separator is used both to write and to parse FixedAmountItemsTextFormat and the
        /// fixed-group status text, so changing it changes both formats.
        /// </summary>
        public static char ITEM_SEPARATOR = ';';
        private string _currentImportanceForFixedItems;
        private string _fixedAmountItemsTextFormat;
        private ICommand _cmdSetFixedAmountItems = null;
        private string _algDataTextFormat;
        private ICommand _cmdSetAlgAmountItems = null;
        /// <summary>
        /// Init replaces this list, sorted by visibility from highest to lowest, and
        /// GetVisibleItems binary-searches it, so that order must hold.
        /// </summary>
        private List<MusicUniverseBaseItem> _originalSourceList = new List<MusicUniverseBaseItem>();
        private bool _showFixedGroup = true;
        private bool _useFixedGroups = false;
        /// <summary>
        /// Built with the parent in the constructor and filled by Init, it answers the parent's X/Y
        /// offset window queries.
        /// </summary>
        private MusicUniverseLimitsDataHelper _limitsDataHelper = null;
        /// <summary>
        /// Exactly two groups are built here, and UpdateFixedGroupsValues accepts only two counts,
        /// one for each group by position.
        /// </summary>
        private List<MusicUniverseItemSizeGroup> _fixedGroupsItemsize = null;

        /// <summary>
        /// Item-size tables: the middle list can be replaced from text, while the Less and More
        /// lists keep their constructor values and are only blended in by
        /// InterpolateSupportingPoints.
        /// </summary>
        private List<MUAlgorithmSuportingPoints> _suportingPointsListForItemsize = null;
        private List<MUAlgorithmSuportingPoints> _suportingPointsListForItemsizeLess = null;
        private List<MUAlgorithmSuportingPoints> _suportingPointsListForItemsizeMore = null;

        /// <summary>
        /// Visibility-threshold tables, organised like the item-size ones: the middle list is
        /// editable and the Less and More lists act only as blend targets.
        /// </summary>
        private List<MUAlgorithmSuportingPoints> _suportingPointsListForItemVisibility = null;
        private List<MUAlgorithmSuportingPoints> _suportingPointsListForItemVisibilityLess = null;
        private List<MUAlgorithmSuportingPoints> _suportingPointsListForItemVisibilityMore = null;
        /// <summary>
        /// Shared by every instance, it is used for the binary search in
        /// FindFirstGreaterOrEqual_ByVisibility.
        /// </summary>
        private static MusicItemComparerByVisibility visibilityComparer = new MusicItemComparerByVisibility();

        public MUSectionDataModel(MusicUniverseDataModel parent)
        {
            Parent = parent;
            _limitsDataHelper = new MusicUniverseLimitsDataHelper(Parent);

            _suportingPointsListForItemsize = new List<MUAlgorithmSuportingPoints>();
            _suportingPointsListForItemVisibility = new List<MUAlgorithmSuportingPoints>();

            _suportingPointsListForItemsizeLess = new List<MUAlgorithmSuportingPoints>();
            _suportingPointsListForItemVisibilityLess = new List<MUAlgorithmSuportingPoints>();

            _suportingPointsListForItemsizeMore = new List<MUAlgorithmSuportingPoints>();
            _suportingPointsListForItemVisibilityMore = new List<MUAlgorithmSuportingPoints>();

            // The first group, picture, is filled before the second, points, in
            // GetItemsToDisplay_FixedGroups, so the higher-visibility items go to it.
            _fixedGroupsItemsize = new List<MusicUniverseItemSizeGroup>()
            {
                new MusicUniverseItemSizeGroup(2, MusicUniverseItemVisibility.picture, null),
                new MusicUniverseItemSizeGroup(2, MusicUniverseItemVisibility.points, null),
            };

            // This must come after _fixedGroupsItemsize is built, because the text is generated
            // from it; with the defaults it reads "2;2".
            FixedAmountItemsTextFormat = DataItemSize_ListWithValues_ToString();

            #region default supporting points
            #region itemsize default

            // Each item-size point holds nine thresholds for one zoom level, and the zoom-1000
            // entry holds values close to zero.
            MUAlgorithmSuportingPoints alg_itemsize_middle_s1 = new MUAlgorithmSuportingPoints(1, new double[] {
                0.9, 0.75, 0.65 , 0.55 , 0.45 , 0.35 , 0.3, 0.27, 0.2});
            MUAlgorithmSuportingPoints alg_itemsize_middle_s2 = new MUAlgorithmSuportingPoints(10, new double[] {
                0.2, 0.11, 0.08, 0.055, 0.045, 0.038, 0.032, 0.025, 0.02
            });
            MUAlgorithmSuportingPoints alg_itemsize_middle_s3 = new MUAlgorithmSuportingPoints(100, new double[] {
                0.03, 0.017,0.01 , 0.007, 0.005, 0.0035, 0.0025, 0.0018, 0.001});
            MUAlgorithmSuportingPoints alg_itemsize_middle_s4 = new MUAlgorithmSuportingPoints(1000, new double[] {
                0.000000009, 0.000000008, 0.000000007, 0.000000006, 0.000000005, 0.000000004, 0.000000003, 0.000000002, 0.000000001});

            _suportingPointsListForItemsize.Add(alg_itemsize_middle_s1);
            _suportingPointsListForItemsize.Add(alg_itemsize_middle_s2);
            _suportingPointsListForItemsize.Add(alg_itemsize_middle_s3);
            _suportingPointsListForItemsize.Add(alg_itemsize_middle_s4);

            #endregion

            #region visibility default

            // Each visibility point holds two thresholds. Zoom 1 and 1.2 share the same values, so
            // interpolating between them gives a constant, and the values then drop sharply by
            // zoom 1.21.
            MUAlgorithmSuportingPoints alg_visibility_middle_v1 = new MUAlgorithmSuportingPoints(1, new double[] { 1.1, 0.04 });
            MUAlgorithmSuportingPoints alg_visibility_middle_v2 = new MUAlgorithmSuportingPoints(1.2, new double[] { 1.1, 0.04 });
            MUAlgorithmSuportingPoints alg_visibility_middle_v3 = new MUAlgorithmSuportingPoints(1.21, new double[] { 0.18, 0.04 });
            MUAlgorithmSuportingPoints alg_visibility_middle_v4 = new MUAlgorithmSuportingPoints(10, new double[] { 0.022, 0.004 });
            MUAlgorithmSuportingPoints alg_visibility_middle_v5 = new MUAlgorithmSuportingPoints(100, new double[] { 0.002, 0.0003 });
            MUAlgorithmSuportingPoints alg_visibility_middle_v6 = new MUAlgorithmSuportingPoints(500, new double[] { 0.00027, 0.00001 });
            MUAlgorithmSuportingPoints alg_visibility_middle_v7 = new MUAlgorithmSuportingPoints(1000, new double[] { 0.00000001, 0.0000001 });

            _suportingPointsListForItemVisibility.Add(alg_visibility_middle_v1);
            _suportingPointsListForItemVisibility.Add(alg_visibility_middle_v2);
            _suportingPointsListForItemVisibility.Add(alg_visibility_middle_v3);
            _suportingPointsListForItemVisibility.Add(alg_visibility_middle_v4);
            _suportingPointsListForItemVisibility.Add(alg_visibility_middle_v5);
            _suportingPointsListForItemVisibility.Add(alg_visibility_middle_v6);
            _suportingPointsListForItemVisibility.Add(alg_visibility_middle_v7);

            #endregion
            // The middle tables are written as text in the layout UpdateAlgDataForList reads back:
            // size lines, one empty line, then visibility lines. The final NewLine makes a
            // trailing empty entry that ends the visibility section.
            AlgDataTextFormat = alg_itemsize_middle_s1.ToString() + Environment.NewLine +
                alg_itemsize_middle_s2.ToString() + Environment.NewLine +
                alg_itemsize_middle_s3.ToString() + Environment.NewLine +
                alg_itemsize_middle_s4.ToString() + Environment.NewLine + Environment.NewLine +
                alg_visibility_middle_v1.ToString() + Environment.NewLine +
                alg_visibility_middle_v2.ToString() + Environment.NewLine +
                alg_visibility_middle_v3.ToString() + Environment.NewLine +
                alg_visibility_middle_v4.ToString() + Environment.NewLine +
                alg_visibility_middle_v5.ToString() + Environment.NewLine +
                alg_visibility_middle_v6.ToString() + Environment.NewLine +
                alg_visibility_middle_v7.ToString() + Environment.NewLine;
            #endregion

            _maxItemsPerGroup = DEFAULT_MAX_ITEMS;

            #region Default LESS s/v data
            // These Less tables, and the More tables below, are never rewritten from
            // AlgDataTextFormat; they only take part when VisibilityFactor is not zero.
            _suportingPointsListForItemsizeLess.Add(new MUAlgorithmSuportingPoints(1, new double[] {
                0.9, 0.75, 0.65 , 0.55 , 0.45 , 0.35 , 0.3, 0.27, 0.2}));
            _suportingPointsListForItemsizeLess.Add(new MUAlgorithmSuportingPoints(10, new double[] {
                0.3, 0.15, 0.1, 0.06, 0.045, 0.038, 0.032, 0.025, 0.02 }));
            _suportingPointsListForItemsizeLess.Add(new MUAlgorithmSuportingPoints(100, new double[] {
                0.03, 0.017, 0.01 , 0.007, 0.005, 0.0035, 0.0025, 0.0018, 0.001}));
            _suportingPointsListForItemsizeLess.Add(new MUAlgorithmSuportingPoints(1000, new double[] {
                0.000000009, 0.000000008, 0.000000007, 0.000000006, 0.000000005, 0.000000004, 0.000000003, 0.000000002, 0.000000001}));


            _suportingPointsListForItemVisibilityLess.Add(new MUAlgorithmSuportingPoints(1, new double[] { 1.1, 0.04 }));
            _suportingPointsListForItemVisibilityLess.Add(new MUAlgorithmSuportingPoints(1.2, new double[] { 1.1, 0.04 }));
            _suportingPointsListForItemVisibilityLess.Add(new MUAlgorithmSuportingPoints(1.21, new double[] { 0.25, 0.04 }));
            _suportingPointsListForItemVisibilityLess.Add(new MUAlgorithmSuportingPoints(10, new double[] { 0.026, 0.004 }));
            _suportingPointsListForItemVisibilityLess.Add(new MUAlgorithmSuportingPoints(100, new double[] { 0.0024, 0.0003 }));
            _suportingPointsListForItemVisibilityLess.Add(new MUAlgorithmSuportingPoints(500, new double[] { 0.00027, 0.00001 }));
            _suportingPointsListForItemVisibilityLess.Add(new MUAlgorithmSuportingPoints(1000, new double[] { 0.00000001, 0.0000001 }));
            #endregion

            #region Default MORE s/v data

            _suportingPointsListForItemsizeMore.Add(new MUAlgorithmSuportingPoints(1, new double[] {
                0.9, 0.75, 0.65 , 0.55 , 0.45 , 0.35 , 0.3, 0.27, 0.2}));
            _suportingPointsListForItemsizeMore.Add(new MUAlgorithmSuportingPoints(10, new double[] {
                0.2, 0.09, 0.065, 0.045, 0.035, 0.028, 0.022, 0.018, 0.013 }));
            _suportingPointsListForItemsizeMore.Add(new MUAlgorithmSuportingPoints(100, new double[] {
                0.03, 0.016,0.009 , 0.006, 0.004, 0.003, 0.0021, 0.0015, 0.0008}));
            _suportingPointsListForItemsizeMore.Add(new MUAlgorithmSuportingPoints(1000, new double[] {
                0.000000009, 0.000000008, 0.000000007, 0.000000006, 0.000000005, 0.000000004, 0.000000003, 0.000000002, 0.000000001}));

            _suportingPointsListForItemVisibilityMore.Add(new MUAlgorithmSuportingPoints(1, new double[] { 1.1, 0.03 }));
            _suportingPointsListForItemVisibilityMore.Add(new MUAlgorithmSuportingPoints(1.2, new double[] { 1.1, 0.03 }));
            _suportingPointsListForItemVisibilityMore.Add(new MUAlgorithmSuportingPoints(1.21, new double[] { 0.15, 0.03 }));
            _suportingPointsListForItemVisibilityMore.Add(new MUAlgorithmSuportingPoints(10, new double[] { 0.017, 0.003 }));
            _suportingPointsListForItemVisibilityMore.Add(new MUAlgorithmSuportingPoints(100, new double[] { 0.0015, 0.0003 }));
            _suportingPointsListForItemVisibilityMore.Add(new MUAlgorithmSuportingPoints(500, new double[] { 0.0002, 0.000001 }));
            _suportingPointsListForItemVisibilityMore.Add(new MUAlgorithmSuportingPoints(1000, new double[] { 0.00000001, 0.0000001 }));

            #endregion

            // Sorting happens once, after every list is filled. InterpolateSupportingPoints treats
            // index 0 as the highest zoom level and the last index as the lowest, so this sort
            // order must match that.
            sortSupportingPointLists();
        }

        #region properties
        public bool ShowFixedGroup
        {
            get
            {
                return _showFixedGroup;
            }
            set
            {
                if (value != _showFixedGroup)
                {
                    _showFixedGroup = value;
                    Notify("ShowFixedGroup");
                }
            }
        }

        /// <summary>
        /// In algorithm mode this limits the items taken per visibility band; fixed-group mode does
        /// not read it.
        /// </summary>
        public int MaxItemsPerGroup
        {
            set
            {
                if (value != _maxItemsPerGroup)
                {
                    _maxItemsPerGroup = value;
                    Notify("MaxItemsPerGroup");
                }
            }
            get
            {
                return _maxItemsPerGroup;
            }
        }

        /// <summary>
        /// Besides its own name, the setter raises a notification under the name
        /// UseAlgotitmhGroups, so bindings on either name refresh when the mode flips.
        /// </summary>
        public bool UseFixedGroups
        {
            get
            {
                return _useFixedGroups;
            }
            set
            {
                if (value != _useFixedGroups)
                {
                    _useFixedGroups = value;
                    Notify("UseFixedGroups");
                    Notify("UseAlgotitmhGroups");
                }
            }
        }

        public int ItemsBetweenLimits { get; set; }

        public MusicUniverseDataModel Parent { get; private set; }

        public List<MUAlgorithmSuportingPoints> SuportingPointsListForItemsize
        {
            get
            {
                return _suportingPointsListForItemsize;
            }
        }

        public List<MUAlgorithmSuportingPoints> SuportingPointsListForItemVisibility
        {
            get
            {
                return _suportingPointsListForItemVisibility;
            }
        }

        public string CurrentImportanceForFixedItems
        {
            get
            {
                return _currentImportanceForFixedItems;
            }
            set
            {
                if (value != _currentImportanceForFixedItems)
                {
                    _currentImportanceForFixedItems = value;
                    Notify("CurrentImportanceForFixedItems");
                }
            }
        }

        public string FixedAmountItemsTextFormat
        {
            get
            {
                return _fixedAmountItemsTextFormat;
            }
            set
            {
                if (value != _fixedAmountItemsTextFormat)
                {
                    _fixedAmountItemsTextFormat = value;
                    Notify("FixedAmountItemsTextFormat");
                }
            }
        }

        /// <summary>
        /// The command is created on first access and then reused; running it parses the group
        /// counts and refilters the viewport.
        /// </summary>
        public ICommand CmdSetFixedAmountItems
        {
            get
            {
                return _cmdSetFixedAmountItems ?? (_cmdSetFixedAmountItems = new CommandHandler(() => Action_UpdateFixedAmountItems(), true));
            }
        }

        public ICommand CmdAlgFixedAmountItems
        {
            get
            {
                return _cmdSetAlgAmountItems ?? (_cmdSetAlgAmountItems = new CommandHandler(() => Action_UpdateAlgData(), true));
            }
        }

        /// <summary>
        /// Text edited here has no effect until CmdAlgFixedAmountItems runs UpdateAlgData; until
        /// then the tables in use may differ from this text.
        /// </summary>
        public string AlgDataTextFormat
        {
            get
            {
                return _algDataTextFormat;
            }
            set
            {
                if (value != _algDataTextFormat)
                {
                    _algDataTextFormat = value;
                    Notify("AlgDataTextFormat");
                }
            }
        }

        /// <summary>
        /// This returns the live list. Init swaps in a new list, so a reference taken before Init
        /// keeps the old items.
        /// </summary>
        public List<MusicUniverseBaseItem> SearchSource
        {
            get
            {
                return _originalSourceList;
            }
        }
        #endregion

        /// <summary>
        /// All six lists are sorted, including the Less and More ones that never change, using the
        /// same comparison as the constructor.
        /// </summary>
        private void sortSupportingPointLists()
        {
            _suportingPointsListForItemsize.Sort(new Comparison<MUAlgorithmSuportingPoints>(MUAlgorithmSuportingPoints.Compare));
            _suportingPointsListForItemVisibility.Sort(new Comparison<MUAlgorithmSuportingPoints>(MUAlgorithmSuportingPoints.Compare));

            _suportingPointsListForItemsizeLess.Sort(new Comparison<MUAlgorithmSuportingPoints>(MUAlgorithmSuportingPoints.Compare));
            _suportingPointsListForItemVisibilityLess.Sort(new Comparison<MUAlgorithmSuportingPoints>(MUAlgorithmSuportingPoints.Compare));

            _suportingPointsListForItemsizeMore.Sort(new Comparison<MUAlgorithmSuportingPoints>(MUAlgorithmSuportingPoints.Compare));
            _suportingPointsListForItemVisibilityMore.Sort(new Comparison<MUAlgorithmSuportingPoints>(MUAlgorithmSuportingPoints.Compare));
        }

        /// <summary>
        /// Only the two middle lists can change here. The method always returns true, so
        /// Action_UpdateAlgData always goes on to refilter.
        /// </summary>
        private bool UpdateAlgData()
        {
            string[] linesPoints = AlgDataTextFormat.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            
            // The item-size section is parsed first. It returns the lines after the first empty
            // line, and the visibility section is parsed from those. If the size section fails or
            // has no empty line after it, an empty array reaches the visibility parse. That parse
            // then fails on "no supporting points found" and leaves the visibility list as it is.
            UpdateAlgDataForList(false, UpdateAlgDataForList(true, linesPoints));

            sortSupportingPointLists();
            return true;
        }

        /// <summary>
        /// One section is parsed: lines up to the first empty line, each line through LoadFromText.
        /// The result is all or nothing, so a single bad line leaves the current list untouched.
        /// Example: with the default text, the size pass reads four lines, stops at the empty fifth
        /// entry, and returns the eight entries after it.
        /// </summary>
        private string[] UpdateAlgDataForList(bool setForItemSize, string[] lines)
        {
            string errorMessage = "";
            bool isError = false;
            List<MUAlgorithmSuportingPoints> alg_its = new List<MUAlgorithmSuportingPoints>();
            string[] nextSectionLines = new string[0];
            int i = 0;
            foreach (string line in lines)
            {
                i++;
                if (string.IsNullOrEmpty(line))
                {
                    // At most 100 lines after the separator are passed on, so a longer visibility
                    // section is cut off at that point.
                    nextSectionLines = lines.Skip(i).Take(100).ToArray();
                    break;
                }
                // Parsing stops at the first line LoadFromText rejects, and errorMessage then
                // holds its reason for the log.
                MUAlgorithmSuportingPoints alg = MUAlgorithmSuportingPoints.LoadFromText(line, out errorMessage);
                if (alg != null)
                {
                    alg_its.Add(alg);
                }
                else
                {
                    isError = true;
                    break;
                }
            }//foreach
            // A section that starts with an empty line, or an empty input array, ends up here and
            // counts as an error.
            if (alg_its.Count == 0)
            {
                errorMessage = "no supporting points found";
                isError = true;
            }

            if (isError)
            {
                Parent.DebugDataModel.UpdateLog("----!!! ERROR !!!--- Can not parse supporting points. ----!!! ERROR !!!---");
                Parent.DebugDataModel.UpdateLog(errorMessage);
            }
            else
            {
                // The list is assigned as a new object, so references returned earlier by the
                // SuportingPointsList properties keep the old points.
                if (setForItemSize)
                    _suportingPointsListForItemsize = alg_its;
                else
                    _suportingPointsListForItemVisibility = alg_its;
                // A section ending at the last line without an empty line leaves no lines for the
                // next section.
                return nextSectionLines;
            }
            return new string[0];
        }

        /// <summary>
        /// The method first builds, for each zoom level in pointsMid, a point blended with its Less
        /// or More counterpart. It then picks or interpolates one point for Parent.Zoom. A zoom
        /// above the first level or below the last is clamped to that end point. It returns null
        /// when pointsMid is empty or no pair of neighbouring levels brackets the zoom.
        /// </summary>
        private MUAlgorithmSuportingPoints InterpolateSupportingPoints(List<MUAlgorithmSuportingPoints> pointsMid, List<MUAlgorithmSuportingPoints> pointsLess, List<MUAlgorithmSuportingPoints> pointsMore)
        {
            MUAlgorithmSuportingPoints point = null;
            List<MUAlgorithmSuportingPoints> updatedPoints = new List<MUAlgorithmSuportingPoints>();
            for (int i = 0; i < pointsMid.Count; i++)
            {
                MUAlgorithmSuportingPoints middlePoint = pointsMid[i];

                // Blends with the Less or More point of the same zoom level. After UpdateAlgData
                // replaces only the mid lists, a zoom level without one blends with itself.
                MUAlgorithmSuportingPoints pointBasedOnVisibility = (Parent.VisibilityFactor > 0 ? pointsMore : pointsLess).FirstOrDefault(p => p.ZoomLevel == middlePoint.ZoomLevel) ?? middlePoint;

                MUAlgorithmSuportingPoints newPoint = new MUAlgorithmSuportingPoints();
                newPoint.ZoomLevel = middlePoint.ZoomLevel;
                // Keys come from the middle point, so the blended point keeps the middle point's
                // key layout.
                for (int j = 0; j < middlePoint.ImportanceList.Count; j++)
                {
                    KeyValuePair<int, double> middlePointKeyVal = middlePoint.ImportanceList[j];
                    // When the blend point has fewer entries, the middle entry stands in for it,
                    // so those thresholds stay unchanged.
                    KeyValuePair<int, double> blendPointKeyVal = j < pointBasedOnVisibility.ImportanceList.Count ? pointBasedOnVisibility.ImportanceList[j] : middlePointKeyVal;
                    // This is a linear mix with weight |VisibilityFactor|/10: 0 keeps the middle
                    // value and ±10 takes the blend value fully. Example: a factor of 5 at zoom 10
                    // with middle 0.022 and More 0.017 gives 0.011 + 0.0085 = 0.0195.
                    double newImportance = middlePointKeyVal.Value * (10 - Math.Abs(Parent.VisibilityFactor)) / 10 + blendPointKeyVal.Value * Math.Abs(Parent.VisibilityFactor) / 10;
                    newPoint.AddImportance(middlePointKeyVal.Key, newImportance);
                }
                updatedPoints.Add(newPoint);
            }//for

            if (updatedPoints != null && updatedPoints.Count > 0) 
            {
                // An exact match on the first level takes this branch, so no interpolation runs
                // there.
                if (Parent.Zoom >= updatedPoints[0].ZoomLevel)//zoom can be only less
                {
                    point = updatedPoints[0];
                }
                else if (Parent.Zoom <= updatedPoints[updatedPoints.Count - 1].ZoomLevel)//zoom can be only bigger
                {
                    point = updatedPoints[updatedPoints.Count - 1];
                }
                else
                {
                    // The loop does not stop at the first match. When the zoom equals an inner
                    // level, two neighbouring pairs both match, and the later pair's result is the
                    // one kept.
                    for (int i = 0; i < updatedPoints.Count - 1; i++)
                    {
                        MUAlgorithmSuportingPoints p1 = updatedPoints[i];
                        MUAlgorithmSuportingPoints p2 = updatedPoints[i + 1];
                        // p1 is the higher zoom level and p2 the lower, following the order set by
                        // sortSupportingPointLists.
                        if (Parent.Zoom <= p1.ZoomLevel && Parent.Zoom >= p2.ZoomLevel)
                        {
                            Parent.DebugDataModel.UpdateLog("InterpolateSupportingPoints with lines with zoom [" + p2.ZoomLevel + " ; " + p1.ZoomLevel + "]");
                            point = new MUAlgorithmSuportingPoints();
                            for (int j = 0; j < updatedPoints[i].ImportanceList.Count; j++)
                            {
                                double middleImportance = p1.GetImportance(j);
                                double lowImportance = p2.GetImportance(j);
                                // The interpolation is linear in 1/zoom: the weight on p2 is (1/z1
                                // − 1/z)/(1/z1 − 1/z2). Example: between 100 and 10 at zoom 50
                                // this gives (0.01−0.02)/(0.01−0.1) ≈ 0.111, so a first visibility
                                // threshold of 0.111·0.022 + 0.889·0.002 ≈ 0.0042.
                                double newVal = (1 / p1.ZoomLevel - 1 / Parent.Zoom) / (1 / p1.ZoomLevel - 1 / p2.ZoomLevel) * lowImportance + (1 / Parent.Zoom - 1 / p2.ZoomLevel) / (1 / p1.ZoomLevel - 1 / p2.ZoomLevel) * middleImportance;
                                // Values are stored under their position j, not under the keys the
                                // blended points carried.
                                point.AddImportance(j, newVal);
                            }
                        }
                    }
                }
            }

            return point;
        }

        /// <summary>
        /// Nothing here depends on a parse having succeeded: a failed parse only logs, and the
        /// refilter still runs with the old tables.
        /// </summary>
        private void Action_UpdateAlgData()
        {
            if (UpdateAlgData())
            {
                if (Parent.ViewPort != null)
                {
                    Parent.ViewPort.FilterChanged();
                }
            }
        }

        /// <summary>
        /// For example, groups holding 2 and 3 elements give "2;3", since the trailing separator is
        /// trimmed off.
        /// </summary>
        private string DataItemSize_ListWithValues_ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (MusicUniverseItemSizeGroup i in _fixedGroupsItemsize)
            {
                sb.Append(i.ElementsInGroup);
                sb.Append(ITEM_SEPARATOR);
            }

            return sb.ToString().TrimEnd(ITEM_SEPARATOR);
        }

        /// <summary>
        /// Init must run before any GetItemsToDisplay call, because both the sorted copy and the
        /// limits helper are filled here.
        /// </summary>
        public void Init(List<MusicUniverseBaseItem> source)
        {
            _originalSourceList = new List<MusicUniverseBaseItem>(source);
            // The sort puts the highest visibility first; the binary searches and the band walk in
            // GetItemsToDisplay_ByAlg depend on that order.
            _originalSourceList.Sort(delegate (MusicUniverseBaseItem a, MusicUniverseBaseItem b) { if (a.Visability  > b.Visability) return -1; else return 1; });

            // The helper gets the caller's list rather than the sorted copy, so its own ordering
            // is up to the helper.
            _limitsDataHelper.LoadData(source);
        }

        /// <summary>
        /// The text is the zoom with six decimals followed by each group's SmallestVisibility. For
        /// example, zoom 1.5 gives "1.500000 : a;b".
        /// </summary>
        public void Update_CurrentTextImportanceForFixedItems()
        {
            string currImportance = String.Format("{0:F6} : ", Parent.Zoom);
            foreach (MusicUniverseItemSizeGroup i in _fixedGroupsItemsize)
            {
                currImportance += i.SmallestVisibility;
                currImportance += ITEM_SEPARATOR;
            }
            CurrentImportanceForFixedItems = currImportance.TrimEnd(ITEM_SEPARATOR);
            // The setter stays quiet when the text is unchanged, so this extra Notify makes sure
            // bindings refresh on every refill.
            Notify("CurrentImportanceForFixedItems");
        }

        /// <summary>
        /// Counts are applied in place, so a snapshot of the groups is taken first to roll back a
        /// partial update.
        /// </summary>
        public void UpdateFixedGroupsValues()
        {
            List<MusicUniverseItemSizeGroup> oldData = _fixedGroupsItemsize.ConvertAll<MusicUniverseItemSizeGroup>((MusicUniverseItemSizeGroup i) => { return new MusicUniverseItemSizeGroup(i.ElementsInGroup, i.ItemSize, i.ElementsInGroupChanged); });

            bool isError = false;
            string[] items = FixedAmountItemsTextFormat.Split(ITEM_SEPARATOR);
            // Only input with exactly two entries, one per group, is accepted; "3", "3;4;5" and an
            // empty string are all rejected.
            if (items != null && items.Count() == 2)//fixed number of elements for tiles!
            {
                // Parsing runs from the last entry to the first. With "x;4", group 1 is set to 4
                // before "x" fails, and the rollback below then undoes that change.
                for (int i = items.Count() - 1; i >= 0; i--)
                {
                    int val = 0;
                    if (Int32.TryParse(items[i], out val))
                    {
                        _fixedGroupsItemsize[i].ElementsInGroup = val;
                    }
                    else
                    {
                        isError = true;
                        break;
                    }
                }
            }
            else
            {
                isError = true;
            }

            // On error the groups go back to the snapshot and the text is rebuilt from them, so
            // the edit box again shows the counts actually in use.
            if (isError)
            {
                Parent.DebugDataModel.UpdateLog("-= Error:Invalid input for fixedAmountItems, use old values =-");
                _fixedGroupsItemsize = oldData;
                FixedAmountItemsTextFormat = DataItemSize_ListWithValues_ToString();
            }

        }

        /// <summary>
        /// Unlike the algorithm command, this refilters even when the input was rejected and the
        /// old counts were restored.
        /// </summary>
        private void Action_UpdateFixedAmountItems()
        {
            UpdateFixedGroupsValues();
            if (Parent.ViewPort != null)
            {
                Parent.ViewPort.FilterChanged();
            }
        }

        /// <summary>
        /// A non-null rightItem at zoom below 2 limits the result to items whose visibility is at
        /// least rightItem's. Otherwise every item inside the offset window is returned. In both
        /// cases the list runs from highest visibility to lowest before the artist filter.
        /// </summary>
        public List<MusicUniverseBaseItem> GetVisibleItems(MusicUniverseBaseItem rightItem)
        {
            List<MusicUniverseBaseItem> res = null;

            // The prefix search uses the sorted source, which is why Init must have run; at zoom 2
            // and above the full window is searched instead.
            if (Parent.Zoom < 2 && rightItem != null)
            {
                int firstElementIndex = FindFirstGreaterOrEqual_ByVisibility(rightItem, _originalSourceList);
                // If no item reaches rightItem's visibility, the index is −1 and GetRange(0, 0)
                // yields an empty list.
                res = _limitsDataHelper.GetItemsBetweenLimitsFromList(_originalSourceList.GetRange(0, firstElementIndex + 1), Parent.MinXoffset, Parent.MaxXoffset, Parent.MinYoffset, Parent.MaxYoffset);
            }
            else
            {
                // The helper's result is sorted again here, because GetItemsToDisplay_ByAlg reads
                // the first and last entries as the highest and lowest visibility.
                res = _limitsDataHelper.GetItemsBetweenLimits(Parent.MinXoffset, Parent.MaxXoffset, Parent.MinYoffset, Parent.MaxYoffset);
                res.Sort(delegate (MusicUniverseBaseItem a, MusicUniverseBaseItem b) { if (a.Visability > b.Visability) return -1; else return 1; });
            }

            // Artist filtering applies only when the debug switch is on, the selection is an
            // artist, and the window list is not empty.
            if (Parent.DebugDataModel.FilterArtist && this.Parent.SelectedItem != null && res.Count > 0 && this.Parent.SelectedItem is MusicUniverseArtistItemData)
            {
                //filter by artist
                List<MusicUniverseBaseItem> updateRes = new List<MusicUniverseBaseItem>();
                // The first entry decides the mode: tracks are kept when their ArtistName starts
                // with the selected artist's text; otherwise the result becomes just the selected
                // item.
                if (res[0] is MusicUniverseTrackItemData)
                {
                    foreach (MusicUniverseBaseItem it in res)
                    {
                        if (((MusicUniverseTrackItemData)it).ArtistName.StartsWith(this.Parent.SelectedItem.Text))
                        {
                            updateRes.Add(it);
                        }
                    }
                }
                else
                {
                    updateRes.Add(this.Parent.SelectedItem);
                }

                res = updateRes;
            }

            return res;
        }

        /// <summary>
        /// In algorithm mode, p2 gets the lowest visibility threshold at the current zoom and p1
        /// the second lowest; in fixed-group mode both are set to −1.
        /// </summary>
        public void getSmallestPoints(ref double p1, ref double p2)
        {
            if (!UseFixedGroups)
            {
                MUAlgorithmSuportingPoints currentSwitchedPoint = InterpolateSupportingPoints(_suportingPointsListForItemVisibility, _suportingPointsListForItemVisibilityLess, _suportingPointsListForItemVisibilityMore);
                p2 = currentSwitchedPoint.GetLowest();
                p1 = currentSwitchedPoint.Get2ndLowest();
            }
            else
            {
                p1 = -1;
                p2 = -1;
            }
        }

        /// <summary>
        /// The entries are checked in list order, and the first threshold the importance strictly
        /// exceeds supplies the size key. Example: with thresholds 0.9, 0.75, 0.65, 0.55 and so on,
        /// an importance of 0.6 stops at 0.55 and returns that entry's key. An importance at or
        /// below all thresholds, or fixed-group mode, gives small.
        /// </summary>
        public MusicUniverseItemSize getSizeByImportance(double importance, MUAlgorithmSuportingPoints supportingPoint)
        {
            if (UseFixedGroups)
                return MusicUniverseItemSize.small;

            foreach (KeyValuePair<int, double> pair in supportingPoint.ImportanceList)
            {
                if (importance > pair.Value)
                {
                    return (MusicUniverseItemSize)pair.Key;
                }
            }
            return MusicUniverseItemSize.small;
        }

        /// <summary>
        /// The method picks the visibility and size points for the current zoom. It fetches the
        /// window items down to the lowest visibility threshold, then walks the visibility bands
        /// from lowest to highest. Each band takes up to MaxItemsPerGroup items and gives each a
        /// size, and the result is sorted by visibility again.
        /// </summary>
        public List<MusicUniverseBaseItem> GetItemsToDisplay_ByAlg()
        {
            Parent.DebugDataModel.UpdateLog(String.Format("-----------"));
            HighPerfCounterNET getVisibleItemCounter = new HighPerfCounterNET("GetVisibleItems");
            getVisibleItemCounter.Start();

            //visibility
            MUAlgorithmSuportingPoints currentSwitchedPoint = InterpolateSupportingPoints(_suportingPointsListForItemVisibility, _suportingPointsListForItemVisibilityLess, _suportingPointsListForItemVisibilityMore);
            //size
            MUAlgorithmSuportingPoints currentItemSizePoint = InterpolateSupportingPoints(_suportingPointsListForItemsize, _suportingPointsListForItemsizeLess, _suportingPointsListForItemsizeMore);

            // currentSwitchedPoint is used here before the null check further down, so a null
            // point from InterpolateSupportingPoints fails at this line.
            Logger.Instance().WriteLog(LogLevels.logINFO2, "Sup point data: " + currentSwitchedPoint.ToString());

            // This probe item carries only a visibility; it is the threshold used for the binary
            // searches.
            MusicUniverseBaseItem itemLower = new MusicUniverseBaseItem();
            itemLower.Visability = currentSwitchedPoint.GetLowest();
            
            
            Parent.DebugDataModel.UpdateLog("Use supporting point:");
            Parent.DebugDataModel.UpdateLog(currentSwitchedPoint.ToString());
            
            // Below zoom 2 this already cuts the list at the lowest threshold; at zoom 2 and above
            // it returns the whole window, and the search below trims it.
            List<MusicUniverseBaseItem> visibleItems = GetVisibleItems(itemLower);

            getVisibleItemCounter.Stop();
            double minVisability = 0;
            double maxVisability = 1;
            // The min and max come from the last and first entries, which relies on
            // GetVisibleItems returning the list highest first.
            if (visibleItems != null && visibleItems.Count > 0) 
            {
                minVisability = visibleItems[visibleItems.Count - 1].Visability;
                maxVisability = visibleItems[0].Visability;
                Parent.DebugDataModel.UpdateLog(String.Format("Items between borders: {0}, Importance [{1:F6}, {2:F6}], took {3}", visibleItems.Count, minVisability, maxVisability, getVisibleItemCounter.TotalMillis()));
            }
            else
            {
                Parent.DebugDataModel.UpdateLog("Items between borders: 0");
            }
            double maxLocalVisibility = 0;
            double minLocalVisibility = 0;
            int topNumber = 0;

            // iVisibility is the last index whose visibility still reaches the lowest threshold,
            // so items from there up to index 0 are the candidates; −1 means none.
            int iVisibility = FindFirstGreaterOrEqual_ByVisibility(itemLower, visibleItems);

            List<MusicUniverseBaseItem> list = new List<MusicUniverseBaseItem>();

            if (currentSwitchedPoint != null)
            {
                // i is shared across bands: each band resumes where the previous one left off,
                // moving toward index 0 as visibility rises.
                for (int i = iVisibility, j = currentSwitchedPoint.ImportanceList.Count - 1; j >= 0; j--)
                {
                    topNumber = 0;
                    minLocalVisibility = currentSwitchedPoint.ImportanceList[j].Value;
                    // A band spans from entry j up to entry j−1, which assumes the thresholds are
                    // stored highest first. Example: values 1.1 and 0.04 give band 1 = [0.04, 1.1)
                    // and band 0 = [1.1, 1.1), which is empty.
                    if (j > 0)
                    {
                        maxLocalVisibility = currentSwitchedPoint.ImportanceList[j - 1].Value;
                    }
                    else
                    {
                        // The topmost band is capped at 1.1.
                        maxLocalVisibility = 1.1;
                    }

                    // Since bands are visited in rising order, once a band's floor exceeds the
                    // highest item's visibility, no later band can match.
                    if (minLocalVisibility > maxVisability)
                    {
                        break;
                    }

                    // When visibleItems is empty, iVisibility is −1, so this loop never reads the
                    // list.
                    for (; i >= 0; i--)
                    {
                        MusicUniverseBaseItem item = visibleItems[i];
                        if (item.Visability >= minLocalVisibility && item.Visability < maxLocalVisibility)
                        {
                            // Items in the points band are drawn as points whatever their
                            // importance; items in other bands are sized from the size table.
                            if (currentSwitchedPoint.ImportanceList[j].Key == (int)MusicUniverseItemVisibility.points)//vizibility
                                item.ItemSize = MusicUniverseItemSize.points;
                            else
                                item.ItemSize = getSizeByImportance(item.Importance, currentItemSizePoint);
                            
                            list.Add(item);
                            topNumber++;
                        }
                        else if (item.Visability >= maxLocalVisibility)
                        {
                            // This steps back onto the item that crossed the band's ceiling so the
                            // next band starts with it, without passing iVisibility.
                            i++;
                            if (i > iVisibility)
                            {
                                i = iVisibility;
                            }
                            break;
                        }

                        // Leaving at the cap skips the decrement. The next band then starts on an
                        // item below its floor, and the leftover items of the capped band are
                        // skipped there.
                        if (topNumber >= MaxItemsPerGroup)
                        {
                            break;
                        }
                    }
                }
            }

            // Bands were gathered lowest first, so this sort restores the highest-visibility-first
            // order for the caller.
            list.Sort(delegate (MusicUniverseBaseItem a, MusicUniverseBaseItem b) { if (a.Visability > b.Visability) return -1; else return 1; });
            Parent.DebugDataModel.UpdateLog(String.Format("----------- size {0}", list.Count));
            return list;
        }

        /// <summary>
        /// With the list sorted highest first and visibilityComparer ordering the same way, this
        /// returns the last index whose visibility is at least item's, or −1 when none is. Example:
        /// for [0.9, 0.5, 0.5, 0.2], a probe of 0.5 gives 2, 0.3 gives 2, and 0.95 gives −1.
        /// </summary>
        private int FindFirstGreaterOrEqual_ByVisibility(MusicUniverseBaseItem item, List<MusicUniverseBaseItem> source, int startIndexSearch = 0)
        {
            int firstElementIndex = -1;

            int searchIndex = source.BinarySearch(startIndexSearch, source.Count - startIndexSearch, item, visibilityComparer);
            if (searchIndex < 0)
            {
                // A miss gives the complement of the insertion point; the entry just before that
                // point is the last one above the probe.
                firstElementIndex = ~searchIndex - 1;
            }
            else
            {
                firstElementIndex = searchIndex;
                // A hit may land on any of several equal entries, so the scan moves forward to the
                // last equal one.
                for (int i = searchIndex; i < source.Count; i++)
                {
                    if (source[i].Visability == item.Visability)
                    {
                        firstElementIndex = i;
                    }
                    else if (source[i].Visability < item.Visability)
                    {
                        break;
                    }
                }
            }

            return firstElementIndex;
        }

        /// <summary>
        /// The two groups are filled in order from the window items, highest visibility first. For
        /// example, with the default counts of 2 and 2, items a to e give a and b to picture, c and
        /// d to points, and e is dropped.
        /// </summary>
        public List<MusicUniverseBaseItem> GetItemsToDisplay_FixedGroups()
        {
            List<MusicUniverseBaseItem> list = new List<MusicUniverseBaseItem>();

            int amountOfItemsInGroups = 0;
            for (int i = 0; i < _fixedGroupsItemsize.Count; i++)
            {
                amountOfItemsInGroups += _fixedGroupsItemsize[i].ElementsInGroup;
            }

            // When the groups' combined capacity is at least the number of source items, nothing
            // is filled and an empty list comes back.
            if (amountOfItemsInGroups < _originalSourceList.Count)
            {
                // A null probe always takes the full-window branch of GetVisibleItems, sorted by
                // visibility; the log line reports Importance values rather than visibility.
                List<MusicUniverseBaseItem> tempList = GetVisibleItems(null);
                if (tempList.Count > 0)
                {
                    Parent.DebugDataModel.UpdateLog(String.Format("Items between borders: {0}, Importance [{1:F6}, {2:F6}]", tempList.Count, tempList[tempList.Count - 1].Importance, tempList[0].Importance));
                }

                int index = 0;

                // Emptying the groups first keeps items from a previous call out of this result.
                _fixedGroupsItemsize.ForEach((MusicUniverseItemSizeGroup g) => g.RemoveItems());

                // Each group takes items until IsGroupFull reports it full; if the window runs out
                // first, the later groups stay short or empty.
                for (int i = 0; i < _fixedGroupsItemsize.Count; i++)
                {
                    MusicUniverseItemSizeGroup group = _fixedGroupsItemsize[i];
                    while (!group.IsGroupFull() && index < tempList.Count)
                    {
                        group.AddItem(tempList[index]);
                        index++;
                    }
                }
                Update_CurrentTextImportanceForFixedItems();
                // The result lists the picture group's items before the points group's.
                _fixedGroupsItemsize.ForEach((MusicUniverseItemSizeGroup g) => list.AddRange(g.Items));
            }

            return list;
        }

        /// <summary>
        /// UseFixedGroups chooses the mode, and both paths read Parent's zoom and offsets, so Init
        /// must have been called first.
        /// </summary>
        public List<MusicUniverseBaseItem> GetItemsToDisplay()
        {
            List<MusicUniverseBaseItem> retList = null;
            if (UseFixedGroups)
            {
                retList = GetItemsToDisplay_FixedGroups();
            }
            else
            {
                retList = GetItemsToDisplay_ByAlg();
            }
            return retList;
        }
    }
}
