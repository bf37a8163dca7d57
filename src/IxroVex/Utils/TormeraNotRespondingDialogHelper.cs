/*
 * Shows the not-responding dialog on its own STA thread, so it can appear while the monitored
 * thread is stuck, and lets other threads close it later. The constructor starts that thread.
 * ShowDialog creates the window under the lock and blocks in the modal loop. When the window
 * closes, it shuts down the window's dispatcher and sets wasClosed. Close posts the close request
 * to the window's own dispatcher, because the window belongs to that thread, and refuses while the
 * dialog is younger than the requested minimum. If the user confirms the dialog, the thread throws
 * instead.
 */
using System;
using System.Threading;
using System.Windows.Controls;
using BelsaTra.Utils;
using ManagedInterfaces;
using log4net;

namespace IxroVex.Utils
{
    /// <summary>
	/// Starts a thread to display a dialog. Dialog can be later closed.
	/// </summary>
    class TormeraNotRespondingDialogHelper
    {
        private ILog logger;
        private TormeraNotRespondingDialog dialog;
        private bool wasClosed;
        private DateTime startedAt;

        public TormeraNotRespondingDialogHelper()
        {
            logger = LogManager.GetLogger("TormeraNotRespondingDialogHelper");
            Thread thread = new Thread(new ThreadStart(ShowDialog));
            // WPF windows need a single-threaded apartment thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            startedAt = DateTime.Now;
            wasClosed = false;
        }

        /// <summary>
        /// Closes dialog unless closed too early.
        /// </summary>
        /// <param name="minTimeToKeepHangDialogOpenMillis">
        /// In milliseconds. Don't bother to honor requests to close the dialog
        /// wtihin the given duration.
        /// </param>
        /// <returns>true if the dialog was or will be closed</returns>
        public bool Close(int minTimeToKeepHangDialogOpenMillis)
        {
            TimeSpan elapsed = DateTime.Now - startedAt;
            // For example, with a minimum of 3000 ms and 1200 ms elapsed, the request is ignored
            // and false is returned, so the caller keeps this helper.
            if (elapsed < TimeSpan.FromMilliseconds(minTimeToKeepHangDialogOpenMillis))
            {
                logger.Debug("Ignored request to close hang dialog (too early).");
                return false;
            }

            logger.Debug("Request to close hang dialog.");
            lock (this)
            {
                // dialog is null if the thread has not created the window yet or the window has
                // already closed. In both cases nothing is posted and the method returns false.
                if (dialog != null)
                {
                    // BeginInvoke queues CloseImpl on the dialog thread and returns without
                    // waiting for the window to close.
                    dialog.Dispatcher.BeginInvoke(new Action(() => CloseImpl()));
                    return true;
                }
            }
            return false;
        }

        void ShowDialog()
        {
            logger.Error("Showing hang dialog...");
            
            lock (this)
            {
                dialog = new TormeraNotRespondingDialog();
            }

            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                logger.Error("User requested crash after hang detection");
                throw new Exception("User requested crash after hang detection");
            }

            lock (this)
            {
                // Ends the dispatcher of this dedicated thread so the thread can finish.
                dialog.Dispatcher.InvokeShutdown();
                dialog = null;
                wasClosed = true;
            }

            logger.Error("Closed hang dialog.");
        }

        void CloseImpl()
        {
            logger.Debug("Closing hang dialog.");
            dialog.Close();
        }

        public bool WasClosed()
        {
            // Read under the same lock that ShowDialog uses to set the flag.
            lock (this)
            {
                return wasClosed;
            }
        }
    }
}
