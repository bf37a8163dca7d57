/*
 * Adds tag handling and multi-instance player support on top of the sound recording session. While
 * a session runs, it listens to SoundRecording's NextPlayerInstanceNumberChanged so that
 * CanStartAnotherPlayerInstance is re-announced whenever the instance number moves. The
 * subscription is made in startCaptureSession and removed in stopCaptureSession, so the two calls
 * must be paired.
 */
using System.ComponentModel;
using IxroVex;
using CaptureCore;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace Capture
{
	public abstract class SoundRecordingWithTaggingAudioSession : SoundRecordingAudioSession
	{
		public SoundRecordingWithTaggingAudioSession(ICaptureDataModel dataModel) : base(dataModel, CaptureSessionMethod.SoundRecordingWithTagging, CaptureFeature.SoundRecording | CaptureFeature.Tagging)
		{
		}

		/// <summary>
		/// Resets the dismissed flag and subscribes before the base start runs, so instance number
		/// changes during startup already trigger the notification.
		/// </summary>
		public override bool startCaptureSession(CaptureSessionInfo sessionInfo, bool runConfigurationWizard = false)
		{
			HasClosedStartAnotherPlayerInstance = false;
			SoundRecording.NextPlayerInstanceNumberChanged += SoundRecording_NextPlayerInstanceNumberChanged;
			
			return base.startCaptureSession(sessionInfo, runConfigurationWizard);
		}

		public override void stopCaptureSession()
		{
			SoundRecording.NextPlayerInstanceNumberChanged -= SoundRecording_NextPlayerInstanceNumberChanged;
			base.stopCaptureSession();
		}

		public abstract PresetTagsResponse AskSetSessionTags();

		SoundRecordingWithTaggingAudioSessionState state = SoundRecordingWithTaggingAudioSessionState.Idle;
		public SoundRecordingWithTaggingAudioSessionState State
		{
			get { return state; }
			set { SetAndNotify(ref state, value); }
		}

		private bool hasClosedStartAnotherPlayerInstance = false;
		public bool HasClosedStartAnotherPlayerInstance
		{
			get { return hasClosedStartAnotherPlayerInstance; }
			// Notifies both properties because CanStartAnotherPlayerInstance is computed from this
			// flag.
			set { SetAndNotify(ref hasClosedStartAnotherPlayerInstance, value, "HasClosedStartAnotherPlayerInstance", "CanStartAnotherPlayerInstance"); }
		}

		/// <summary>
		/// True only when the prompt was not dismissed, the session allows several player
		/// instances, at least one player app exists, and the next instance number lies from 2 up
		/// to the first app's MaxAllowedInstances. With a maximum of 3, numbers 2 and 3 give true,
		/// while 1 and 4 give false.
		/// </summary>
		public bool CanStartAnotherPlayerInstance
		{
			get
			{
				if (HasClosedStartAnotherPlayerInstance)
					return false;
				if (CurrentSessionInfo == null || !CurrentSessionInfo.AllowMultiplePlayersInstances)
					return false;
				if (CurrentSessionInfo.PlayerApps == null || CurrentSessionInfo.PlayerApps.Count == 0)
					return false;
				return (SoundRecording.NextPlayerInstanceNumber > 1) &&
					!(SoundRecording.NextPlayerInstanceNumber > CurrentSessionInfo.PlayerApps[0].MaxAllowedInstances);
			}
		}

		private void SoundRecording_NextPlayerInstanceNumberChanged(object sender, PropertyChangedEventArgs e)
		{
			Notify("CanStartAnotherPlayerInstance");
		}
	}
}
