/*
 * Samples machine and process performance counters for load display and debug reports.
 * DebugInfoRetriever is a lazily created single instance that builds its counters once.
 * GetSystemLoadParameters turns the counters into numbers in SystemLoadParameters, and Retrieve
 * turns them, plus optional video capture status, into labelled strings. A counter that could not
 * be created stays null or absent and is skipped, and InvalidOperationException from counters is
 * swallowed, so a counter failure yields a partial result instead of an exception.
 * DisplayResolutions and DisplayResolution hold a display's modes, with helpers for size
 * comparison and aspect ratio.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using IxroVex;
using CaptureCore;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace Capture
{
	public class SystemLoadParameters
	{
		/// <summary>
		/// Index 0 is the CPU percent, followed by one entry per disk in the dictionary's
		/// enumeration order, which is not a key order. CPU 35 with disks at 10 and 80 gives [35,
		/// 10, 80]. A new list is built on every read.
		/// </summary>
		public List<int> Values
		{
			get
			{
				// 0. is the CPU
				// 1..n is the DISKS
				List<int> result = new List<int>();
				result.Add(cpuUsagePercent);
				foreach (var val in diskUsagePercent)
				{
					result.Add(val.Value);
				}

				return result;
			}
		}

		public int cpuUsagePercent = 0;
		/// <summary>
		/// Keyed by disk counter instance name. Each value is 100 minus the disk's idle percent.
		/// </summary>
		public Dictionary<string, int> diskUsagePercent = new Dictionary<string, int>();
	}

	public class DebugInfoRetriever
	{
		private static DebugInfoRetriever _instance;

		private PerformanceCounter _cpuCounter;
		private PerformanceCounter _memCounter;
		private List<PerformanceCounter> _diskCounters = new List<PerformanceCounter>();

		private PerformanceCounter _tormeraCpuCounter;
		private PerformanceCounter _tormeraMemCounter;

		/// <summary>
		/// Created on first access, with no locking.
		/// </summary>
		public static DebugInfoRetriever Instance
		{
			get
			{
				if (_instance == null)
					_instance = new DebugInfoRetriever();
				return _instance;
			}
		}

		/// <summary>
		/// Each try block stops at the first InvalidOperationException, so counters created before
		/// the failure are kept and the rest stay null or absent. Disk instances whose names
		/// contain Total are dropped, so only individual disks get an idle-time counter. The
		/// elapsed construction time is logged at TRACE.
		/// </summary>
		private DebugInfoRetriever()
		{
			DateTime start = DateTime.Now;

			// create PC performance counters
			try
			{
				_cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
				_memCounter = new PerformanceCounter("Memory", "Available MBytes");
				PerformanceCounterCategory pcc = new PerformanceCounterCategory("PhysicalDisk");
				List<String> instanceNames = new List<String>();
				if (pcc != null)
					instanceNames.AddRange(pcc.GetInstanceNames());
				instanceNames.RemoveAll(s => s.Contains("Total"));
				foreach (String instanceName in instanceNames)
					_diskCounters.Add(new PerformanceCounter("PhysicalDisk", "% Idle Time", instanceName));
			}
			catch (InvalidOperationException)
			{ }

			// create tormera performance counters
			try
			{
				// Counters for this process are looked up by process name.
				String processName = Process.GetCurrentProcess().ProcessName;
				_tormeraCpuCounter = new PerformanceCounter("Process", "% Processor Time", processName);
				_tormeraMemCounter = new PerformanceCounter("Process", "Working Set", processName);
			}
			catch (InvalidOperationException)
			{ }

			Logger.Instance().WriteLog(LogLevels.TRACE, String.Format("Creation of DebugInfoRetriever instance took {0} ms", DateTime.Now.Subtract(start).TotalMilliseconds));
		}

		/// <summary>
		/// Machine and process counters are always attempted. The video capture entries are added
		/// only when performanceInfo and its VideoCaptureStatus are non-null.
		/// </summary>
		public Dictionary<string, string> Retrieve(ICaptureCoreItem performanceInfo, bool vsyncAnalysis, bool activeTagPollingBroken)
		{
			Dictionary<string, string> debugInfo = new Dictionary<string, string>();

			AddPerformanceCounters(ref debugInfo);
			if (performanceInfo != null && performanceInfo.VideoCaptureStatus != null)
			{
				AddVideoCaptureStatus(
					performanceInfo.VideoCaptureStatus,
					performanceInfo.VideoRecordingFeedback,
					performanceInfo.VariancePercentage,
					vsyncAnalysis,
					activeTagPollingBroken,
					ref debugInfo);
			}

			return debugInfo;
		}

		/// <summary>
		/// Each NextValue call takes a new sample and reports the rate since that counter's
		/// previous sample. The CPU and disk counters are shared with AddPerformanceCounters, so a
		/// reading covers the interval since the last call of either method, and a counter's first
		/// sample reads 0.
		/// </summary>
		public SystemLoadParameters GetSystemLoadParameters()
		{
			SystemLoadParameters result = new SystemLoadParameters();
			try
			{
				if (_cpuCounter != null)
				{
					int cpuPercent = (int)_cpuCounter.NextValue();
					result.cpuUsagePercent = cpuPercent;
				}

				foreach (PerformanceCounter diskCounter in _diskCounters)
				{
					if (diskCounter != null)
					{
						// Usage is derived from idle time: an idle value of 92.7 truncates to 92
						// and gives 8 percent.
						int diskPercent = 100 - (int)diskCounter.NextValue();
						result.diskUsagePercent[diskCounter.InstanceName] = diskPercent;
					}
				}
			}
			catch (InvalidOperationException)
			{ }

			return result;
		}

		/// <summary>
		/// An exception in the machine block drops the whole PC entry, but the process entry is
		/// still attempted.
		/// </summary>
		private void AddPerformanceCounters(ref Dictionary<string, string> debugInfo)
		{
			// create PC performance counters string..
			try
			{
				String cpuString = "Cpu.Usage:";
				if (_cpuCounter != null)
					cpuString += String.Format("{0}%", (int)_cpuCounter.NextValue());

				String memString = "Mem.Free:";
				if (_memCounter != null)
					memString += String.Format("{0:F1}GB", _memCounter.NextValue() / 1024);

				String diskString = "PhysicalDisk.DiskUsage: ";
				// i counts processed counters and j is the last index, so a separator follows
				// every disk but the last. With three disks, separators come after the first and
				// the second.
				int i = 0; var j = _diskCounters.Count - 1;
				foreach (PerformanceCounter diskCounter in _diskCounters)
				{
					if (diskCounter != null)
						diskString += String.Format("[{0}]:{1,3}%", diskCounter.InstanceName, 100 - (int)diskCounter.NextValue());
					if (i++ < j)
						diskString += ", ";
				}

				debugInfo.Add("PC", String.Format("{0}, {1}, {2}", cpuString, memString, diskString));
			}
			catch (InvalidOperationException)
			{ }

			// create tormera performance counters string..
			try
			{

				String cpuString = "Cpu.Usage:";
				if (_tormeraCpuCounter != null)
					cpuString += String.Format("{0}%", (int)_tormeraCpuCounter.NextValue());

				String memString = "Mem.WorkingSet:";
				if (_tormeraMemCounter != null)
					memString += String.Format("{0:F1}MB", _tormeraMemCounter.NextValue() / 1024 / 1024);

				debugInfo.Add("Tormera", String.Format("{0}, {1}", cpuString, memString));
			}
			catch (InvalidOperationException)
			{ }
		}

		/// <summary>
		/// Dictionary.Add throws on a repeated key. Retrieve hands in a fresh dictionary on each
		/// call, so the fixed keys here do not collide.
		/// </summary>
		private void AddVideoCaptureStatus(
			VideoCaptureStatus videoCaptureStatus,
			IVideoRecordingFeedback videoRecordingFeedback,
			int fpsVariancePercentage,
			bool vsyncAnalysis,
			bool activeTagPollingBroken,
			ref Dictionary<string, string> debugInfo)
		{
			debugInfo.Add(
				"FpsVariance",
				String.Format("{0}%", fpsVariancePercentage));

			debugInfo.Add(
				"VideoCapture.videoFrameDuration",
				String.Format("{0:F2}s", videoCaptureStatus.videoFrameDurationSec));

			debugInfo.Add(
				"VideoCapture.VideoCapturer",
				String.Format(
				"captured:{0}, missed:{1}, inserted:{2}, dropped:{3}, reconstructed:{4}, timestamp:{5}, lastFrameTimestamp:{6} ==> overallFps:{7:F2}, currentFps:{8:F2}, lastNSecAvgFps:{9:F2}",
				videoCaptureStatus.capturedVideoFrames_byCapturer,
				videoCaptureStatus.missedVideoFrames_byCapturer,
				videoCaptureStatus.insertedVideoFrames_byCapturer,
				videoCaptureStatus.droppedVideoFrames_byCapturer,
				videoCaptureStatus.reconstructedVideoFrames_byCapturer,
				videoCaptureStatus.timeStampMSec,
				videoCaptureStatus.lastCapturedVideoFrameTimeStampMSec_byCapturer,
				videoCaptureStatus.overallCapturedVideoFrameRate_byCapturer,
				videoCaptureStatus.currentCapturedVideoFrameRate_byCapturer,
				videoRecordingFeedback.LastNSecAverageCapturedVideoFrameRate));

			debugInfo.Add(
				"VideoCapture.VideoBuffering",
				String.Format(
				"freeBuffers:{0}/{1}, overflowCount:{2}, videoDroppedByOverflow:{3} frames, audioDroppedByOverflow:{4:F2}s",
				videoCaptureStatus.freeVideoBuffers,
				videoCaptureStatus.allVideoBuffers,
				videoCaptureStatus.videoBufferOverflowCount,
				videoCaptureStatus.droppedVideoFrames_byVideoBufferOverflow,
				videoCaptureStatus.droppedAudioDurationSec_byAudioBufferOverflow));

			debugInfo.Add(
				"VideoCapture.AudioBuffering",
				String.Format(
				"freeBuffers:{0}/{1}, overflowCount:{2}, audioDroppedByOverflow:{3:F2}s",
				videoCaptureStatus.freeAudioBuffers,
				videoCaptureStatus.allAudioBuffers,
				videoCaptureStatus.audioBufferOverflowCount,
				videoCaptureStatus.droppedAudioDurationSec_byAudioBufferOverflow));

			debugInfo.Add(
				"VideoCapture.Quality",
				String.Format(
				"current:{0:F2}, total:{1:F2}",
				videoCaptureStatus.currentQuality,
				videoCaptureStatus.totalQuality));

			debugInfo.Add(
				"VideoCapture.Encoder",
				String.Format(
				"dropped:{0}, inserted:{1}, overallDroppedAndInsertedVideoFrameDuration:{2:F2}s, currentDroppedAndInsertedVideoFrameRate:{3:F2}",
				videoCaptureStatus.droppedVideoFrames_byEncoder,
				videoCaptureStatus.insertedVideoFrames_byEncoder,
				videoCaptureStatus.overallDroppedAndInsertedVideoFrameSec_byEncoder,
				videoCaptureStatus.currentDroppedAndInsertedVideoFrameRate_byEncoder));

			// VSync

			debugInfo.Add(
				"\nVSyncAnalysys",
				vsyncAnalysis ? "On" : "Off");

			// VSync entries appear only for the parts of the status that are present.
			if (videoCaptureStatus.vsyncStatus != null)
			{
				if (videoCaptureStatus.vsyncStatus.audio != null)
				{
					debugInfo.Add(
						"\nVideoCapture.VSyncStatus.Audio",
						String.Format(
						"movieTime:{0:F2}, frame#:{1}, originalFrame#:{2}, audioDelay={3:F2}, audioVideoSyncOffset={4:F2}",
						videoCaptureStatus.vsyncStatus.audio.movieTime,
						videoCaptureStatus.vsyncStatus.audio.frameNumber,
						videoCaptureStatus.vsyncStatus.audio.originalFrameNumber,
						videoCaptureStatus.vsyncStatus.audio.audioDelay,
						videoCaptureStatus.vsyncStatus.audio.audioVideoSyncOffset));
				}

				if (videoCaptureStatus.vsyncStatus.video != null)
				{
					debugInfo.Add(
						"\nVideoCapture.VSyncStatus.Video",
						String.Format(
						"movieTime:{0:F2}, frame#:{1}, originalFrame#:{2}, frameOffset:{3}, currentFramesLost:{4}, totalFramesLost:{5}",
						videoCaptureStatus.vsyncStatus.video.movieTime,
						videoCaptureStatus.vsyncStatus.video.frameNumber,
						videoCaptureStatus.vsyncStatus.video.originalFrameNumber,
						videoCaptureStatus.vsyncStatus.video.videoDelay,
						videoCaptureStatus.vsyncStatus.video.currentFramesLost,
						videoCaptureStatus.vsyncStatus.video.totalFramesLost));
				}
			}

			// Active Tag Polling

			debugInfo.Add(
				"\nActiveTagPollingBroken",
				activeTagPollingBroken ? "On" : "Off");
		}
	}

	public class DisplayResolutions
	{
		public string DisplayName { get; set; }
		public int CurrentResolutionId { get; set; }
		public List<DisplayResolution> AvailableResolutions { get; set; }
	}

	public class DisplayResolution
	{
		public int Id { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
		public int Bpp { get; set; }
		public int Fps { get; set; }

		/// <summary>
		/// Compares width and height only and ignores Bpp and Fps. A null argument gives false.
		/// </summary>
		public bool HasSameSize(DisplayResolution that)
		{
			if (that == null) return false;
			return this.Width == that.Width && this.Height == that.Height;
		}
		/// <summary>
		/// 1920 by 1080 gives about 1.778. Because the division is floating point, a Height of 0
		/// yields infinity, or NaN when Width is also 0, instead of throwing.
		/// </summary>
		public double GetAspectRatio()
		{
			return (double)this.Width / (double)this.Height;
		}
	}
}
