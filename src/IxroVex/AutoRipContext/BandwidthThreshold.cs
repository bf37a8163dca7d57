/*
 * Decides from measured download volume whether to start more streams, stop one, or stay idle, and
 * gives the timer interval between checks. CheckAction stores the tick count of each call, so the
 * interval it measures is the time since the previous call.
 */
using System;
using ManagedInterfaces;

namespace IxroVex.AutoRipContext
{
	class BandwidthThreshold
	{
		public enum eAction
		{
			shouldIdle,
			shouldStart,
			shouldStop
		}

		int _iBadLimitThreshold = 0;
		int _iBadLimitThresholdRel = 0;
		int _iGoodLimitThreshold = 0;
		int _iGoodLimitThresholdRel = 0;
		int _iTimeUnit = 0;
		int _iTimeUnitRel = 0;
		int _lastTime = 0;

		public BandwidthThreshold(IRippingThresholdConfig thresholdConfig)
		{
			_iBadLimitThreshold = thresholdConfig.BadLimit;
			_iBadLimitThresholdRel = thresholdConfig.BadLimitThresholdRel;
			_iGoodLimitThreshold = thresholdConfig.GoodLimit;
			_iGoodLimitThresholdRel = thresholdConfig.GoodLimitThresholdRel;
			_iTimeUnit = thresholdConfig.UnitTime;
			_iTimeUnitRel = thresholdConfig.UnitTimeRel;
		}

		public int LastTime
		{
			get
			{
				return _lastTime;
			}
			set
			{
				_lastTime = value;
			}
		}

		public int BandwidthIncrementStep
		{
			get
			{
				return 64;
			}
		}

		public int MaxBitrate
		{
			get
			{
				return 320;
			}
		}

		public int StartBandwidth
		{
			get
			{
				return 1024;
			}
		}

		public eAction CheckAction(int totalBitrate, long totalDownload, int runningServers)
		{
			int now = System.Environment.TickCount;
			double timeUnit = 0.0;

			if (runningServers > 0)
			{
				// Integer division runs first: with _iTimeUnitRel 5 and 2 servers, 5/2 gives 2, so
				// 2000 ms is added to _iTimeUnit. Only the first call uses this; later calls
				// overwrite it with the measured gap.
				timeUnit = TimeSpan.FromMilliseconds(_iTimeUnit + (_iTimeUnitRel/runningServers * 1000)).TotalSeconds;
			}

			if (LastTime != 0)
			{
				timeUnit = (now - LastTime)/1000.0;
			}
			LastTime = now;

			if (runningServers == 0)
			{
				return eAction.shouldStart;
			}

			// The cast truncates timeUnit to whole seconds before multiplying, so an interval of
			// 0.9 s gives 0 here.
			int runningBitrateInByte = (int)timeUnit*(totalBitrate/8);
			int currentActivityLevel = runningBitrateInByte/runningServers;
			double totalDownloadInKb = totalDownload/1000.0;

			double runningBitrateInKb = totalBitrate*timeUnit/8.0;

			// Example: bitrate 256, 10 s, 2 servers gives activity 160 and 320 kb. Bad values of
			// 50% relative and 20 give 160-32=128, so a download of 100 kb is below it and the
			// result is stop.
			double badLimitInKb = (_iBadLimitThresholdRel/100.0*runningBitrateInKb) - (_iBadLimitThreshold/100.0*currentActivityLevel);
			double goodLimitInKb = Math.Max((_iGoodLimitThresholdRel/100.0*runningBitrateInKb) - (_iGoodLimitThreshold/100.0*currentActivityLevel), runningBitrateInKb - currentActivityLevel);

			eAction action = eAction.shouldIdle;
			if (totalDownloadInKb < badLimitInKb)
				action = eAction.shouldStop;
			// Checked after the stop test, so start wins if both limits are crossed.
			if (totalDownloadInKb > goodLimitInKb)
				action = eAction.shouldStart;

			return action;
		}

		public TimeSpan GetTimerTickcount(int runningItems)
		{
			if(runningItems > 0)
				return TimeSpan.FromMilliseconds(_iTimeUnit + (_iTimeUnitRel/runningItems*1000));
			else
				return TimeSpan.FromMilliseconds(_iTimeUnit + (_iTimeUnitRel * 1000));
		}
	}
}
