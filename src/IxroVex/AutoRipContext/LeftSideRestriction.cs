using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using ManagedInterfaces;

namespace IxroVex.AutoRipContext
{    public class LeftSideRestrictions
    {
        /// <summary>
        /// Used when the two column layout is chosen while the stored type is none.
        /// </summary>
        public static eLeftSideNavigationType DefaultLeftSideRestrictionType = eLeftSideNavigationType.subgenres;

        /// <summary>
        /// The layout is kept consistent with the type: none goes with one column and any other
        /// type with two, except after ChangeLayoutView.
        /// </summary>
        public eColumnLayoutView LayoutView { get; private set; } = eColumnLayoutView.layout_1_column;

        protected eLeftSideNavigationType _leftSideRestrictionType;

        protected List<int> _leftSideRestrictionValues;

        public List<string> LeftSideOwnItemsValue { get; set; }

        protected IRadioLeftSideRestrictionConfig _config = null;
        
        public LeftSideRestrictions()
        {
            LeftSideRestrictionType = eLeftSideNavigationType.none;
            LeftSideRestrictionValues = new List<int>();
            LeftSideOwnItemsValue = new List<string>();
        }


        /// <summary>
        /// The config is kept so later changes can be written back; the other constructor leaves it
        /// null, so that instance keeps its changes in memory only.
        /// </summary>
        public LeftSideRestrictions(IRadioLeftSideRestrictionConfig cfg)
        {
            LeftSideRestrictionValues = new List<int>();
            LeftSideOwnItemsValue = new List<string>();
            _config = cfg;
            LoadFromConfig(cfg);
        }

        public eLeftSideNavigationType LeftSideRestrictionType
        {
            get { return _leftSideRestrictionType; }
            set
            {
                if (value != _leftSideRestrictionType)
                {                    
                    _leftSideRestrictionType = value;
                }
            }
        }

        public List<int> LeftSideRestrictionValues
        {
            get { return _leftSideRestrictionValues; }
            set
            {
                if (value != _leftSideRestrictionValues)
                {
                    _leftSideRestrictionValues = value;
                }
            }
        }

        /// <summary>
        /// Persists based on requested navigation pane configuration data.
        /// i.e. left side restriction is "none" etc
        /// </summary>
        /// <param name="cfg"></param>
        protected void SaveToConfig(IRadioLeftSideRestrictionConfig cfg)
        {
            if (cfg == null) return;
            cfg.setColumnView((int)LayoutView);
            cfg.setRestrictionType(_leftSideRestrictionType.ToString());
        }
        
        /// <summary>
        /// Loads the configuration of the left side restriction when
        /// application is started.
        /// </summary>
        /// <param name="cfg"></param>
        protected void LoadFromConfig(IRadioLeftSideRestrictionConfig cfg)
        {
            LayoutView = (eColumnLayoutView)cfg.getColumnView();
            // Enum.Parse throws on a stored string that matches no member; the comparison ignores
            // case.
            _leftSideRestrictionType = (eLeftSideNavigationType)Enum.Parse(typeof(eLeftSideNavigationType), cfg.getRestrictionType(), true); // need to parse something like "subGenres"
            _leftSideRestrictionValues.Clear();
        }

        /// <summary>
        /// Updates the restriction state based on the response coming from server.
        /// </summary>
        /// <param name="restrictionType"></param>
        /// <param name="restrictionValues"></param>
        /// <param name="ownItemsRestrictionValue"></param>
        protected void Load(eLeftSideNavigationType restrictionType, object restrictionValues, object ownItemsRestrictionValue)
        {
            LayoutView = restrictionType == eLeftSideNavigationType.none ? eColumnLayoutView.layout_1_column : eColumnLayoutView.layout_2_column;

            LeftSideRestrictionType = restrictionType;

            if (restrictionValues != null)
            {
                // A value of another type makes the as cast give null, which replaces the current
                // list.
                LeftSideRestrictionValues = restrictionValues as List<int>;
            }

            if (ownItemsRestrictionValue != null)
            {
                LeftSideOwnItemsValue = ownItemsRestrictionValue as List<string>;
            }
        }

        /// <summary>
        /// Translates server url into eLeftSideNavigationType. eg: countries/4 will create
        /// eLeftSideNavigationType.countries.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        protected static eLeftSideNavigationType RestrictionUrlToRestrictionType(string url)
        {
            // Matching is by prefix, e.g. "countries/4" gives countries; anything unrecognised
            // gives none.
            if (string.IsNullOrEmpty(url) || url.StartsWith("none"))
                return eLeftSideNavigationType.none;

            if (url.StartsWith("countries"))
            {
                return eLeftSideNavigationType.countries;
            }
            else if (url.StartsWith("subgenres"))
            {
                return eLeftSideNavigationType.subgenres;
            }

            return eLeftSideNavigationType.none;
        }

        /// <summary>
        /// Comma separated input with empty entries dropped. Lists are compared as sets, so a
        /// change of order or duplicates alone is not a change. A non-numeric value throws before
        /// anything is saved, but the own item update above has already been applied by then.
        /// </summary>
        public bool ChangeRestrictionValues(string vls, string ownItemsValue)
        {
            bool changed = false;

            List<string> tmpStringLst = ownItemsValue.Split(',').ToList();
            tmpStringLst = tmpStringLst.Where(i => (String.IsNullOrEmpty(i) == false)).ToList();
            if (LeftSideOwnItemsValue.Except(tmpStringLst).Count() != 0 || tmpStringLst.Except(LeftSideOwnItemsValue).Count() != 0)
            {
                LeftSideOwnItemsValue = tmpStringLst;
                changed = true;
            }


            tmpStringLst = vls.Split(',').ToList();
            tmpStringLst = tmpStringLst.Where(i => (String.IsNullOrEmpty(i) == false)).ToList();
            List<int> tmpSubgenreLst = tmpStringLst.Select(s => Int32.Parse(s)).ToList();

            if (LeftSideRestrictionValues.Except(tmpSubgenreLst).Count() != 0 || tmpSubgenreLst.Except(LeftSideRestrictionValues).Count() != 0)
            {
                LeftSideRestrictionValues = tmpSubgenreLst;
                // Only a change to the numeric values is saved; a change to own items alone is not
                // written.
                SaveToConfig(_config);   // also write into config
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Loads the configuration of the restriction coming from a ViewRestriction
        /// response object.
        /// </summary>
        /// <param name="serverResponse"></param>
        public void LoadFromServerResponse(RadioViewServerResponse serverResponse)
        {
            Load(RestrictionUrlToRestrictionType(serverResponse.RestrictionType),
                    serverResponse.RestrictionValues, serverResponse.OwnItemsRestrictionValues);
        }


        /// <summary>
        /// Changes the current left side restriction state and value to requested value.
        /// Then saves it to cfg and returns true when the value has changed.
        /// Returns false if the requested type is already in effect.
        /// </summary>
        public bool ChangeRestrictionType(eLeftSideNavigationType resttype)
        {
            if (LeftSideRestrictionType != resttype)
            {
                LeftSideRestrictionType = resttype;
                // Values belong to the old type, so they are cleared when the type changes.
                LeftSideRestrictionValues.Clear();
                LayoutView = LeftSideRestrictionType == eLeftSideNavigationType.none ? eColumnLayoutView.layout_1_column : eColumnLayoutView.layout_2_column;

                SaveToConfig(_config);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Flips actual column layout view
        /// </summary>
        /// <returns></returns>
        public bool ChangeLayoutView()
        {
            if (LayoutView == eColumnLayoutView.layout_1_column)
            {
                LayoutView = eColumnLayoutView.layout_2_column;                
            }
            else if (LayoutView == eColumnLayoutView.layout_2_column)
            {
                LayoutView = eColumnLayoutView.layout_1_column;                                
            }

            if (LayoutView == eColumnLayoutView.layout_2_column)
            {
                // When changing LayoutView from layout_1_column to layout_2_column, LeftSideRestrictionType might remain eLeftSideNavigationType.none
                // in such a case, we must switch LeftSideRestrictionType to one of the valid values.
                if (_config != null) _leftSideRestrictionType = (eLeftSideNavigationType)Enum.Parse(typeof(eLeftSideNavigationType), _config.getRestrictionType(), true); // need to parse something like "subGenres"

                if (LayoutView == eColumnLayoutView.layout_2_column)
                {
                    if (_leftSideRestrictionType == eLeftSideNavigationType.none)
                    {
                        _leftSideRestrictionType = DefaultLeftSideRestrictionType;
                    }

                    _leftSideRestrictionValues.Clear();             // empty filter
                    LeftSideOwnItemsValue.Clear();
                }
            }

            SaveToConfig(_config);	// also write into config file
            return true;
        }

        /// <summary>
        /// Checks if Left side is currently active state
        /// </summary>
        /// <returns></returns>
        public bool IsLeftSideVisible()
        {
            // Both conditions are needed, because ChangeLayoutView can leave one column with a
            // type other than none.
            if ((LeftSideRestrictionType != eLeftSideNavigationType.none) && (LayoutView != eColumnLayoutView.layout_1_column))
                return true;
            return false;
        }

        public bool IsNoRestriction()
        {
            return LeftSideRestrictionType == eLeftSideNavigationType.none;
        }
    }
}
