/*
 * Binds the sound-recording tab to the audio data model that comes from the kernel's capture
 * model, and forwards button clicks and filter text to that model. Every start, whether from a
 * method button or from the sites list, goes through start, which stores the session as the last
 * selected one before it starts it. The session list shows the session of each sound method in the
 * order of soundMethods.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Capture;

namespace IxroVex.Start
{
    /// <summary>
    /// The sound-recording tab: the sound methods and sites, the active session, the three sessions
    /// with their streams, mute and volume, and the captured items with a filter.
    /// </summary>
    public partial class CaptureAudioTabView : UserControl
    {
        private static readonly CaptureSessionMethod[] soundMethods =
        {
            CaptureSessionMethod.InternetRecordingAudio, CaptureSessionMethod.SoundRecordingContinuosly, CaptureSessionMethod.SoundRecordingWithTagging
        };

        private readonly CommonAudioVideoDataModel model;

        public CaptureAudioTabView(StartKernel kernel)
        {
            InitializeComponent();
            model = kernel.CaptureModel.AudioDataModel;
            DataContext = model;
            sessions.ItemsSource = soundMethods.Select(model.GetCaptureSession).ToList();
            // A direct cast: the session of soundMethods[0] must be a SoundRecordingAudioSession,
            // otherwise construction throws an InvalidCastException.
            soundVolume.DataContext = ((SoundRecordingAudioSession)model.GetCaptureSession(soundMethods[0])).SoundRecording;
            TabLists.JoinSites(sites, model);
        }

        private void start(CaptureSessionInfo info)
        {
            // A site click with no selected site, or with a selection that is not a
            // SiteSessionInfo, arrives here as null and does nothing.
            if (info == null)
            {
                return;
            }
            model.setLastSelectedSession(info);
            model.StartCaptureSession(info);
        }

        /// <summary>
        /// Both casts are direct: the button's Tag must hold a CaptureSessionMethod and the model
        /// must be a CaptureAudioDataModel, or the click throws.
        /// </summary>
        private void Method_Click(object sender, RoutedEventArgs e) { start(((CaptureAudioDataModel)model).getMethodSessionInfo((CaptureSessionMethod)((Button)sender).Tag)); }
        private void Site_Click(object sender, RoutedEventArgs e) { start(sites.SelectedItem as SiteSessionInfo); }
        private void Stop_Click(object sender, RoutedEventArgs e) { model.StopCaptureSession(); }
        private void Feedback_Click(object sender, RoutedEventArgs e) { model.giveFeedback(); }
        private void FilterText_TextChanged(object sender, TextChangedEventArgs e) { model.SetFilterText(filterText.Text); }
    }
}
