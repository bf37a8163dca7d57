// Stands in for the engine's stream recorders and job manager: keeps which streams run in which mode and reports starts,
// track names, stops and the job limit's progress of its simulated recordings (no media is recorded).
using System;
using System.Collections.Generic;
using System.Linq;
using AutoRip;
using JobLimit;

namespace EngineStandIn
{
    public class StandInRipManager : IRipManagerWrapper
    {
        /// <summary>
        /// The engine's calls into the radio logic: started (uid), track name (uid, name), stopped (uid, stop code).
        /// </summary>
        public event Action<string> RipperStarted;
        public event Action<string, TrackName> TrackNameChanged;
        public event Action<string, int> RipperStopped;

        /// <summary>
        /// Told when the job limit has ended the job, so the recordings it limits are stopped.
        /// </summary>
        public event Action JobFinished;

        public Dictionary<string, StandInRipping> Running { get; } = new Dictionary<string, StandInRipping>();

        /// <summary>
        /// The radio logic's job limit, told the progress of the recordings.
        /// </summary>
        public IJobLimitBussinessLogic JobLimit { get; set; }

        /// <summary>
        /// Ticks each second while a stream records (on the UI thread, as the engine reports).
        /// </summary>
        private System.Threading.Timer clock;

        public IRippingWrapper CreateRippingWrapper(IRTRippingItem item)
        {
            return new StandInRipping(this, item.StreamUID, item.StreamItem?.Bitrate ?? 0);
        }

        internal void started(StandInRipping r)
        {
            bool isNew = !Running.ContainsKey(r.StreamUID);
            Running[r.StreamUID] = r;
            if (isNew)
                RipperStarted?.Invoke(r.StreamUID);
            TrackNameChanged?.Invoke(r.StreamUID, new TrackName { isStarting = true, isContinous = r.Continous, isPlayOnly = !r.IsRecording });
            if (r.IsRecording)
                JobLimit?.IncrementTrackCount(1);
            updateClock();
        }

        internal void stopped(StandInRipping r, int stopCode)
        {
            if (Running.Remove(r.StreamUID))
                RipperStopped?.Invoke(r.StreamUID, stopCode);
            updateClock();
        }

        private void updateClock()
        {
            bool recording = Running.Values.Any(r => r.IsRecording);
            if (recording && clock == null)
            {
                clock = new System.Threading.Timer(state => BelsaTra.Utils.UIDispatcher.BeginInvoke(tick), null, 1000, 1000);
            }
            else if (!recording && clock != null)
            {
                clock.Dispose();
                clock = null;
            }
        }

        /// <summary>
        /// One second of the simulated recordings: the time and the data of their bitrates (in KB,
        /// the unit of the data limit) go to the job limit; a job that has reached its limit is
        /// stopped and its recordings end.
        /// </summary>
        private void tick()
        {
            IJobLimitBussinessLogic job = JobLimit;
            List<StandInRipping> recording = Running.Values.Where(r => r.IsRecording).ToList();
            if (job == null || recording.Count == 0)
                return;
            job.IncrementSeconds(1);
            job.IncrementData(recording.Sum(r => (long)r.Bitrate) / 8);
            if (job.IsJobFinished())
            {
                job.StopJobLimit();
                JobFinished?.Invoke();
            }
        }
    }

    public class StandInRipping : IRippingWrapper
    {
        private readonly StandInRipManager manager;

        public StandInRipping(StandInRipManager manager, string streamUID, int bitrate)
        {
            this.manager = manager;
            StreamUID = streamUID;
            Bitrate = bitrate;
        }

        public string StreamUID { get; private set; }
        public int Bitrate { get; private set; }
        public string Mode { get; private set; }
        public bool Continous { get; private set; }
        public bool Playing { get; private set; }
        public bool IsRecording { get; private set; }

        private void start(string mode, bool isRecording)
        {
            Mode = mode;
            IsRecording = isRecording;
            manager.started(this);
        }

        public void StartManual(bool continous) { Continous = continous; start("manual", true); }
        public void StartAutomatic() { start("automatic", true); }
        public void Start_NEW_WishHunting(ExtendedStreamData extendedStreamData) { start("wishhunting", true); }
        public void StartRecordingTimer(string recordingJobComment) { start("timer", true); }
        public void StartPlayOnly() { Playing = true; start("play", false); }
        public void SetManual(bool continous) { Continous = continous; start("manual", true); }
        public void SetPlay(bool play) { Playing = play; }
        public void SetRecordingTimer() { start("timer", true); }
        public void SwitchPlayOnly() { Playing = true; start("play", false); }
        public void Stop(int stopCode) { manager.stopped(this, stopCode); }
        public void ResetRequestNumber() { }
    }

    public class StandInJobManager : IJobManagerWrapper
    {
        // The job's progress is reported by the rip wrapper, which counts what it records.
        public void StartJob(eJobType jobType, long progressRange)
        {
        }
    }
}
