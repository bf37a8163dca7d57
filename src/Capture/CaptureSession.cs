using System;
using System.Collections.Generic;
using ManagedInterfaces;

namespace Capture
{
    /// <summary>
    /// Base of all capture sessions. It holds the method and feature a session was made for, the
    /// info it was started with and whether the engine reports it as running.
    /// </summary>
    public abstract class CaptureSession : BindableObject
    {
        protected ICaptureDataModel _dataModel;

        protected CaptureSession(ICaptureDataModel dataModel, CaptureSessionMethod sessionType, CaptureFeature captureFeature)
        {
            _dataModel = dataModel;
            Type = sessionType;
            Feature = captureFeature;
        }

        public ICaptureDataModel DataModel
        {
            get { return _dataModel; }
        }

        public CaptureSessionMethod Type { get; private set; }

        public CaptureFeature Feature { get; private set; }

        CaptureSessionInfo currentSessionInfo = null;
        public CaptureSessionInfo CurrentSessionInfo
        {
            get { return currentSessionInfo; }
            set { SetAndNotify(ref currentSessionInfo, value, "CurrentSessionInfo"); }
        }

        bool isStarted = false;
        public bool IsStarted
        {
            get { return isStarted; }
            private set { SetAndNotify(ref isStarted, value, "IsStarted"); }
        }

        bool isFeatureVisible = true;
        public bool IsFeatureVisible
        {
            get { return isFeatureVisible; }
            set { SetAndNotify(ref isFeatureVisible, value, "IsFeatureVisible"); }
        }

        bool activeTagPollingBroken = false;
        public bool ActiveTagPollingBroken
        {
            get { return activeTagPollingBroken; }
            set { SetAndNotify(ref activeTagPollingBroken, value, "ActiveTagPollingBroken"); }
        }

        /// <summary>
        /// Set when the engine reports the session as started.
        /// </summary>
        public DateTime SessionStartedTime { get; private set; }

        /// <summary>
        /// Identifies one run of the session in the usage reports; a new one is made at each start.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// System figures sent with the session start report.
        /// </summary>
        public Dictionary<string, string> SystemStats { get; protected set; }

        public virtual bool startCaptureSession(CaptureSessionInfo sessionInfo, bool runConfigurationWizard = false)
        {
            CurrentSessionInfo = sessionInfo;
            return true;
        }

        public virtual void stopCaptureSession()
        {
        }

        public virtual void OnStreamCreated(CapturedItem item)
        {
        }

        public virtual void OnStreamStarted(CapturedItem item)
        {
        }

        public virtual void OnStreamRemoved(CapturedItem item)
        {
        }

        public abstract void startCaptureSessionRecording();

        public abstract void StopOperations();

        public abstract void Cleanup();

        /// <summary>
        /// Called when the engine reports that the session runs.
        /// </summary>
        public void sessionStarted()
        {
            Id = Guid.NewGuid().ToString();
            SessionStartedTime = DateTime.Now;
            IsStarted = true;
        }

        /// <summary>
        /// Called when the engine reports that the session ended.
        /// </summary>
        public void sessionFinished()
        {
            IsStarted = false;
        }
    }
}
