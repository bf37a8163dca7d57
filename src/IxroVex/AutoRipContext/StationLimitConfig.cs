/*
 * Supplies the station-count variant of a ripping limitation from the auto-rip configuration.
 * Station limiting is always available, but values above the station cap are accepted only when
 * the unlimited-ripping-servers feature is allowed, which RippingLimitation checks on every
 * change.
 */
using AutoRip;
using ManagedInterfaces;
using System;
using System.Collections.Generic;

namespace IxroVex.AutoRipContext
{
    public class StationLimitConfig : RippingLimitationConfigInterface
    {
        private IFeaturesValidator _featuresValidator = null;
        private IAutoRipConfig _cfg = null;

        public StationLimitConfig(IFeaturesValidator featuresValidator, IAutoRipConfig cfg)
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
            get
            {
                // Parsed fresh on each read; with MinLimit 0 only negative configured values are
                // filtered out.
                return ConfigParser.ParseConfigLimitsString(_cfg.getListServersCount());
            }
        }

        public int MinLimit
        {
            get { return 0; }
        }

        public int MaxLimit
        {
            get { return Int32.MaxValue;}
        }

        public int Limit
        {
            get
            {
                // With station limiting off this reports Int32.MaxValue, which
                // RippingLimitBusinessLogic later cuts to 7 when the feature is not allowed.
                return (IsSelected ? _cfg.getMaxNrOfServers() : MaxLimit);
            }
            set { _cfg.setMaxNrOfServers(value); }
        }

        public bool IsSelected
        {
            get { return _cfg.getLimitServers(); }
            set { _cfg.setLimitServers(value); }
        }

        public bool IsAllowed
        {
            get { return true; }
        }

        public bool IsCurrentLimitValueAllwoed
        {
            get { return _featuresValidator.isFeatureAllowed(EnumTormeraFeatures.eUnlimitedMusicRippingServers, true); }
        }
    }
}
