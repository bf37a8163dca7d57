/*
 * Supplies the bandwidth variant of a ripping limitation, reading and writing its values through
 * the auto-rip configuration and gating availability on the unlimited-ripping-servers feature.
 * RippingLimitation consumes it to build its sorted choice list and to snap the current limit onto
 * that list.
 */
using AutoRip;
using ManagedInterfaces;
using System;
using System.Collections.Generic;

namespace IxroVex.AutoRipContext
{
    public class BandwidthLimitConfig : RippingLimitationConfigInterface
    {
        private IFeaturesValidator _featuresValidator = null;
        private IAutoRipConfig _cfg = null;

        public BandwidthLimitConfig(IFeaturesValidator featuresValidator, IAutoRipConfig cfg)
        {
            _featuresValidator = featuresValidator;
            if (featuresValidator == null)
            {
                throw new ArgumentNullException("featuresValidator");
            }

            _cfg = cfg;
            if (cfg == null)
            {
                throw new ArgumentNullException("IAutoRipConfig");
            }
        }

        public List<int> LimitValues
        {
            // Re-parses the configured string on every read, so config changes show up without
            // caching; values below MinLimit are filtered out later by RippingLimitation.Update.
            get { return ConfigParser.ParseConfigLimitsString(_cfg.getBandwidthLimits()); }       
        }

        public int MinLimit
        {
            get { return 384; }
        }

        public int MaxLimit
        {
            get { return Int32.MaxValue; }
        }

        public int Limit
        {
            // When bandwidth limiting is off this reports Int32.MaxValue, which reads as no limit.
            get { return (IsSelected ? _cfg.getUserBandwidth() : MaxLimit); }
            set { _cfg.setUserBandwidth(value); }
        }

        public bool IsSelected
        {
            get { return _cfg.getLimitBandwidth(); }
            set { _cfg.setLimitBandwidth(value); }
        }

        public bool IsAllowed
        {
            get { return _featuresValidator.isFeatureAllowed(EnumTormeraFeatures.eUnlimitedMusicRippingServers, false); }
        }

        public bool IsCurrentLimitValueAllwoed
        {
            get { return true; }
        }
    }
}
