/*
 * Models the limit choices shown to the user and keeps them in step with stored configuration.
 * RippingLimitation wraps one config source, exposes its allowed values as a sorted list and snaps
 * any current or requested limit onto that list; RippingLimitationDataModel holds a station and a
 * bandwidth limitation and tracks one of them as the selection. Changes are written straight
 * through to the config and announced with Notify, while refused changes use UIDelayedNotify so
 * bound views reload the unchanged value.
 */
using AutoRip;
using ManagedInterfaces;
using System;
using System.Collections.Generic;

namespace IxroVex.AutoRipContext
{
    public class RippingLimitation : BindableObject
    {
        private RippingLimitationConfigInterface config;
        private List<int> limits = null;

        /// <summary>
        /// Update runs here so LimitValues is populated before any read of CurrentLimit.
        /// </summary>
        public RippingLimitation(RippingLimitationConfigInterface config)
        {
            this.config = config;
            if (config == null)
            {
                throw new ArgumentNullException("rippingLimitationConfig");
            }
            Update();
        }  

        public virtual List<int> LimitValues
        {
            get { return limits; }
        }

        /// <summary>
        /// Example with values 384, 512, 1024: a stored 600 reads as 1024, while 2000 matches
        /// nothing, Find returns the default 0 and the result becomes MaxLimit.
        /// </summary>
        public virtual int CurrentLimit
        {
            get
            {
                // if the current limit is in our list no conversion is necessary
                if (LimitValues.IndexOf(config.Limit) != -1)
                {
                    return config.Limit;
                }
                // if the current limit is not in our list we search the first item that is greater
                // as the current limit
                else
                {
                    // Find returns the first match, which is the smallest value at or above the
                    // limit only because Update sorted the list.
                    int result = LimitValues.Find(item => item >= config.Limit);
                    // if there is no higher item in the list we use the highest allowed value
                    if (result == 0)
                    {
                        result = config.MaxLimit;
                    }
                    return result;
                }
            }
            set
            {
                // The comparison uses the raw value before snapping, so a requested value that
                // snaps onto the stored one still writes and notifies.
                if (config.Limit != value)
                {
                    // Values above 7 are refused when the config disallows them, which for station
                    // limits depends on the unlimited feature; bandwidth values are always
                    // accepted.
                    if ((value > RippingLimitBusinessLogic.MAX_RIPPING_STATIONS) && !config.IsCurrentLimitValueAllwoed)
                    {
                        UIDelayedNotify("CurrentLimit"); // old value has to be restored
                    }
                    else
                    {
                        // if the current limit is in our list no conversion is necessary
                        if (LimitValues.IndexOf(value) != -1)
                        {
                            config.Limit = value;
                        }
                        // if the current limit is not in our list we search the first item that is greater
                        // as the current limit
                        else
                        {
                            int conversion = LimitValues.Find(item => item >= value);
                            // if there is no higher item in the list we use the highest allowed value
                            if (conversion == 0)
                            {
                                conversion = config.MaxLimit;
                            }
                            config.Limit = conversion;
                        }
                        Notify("CurrentLimit");
                    }
                }
            }
        }

        public virtual bool IsSelected
        {
            get { return config.IsSelected; }
            // Writes through only on a real change, so repeated selection does not re-notify.
            set
            {
                if (config.IsSelected != value)
                {
                    config.IsSelected = value;
                    Notify("IsSelected");
                }
            }
        }

        public virtual bool IsAllowed
        {
            get { return config.IsAllowed; }
        }

        /// <summary>
        /// Rebuilds the list from config, dropping values outside MinLimit..MaxLimit, e.g.
        /// bandwidth values under 384; both properties are notified since the snapped current limit
        /// may change with the list.
        /// </summary>
        public virtual void Update()
        {
            limits = new List<int>();
            foreach (int val in config.LimitValues)
            {
                if ((val >= config.MinLimit) && (val <= config.MaxLimit))
                {
                    limits.Add(val);
                }
            }
            limits.Sort();

            Notify("LimitValues");
            Notify("CurrentLimit");
        }

    }


    public class RippingLimitationDataModel : BindableObject
    {
        private RippingLimitation stationLimitation = null;
        private RippingLimitation bandwidthLimitation = null;
        private List<RippingLimitation> limitations = null;
        private RippingLimitation selectedLimitation = null;

        private IAutoRipConfig cfg = null;         
        private bool noLimitSelected = false;

        /// <summary>
        /// Selection from stored flags: bandwidth is taken only if allowed and flagged, an allowed
        /// and flagged station limitation overrides it, and the station limitation is the fallback.
        /// </summary>
        public RippingLimitationDataModel(IFeaturesValidator featuresValidator, IAutoRipConfig cfg)
        {
            this.cfg = cfg;

            bandwidthLimitation = new RippingLimitation(new BandwidthLimitConfig(featuresValidator, cfg));
            stationLimitation = new RippingLimitation(new StationLimitConfig(featuresValidator, cfg));
            noLimitSelected = cfg.getNoLimitAutoRipRipping();
            if (bandwidthLimitation == null)
            {
                throw new ArgumentNullException("bandwidthLimitation");
            }
            if (BandwidthLimitation.IsAllowed && BandwidthLimitation.IsSelected)
            {
                selectedLimitation = BandwidthLimitation;
            }

            if (stationLimitation == null)
            {
                throw new ArgumentNullException("stationLimitation");
            }
            if (StationLimitation.IsAllowed && StationLimitation.IsSelected)
            {
                selectedLimitation = StationLimitation;
            }
            if (selectedLimitation == null)
            {
                selectedLimitation = StationLimitation;
            }

            limitations = new List<RippingLimitation>();
            limitations.Add(StationLimitation);
            limitations.Add(BandwidthLimitation);
        }

        /// <summary>
        /// The flag is stored in config but not announced through Notify.
        /// </summary>
        public virtual bool NoLimitSelected
        {
            get { return noLimitSelected; }
            set {
                if (value != noLimitSelected)
                {
                    noLimitSelected = value;
                    
                    cfg.setNoLimitAutoRipRipping(value);
                }                
            }
        }

        public virtual RippingLimitation StationLimitation
        {
            get { return stationLimitation; }
        }

        public virtual RippingLimitation BandwidthLimitation
        {
            get { return bandwidthLimitation; }
        }

        public virtual List<RippingLimitation> Limitations
        {
            get { return limitations; }
        }

        public virtual RippingLimitation SelectedLimitation
        {
            get { return selectedLimitation; }
            set
            {
                // Null or disallowed values are refused and the view is told to reload; otherwise
                // the previous limitation is unflagged before the new one is flagged, so this
                // setter leaves only the new choice flagged.
                if ((value != null) && value.IsAllowed)
                {
                    if ((selectedLimitation != null) && (selectedLimitation != value))
                    {
                        selectedLimitation.IsSelected = false;
                    }
                    selectedLimitation = value; 
                    if (selectedLimitation != null)
                    {
                        selectedLimitation.IsSelected = true;
                    }
                    
                    Notify("SelectedLimitation");
                }
                else
                {
                    UIDelayedNotify("SelectedLimitation");
                }
            }
        }

        /// <summary>
        /// If the current selection has lost permission it switches to the other limitation through
        /// the setter, which still refuses it if that one is not allowed either; both lists are
        /// then rebuilt from config.
        /// </summary>
        public virtual void Update()
        {
            Notify("Limitations");
            if (!SelectedLimitation.IsAllowed)
            {
                if (SelectedLimitation != StationLimitation)
                {
                    SelectedLimitation = StationLimitation;
                }
                else
                {
                    SelectedLimitation = BandwidthLimitation;
                }
            }
            StationLimitation.Update();
            BandwidthLimitation.Update();
        }

    }
}
