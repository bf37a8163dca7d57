using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Capture;

namespace IxroVex.Start
{
    /// <summary>
    /// The video capture tab: the capture methods and sites, the active session, the save-all
    /// session's captured and filtered items, screen recording with its auto-stop timer, the URL queue
    /// and the DVD wizard.
    /// </summary>
    public partial class CaptureVideoTabView : UserControl
    {
        private readonly StartKernel kernel;
        private readonly ICaptureVideoDataModel model;

        public CaptureVideoTabView(StartKernel kernel)
        {
            InitializeComponent();
            this.kernel = kernel;
            model = kernel.CaptureModel.VideoDataModel;
            DataContext = model;
            screenRecording.DataContext = model.RecordScreenManualVideoSession;
            TabLists.JoinSites(sites, model);
            filterType.ItemsSource = Enum.GetValues(typeof(EVideoFilterType));
            filterType.SelectedItem = model.CurrentVideoFilter;
        }

        /// <summary>
        /// Starts a session with the method's or the site's info, once the RAM and battery checks
        /// allow it.
        /// </summary>
        private void start(CaptureSessionInfo info)
        {
            if (info == null || !model.CanStartRecording())
            {
                return;
            }
            if (info.Method == CaptureSessionMethod.RecordScreenAuto || info.Method == CaptureSessionMethod.RecordScreenManual)
            {
                screenRecording.DataContext = model.GetCaptureSession(info.Method);
            }
            model.setLastSelectedSession(info);
            model.StartCaptureSession(info);
        }

        private void Method_Click(object sender, RoutedEventArgs e)
        {
            start(CaptureSessionInfo.getMethodSessionInfo((CaptureSessionMethod)((Button)sender).Tag));
        }

        private void Site_Click(object sender, RoutedEventArgs e) { start(sites.SelectedItem as SiteSessionInfo); }
        private void Stop_Click(object sender, RoutedEventArgs e) { model.StopCaptureSession(); }
        private void Feedback_Click(object sender, RoutedEventArgs e) { model.giveFeedback(); }
        private void FilterText_TextChanged(object sender, TextChangedEventArgs e) { model.SetFilterText(filterText.Text); }

        private void FilterType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (filterType.SelectedItem is EVideoFilterType filter)
            {
                model.setCurrentVideoFilter(filter);
            }
        }

        private void AutoStopOn_Click(object sender, RoutedEventArgs e) { ((IRecordScreenVideoSession)screenRecording.DataContext).activateAutoStopTimer(); }
        private void AutoStopOff_Click(object sender, RoutedEventArgs e) { ((IRecordScreenVideoSession)screenRecording.DataContext).cancelAutoStopTimer(); }

        private void Dvd_Click(object sender, RoutedEventArgs e)
        {
            new DVDRipWizard(kernel.Engine.DVDRipper) { Owner = Window.GetWindow(this) }.Show();
        }

        /// <summary>
        /// Queues the URL when the capture engine can record it from the queue.
        /// </summary>
        private void QueueAdd_Click(object sender, RoutedEventArgs e)
        {
            string url = queueUrl.Text.Trim();
            if (!model.QueuedMode.IsQueueRecordable(url))
            {
                MessageBox.Show(Window.GetWindow(this), "This address can't be recorded from the queue.", "URL queue");
                return;
            }
            model.QueuedMode.QueuedItems.Add(new CaptureVideoQueuedRecording.QueuedItem(url));
            queueUrl.Clear();
        }

        private void QueueRemove_Click(object sender, RoutedEventArgs e)
        {
            if (queue.SelectedItem is CaptureVideoQueuedRecording.QueuedItem item)
            {
                model.QueuedMode.RemovedQueuedItem(item);
            }
        }

        /// <summary>
        /// Starts the session of the queue's first site (save all when it has none) and the queue in a
        /// browser that all its sites allow.
        /// </summary>
        private void QueueStart_Click(object sender, RoutedEventArgs e)
        {
            CaptureSessionInfo info = model.QueuedMode.GetCaptureSessionInfo();
            if (!model.CanStartRecording() || !model.StartCaptureSession(info))
            {
                return;
            }
            SiteHintBrowser browser = model.QueuedMode.QueuedItems.GetCompatibleBrowsers().FirstOrDefault();
            model.QueuedMode.Start((VideoSession)model.GetCaptureSession(info.Method), browser?.Id);
        }

        private void QueueStop_Click(object sender, RoutedEventArgs e) { model.QueuedMode.Stop(); }
    }
}
