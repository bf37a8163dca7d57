/*
 * Translates the user's limit choices into the limits pushed to the ripper manager, clamping
 * station counts when the unlimited-ripping-servers feature is not allowed. It builds separate
 * data models for auto-rip and wish hunting over the same configuration, so both read the same
 * stored values. UpdateLimits, also run at the end of the constructor, sends the auto-rip and
 * wish-hunting limits in one pass.
 */
using AutoRip;
using ManagedInterfaces;
using System;

namespace IxroVex.AutoRipContext
{
    public class RippingLimitBusinessLogic
    {
        private IFeaturesValidator _featuresValidator = null;
        private RippingLimitationDataModel _limitationDataModelAutoRip = null;
        private RippingLimitationDataModel _limitationDataModelWishHunting = null;

        private IRipperManagerLimits _ripLimitsManager = null;

        /// <summary>
        /// Station cap applied whenever the unlimited feature is not allowed.
        /// </summary>
        public static int MAX_RIPPING_STATIONS = 7; // limitation generic

        public RippingLimitBusinessLogic(IFeaturesValidator featuresValidator,
            IAutoRipConfig cfg, 
            IRipperManagerLimits ripLimits)
        {
            _featuresValidator = featuresValidator;
            if (featuresValidator == null)
            {
                throw new ArgumentNullException("featuresValidator");
            }

            _limitationDataModelAutoRip = new RippingLimitationDataModel(featuresValidator, cfg);
            _limitationDataModelWishHunting = new RippingLimitationDataModel(featuresValidator, cfg);
            _ripLimitsManager = ripLimits;
            UpdateLimits();
        }        

        public RippingLimitationDataModel LimitationDataModel_AutoRip
        {
            get { return _limitationDataModelAutoRip; }
        }

        public RippingLimitationDataModel LimitationDataModel_WishHunting
        {
            get { return _limitationDataModelWishHunting; }
        }

        /// <summary>
        /// Compares by reference: only the auto-rip model's bandwidth limitation needs the feature,
        /// and any other limitation may always be chosen.
        /// </summary>
        public bool CheckIfChangeLimitTypeAllowed(RippingLimitation limitation)
        {
            if (limitation == _limitationDataModelAutoRip.BandwidthLimitation)
            {
                return _featuresValidator.isFeatureAllowed(EnumTormeraFeatures.eUnlimitedMusicRippingServers, true);
            }

            return true;
        }

        public bool CheckIfNOLimitTypeAllowed()
        {            
            return _featuresValidator.isFeatureAllowed(EnumTormeraFeatures.eUnlimitedMusicRippingServers, true);
        }

        // If NoLimit is choosen it has to be set to a higher than 7 value (silent updgrade)
        // if the feature is allowed
        public void UpdateAutoripLimitsToNOLimit()
        {
            // Station count becomes Int32.MaxValue with the feature and 7 without; bandwidth is
            // not limited in this mode.
            int Limit = Int32.MaxValue;
            if (!_featuresValidator.isFeatureAllowed(EnumTormeraFeatures.eUnlimitedMusicRippingServers, false))
            {
                Limit = MAX_RIPPING_STATIONS;
            }
            _ripLimitsManager.Set_AutoRip_Limits(Limit, Int32.MaxValue);
        }

        public void UpdateWishLimits()
        {
            // Wish hunting gets 10 stations with the feature and 7 without, always with unlimited
            // bandwidth.
            int Limit = 10;
            if (!_featuresValidator.isFeatureAllowed(EnumTormeraFeatures.eUnlimitedMusicRippingServers, false))
            {
                Limit = MAX_RIPPING_STATIONS;
            }
            _ripLimitsManager.Set_WishHunting_Limits(Limit, Int32.MaxValue);
        }

        public void UpdateLimits()
        {
            // Without a ripper manager nothing is pushed.
            if (_ripLimitsManager != null)
            {
                if (_limitationDataModelAutoRip.NoLimitSelected)
                {
                    UpdateAutoripLimitsToNOLimit();
                }
                else
                {
                    // When station limiting is not selected this reads Int32.MaxValue through the
                    // config and list snapping, so without the feature it is cut to 7; with the
                    // feature a value such as 12 is kept.
                    int StationLimit = _limitationDataModelAutoRip.StationLimitation.CurrentLimit;
                    if (StationLimit > MAX_RIPPING_STATIONS)
                    {
                        if (!_featuresValidator.isFeatureAllowed(EnumTormeraFeatures.eUnlimitedMusicRippingServers, false))
                        {
                            StationLimit = MAX_RIPPING_STATIONS;
                        }
                    }
                    _ripLimitsManager.Set_AutoRip_Limits(StationLimit, _limitationDataModelAutoRip.BandwidthLimitation.CurrentLimit);
                }
                UpdateWishLimits();
            }
        }
       
    }


}
