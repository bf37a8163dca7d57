/*
 * InterfaceFake builds a test double of any interface on RealProxy: every call through its
 * transparent proxy goes to Invoke, which logs the call, stores one-argument setter values and
 * answers getters from Values. The radio tests use it for the config, license and ripper
 * interfaces. They check how recording limits are capped without a license, how a simple
 * station-filter preset is applied on load, how failed servers and the bandwidth threshold decide
 * what to do, and which filters of a server list carry their active state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using AutoRip;
using IxroVex.AutoRipContext;
using ManagedInterfaces;
using Xunit;

namespace IxroVex.Tests
{
    /// <summary>
    /// Minimal double of an interface: every call is recorded in Calls; a one-argument setX stores its
    /// argument under X, and any call answers Values[X] if present, else the default value
    /// (isFeatureAllowed gives false: unlicensed).
    /// </summary>
    class InterfaceFake<T> : RealProxy
    {
        /// <summary>
        /// Keyed by method name minus a get_/set_ or get/set prefix, so setMaxNrOfServers and
        /// getMaxNrOfServers share the key "MaxNrOfServers".
        /// </summary>
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        /// <summary>
        /// The full method name with its arguments, in call order, setters included.
        /// </summary>
        public readonly List<KeyValuePair<string, object[]>> Calls = new List<KeyValuePair<string, object[]>>();

        /// <summary>
        /// RealProxy can build a transparent proxy for an interface, so T is one of the interfaces
        /// faked here.
        /// </summary>
        public InterfaceFake() : base(typeof(T)) { }

        public T Object { get { return (T)GetTransparentProxy(); } }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var method = (MethodInfo)call.MethodBase;
            // "get_Bitrate" gives "Bitrate", "getState" gives "State" and "StartRecord" stays as
            // it is. This prefix test is case-sensitive, so "SetX" keeps its whole name as the
            // key, while the store test below ignores case.
            string key = method.Name.StartsWith("get_") || method.Name.StartsWith("set_") ? method.Name.Substring(4)
                : method.Name.StartsWith("get") || method.Name.StartsWith("set") ? method.Name.Substring(3) : method.Name;
            object ret = null;
            Calls.Add(new KeyValuePair<string, object[]>(method.Name, call.Args));
            if (method.Name.StartsWith("set", StringComparison.OrdinalIgnoreCase) && call.ArgCount == 1)
                Values[key] = call.Args[0];
            else if (!Values.TryGetValue(key, out ret) && method.ReturnType.IsValueType && method.ReturnType != typeof(void))
                ret = Activator.CreateInstance(method.ReturnType);
            // No out arguments are ever returned.
            return new ReturnMessage(ret, null, 0, call.LogicalCallContext, call);
        }
    }

    public class RadioLimitsTests
    {
        [Fact]
        public void UnlicensedRecordingLimitsAreCappedAtSevenStations()
        {
            var features = new InterfaceFake<IFeaturesValidator>();
            var cfg = new InterfaceFake<IAutoRipConfig>();
            var ripper = new InterfaceFake<IRipperManagerLimits>();
            cfg.Values["NoLimitAutoRipRipping"] = true;
            cfg.Values["ListServersCount"] = "1,3,5,7,10,20";
            cfg.Values["BandwidthLimits"] = "256,512,1024";

            var limits = new RippingLimitBusinessLogic(features.Object, cfg.Object, ripper.Object);
            // Unlicensed, even "no limit" is capped: 7 is the demo cap within the list
            // 1,3,5,7,10,20, bandwidth stays unlimited as int.MaxValue, and wish hunting gets the
            // same pair.
            Assert.Equal(new object[] { 7, int.MaxValue }, ripper.Calls.Single(c => c.Key == "Set_AutoRip_Limits").Value);
            Assert.Equal(new object[] { 7, int.MaxValue }, ripper.Calls.Single(c => c.Key == "Set_WishHunting_Limits").Value);
            Assert.False(limits.CheckIfNOLimitTypeAllowed());
            // Neither turning the limit off nor changing the bandwidth limit is allowed without a
            // license.
            Assert.False(limits.CheckIfChangeLimitTypeAllowed(limits.LimitationDataModel_AutoRip.BandwidthLimitation));

            // a stored station limit above the demo cap reaches the ripper clamped, the config keeps it
            cfg.Values["NoLimitAutoRipRipping"] = false;
            cfg.Values["LimitServers"] = true;
            cfg.Values["MaxNrOfServers"] = 20;
            limits = new RippingLimitBusinessLogic(features.Object, cfg.Object, ripper.Object);
            Assert.Equal(7, ripper.Calls.Last(c => c.Key == "Set_AutoRip_Limits").Value[0]);
            // The fake only changes Values through a setter call, so the stored 20 shows that the
            // constructor never wrote the clamped 7 back.
            Assert.Equal(20, cfg.Values["MaxNrOfServers"]);
        }

        [Fact]
        public void StoredStationLimitReachesTheRipperThroughTheEnginesChoices()
        {
            var cfg = new EngineStandIn.StandInConfig();
            var ripper = new InterfaceFake<IRipperManagerLimits>();
            cfg.setNoLimitAutoRipRipping(false);
            cfg.setLimitServers(true);
            cfg.setMaxNrOfServers(3);
            try
            {
                // A license manager for TormeraOne rather than a fake: a limit of 3 is under any
                // cap and reaches the ripper unchanged.
                var limits = new RippingLimitBusinessLogic(new EngineStandIn.StandInLicenseManager(TormeraViewType.TormeraViewType_TormeraOne), cfg, ripper.Object);

                Assert.Equal(new object[] { 3, int.MaxValue }, ripper.Calls.Single(c => c.Key == "Set_AutoRip_Limits").Value);
                Assert.Contains(3, limits.LimitationDataModel_AutoRip.StationLimitation.LimitValues);
                Assert.NotEmpty(limits.LimitationDataModel_AutoRip.BandwidthLimitation.LimitValues);
            }
            finally
            {
                // Puts back the limit settings this test changed, for later tests that use the
                // same config class.
                cfg.setLimitServers(false);
                cfg.setMaxNrOfServers(10);
            }
        }
    }

    public class RadioStationFilterTests
    {
        [Fact]
        public void SimplePresetIsAppliedAndStoredOnLoad()
        {
            var cfg = new InterfaceFake<IRadioStationsRestrictionsCfg>();
            cfg.Values["RadioSettingsSimpleMode"] = (int)RadioStationsRestrictionsDataModel.eRadioSettingsSimpleModes.eVeryHigh;
            cfg.Values["MinMP3BrowseBitrate"] = 32;

            var model = new RadioStationsRestrictionsDataModel(cfg.Object);
            Assert.Equal(192, model.MinMP3BrowsingBitrate);
            // The constructor applies the eVeryHigh preset and writes it into the config: bitrate
            // 192 instead of the stored 32, good song detection and no AAC.
            Assert.Equal(192, cfg.Values["MinMP3BrowseBitrate"]);
            Assert.Equal((int)eSongDetectionRate.good, cfg.Values["MassRippingSongDetectionRate"]);
            Assert.Equal(false, cfg.Values["EnableAACMassRipping"]);

            // advanced mode keeps the stored values as they are
            cfg.Values["CurrentSettingsView"] = (int)RadioStationsRestrictionsDataModel.eRestrictType.advanced;
            cfg.Values["MinMP3BrowseBitrate"] = 32;
            // In advanced mode loading leaves the stored values alone, so the 32 is kept.
            model.LoadFromConfig(cfg.Object);
            Assert.Equal(32, model.MinMP3BrowsingBitrate);
        }
    }

    public class RadioMassRecordingTests
    {
        [Fact]
        public void StationStoppedByUserIsSkippedAndBandwidthCheckStartsWhenIdle()
        {
            var failed = new FailedServerManager();
            failed.AddFailedServer("s1");
            Assert.True(failed.IsServerFailed("s1"));
            Assert.False(failed.IsServerFailed("s2"));

            var cfg = new InterfaceFake<IRippingThresholdConfig>();
            cfg.Values["BadLimit"] = 50; cfg.Values["BadLimitThresholdRel"] = 80;
            cfg.Values["GoodLimit"] = 10; cfg.Values["GoodLimitThresholdRel"] = 95;
            // Going by the 8 s below, UnitTime counts milliseconds and UnitTimeRel seconds.
            cfg.Values["UnitTime"] = 2000; cfg.Values["UnitTimeRel"] = 6;
            // No traffic, no expected traffic and no stations: an idle ripper should start a
            // station.
            Assert.Equal(BandwidthThreshold.eAction.shouldStart, new BandwidthThreshold(cfg.Object).CheckAction(0, 0, 0));
            // two 128 kbit/s stations over 5 s should bring ~160 KB; nothing arrived: stop one
            Assert.Equal(BandwidthThreshold.eAction.shouldStop, new BandwidthThreshold(cfg.Object).CheckAction(256, 0, 2));
            // with nothing running the next check comes after 2 s + 6 s
            Assert.Equal(System.TimeSpan.FromSeconds(8), new BandwidthThreshold(cfg.Object).GetTimerTickcount(0));
        }
    }

    public class RadioServerListParserTests
    {
        [WpfFact]
        public void OnlyBooleanServerFiltersCarryTheirActiveState()
        {
            var view = new jData.broadcast.radio.BrowseListView
            {
                filters = new List<jData.broadcast.radio.filter.baseFilter>
                {
                    new jData.broadcast.radio.filter.booleanFilter { filterName = "genre", active = 1 },
                    new jData.broadcast.radio.filter.baseFilter { filterName = "info" },
                }
            };

            var response = (RadioViewServerResponse)new AutoRipServerListParser().ParseNewApiResponse(view);

            Assert.Equal(new[] { "genre", "info" }, response.Filters.Select(f => f.Name));
            // Only the boolean filter's active 1 becomes true; the base filter has no active state
            // and reads false.
            Assert.Equal(new[] { true, false }, response.Filters.Select(f => f.IsActive));
        }
    }
}
