// Stands in for the engine's stream recorders and job manager: keeps which streams run in which mode and reports starts, track names and stops.
using System;
using System.Collections.Generic;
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

        public Dictionary<string, StandInRipping> Running { get; } = new Dictionary<string, StandInRipping>();

        public IRippingWrapper CreateRippingWrapper(IRTRippingItem item)
        {
            return new StandInRipping(this, item.StreamUID);
        }

        internal void started(StandInRipping r, bool isRecording)
        {
            bool isNew = !Running.ContainsKey(r.StreamUID);
            Running[r.StreamUID] = r;
            if (isNew)
                RipperStarted?.Invoke(r.StreamUID);
            TrackNameChanged?.Invoke(r.StreamUID, new TrackName { isStarting = true, isContinous = r.Continous, isPlayOnly = !isRecording });
        }

        internal void stopped(StandInRipping r, int stopCode)
        {
            if (Running.Remove(r.StreamUID))
                RipperStopped?.Invoke(r.StreamUID, stopCode);
        }
    }

    public class StandInRipping : IRippingWrapper
    {
        private readonly StandInRipManager manager;

        public StandInRipping(StandInRipManager manager, string streamUID)
        {
            this.manager = manager;
            StreamUID = streamUID;
        }

        public string StreamUID { get; private set; }
        public string Mode { get; private set; }
        public bool Continous { get; private set; }
        public bool Playing { get; private set; }

        private void set(string mode, bool isRecording)
        {
            Mode = mode;
            manager.started(this, isRecording);
        }

        public void StartManual(bool continous) { Continous = continous; set("manual", true); }
        public void StartAutomatic() { set("automatic", true); }
        public void Start_NEW_WishHunting(ExtendedStreamData extendedStreamData) { set("wishhunting", true); }
        public void StartRecordingTimer(string recordingJobComment) { set("timer", true); }
        public void StartPlayOnly() { Playing = true; set("play", false); }
        public void SetManual(bool continous) { Continous = continous; set("manual", true); }
        public void SetPlay(bool play) { Playing = play; }
        public void SetRecordingTimer() { set("timer", true); }
        public void SwitchPlayOnly() { Playing = true; set("play", false); }
        public void Stop(int stopCode) { manager.stopped(this, stopCode); }
        public void ResetRequestNumber() { }
    }

    public class StandInJobManager : IJobManagerWrapper
    {
        public eJobType JobType { get; private set; }
        public long ProgressRange { get; private set; }

        public void StartJob(eJobType jobType, long progressRange)
        {
            JobType = jobType;
            ProgressRange = progressRange;
        }
    }
}
