using System.Windows;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace IxroVex
{
    /// <summary>
    /// Holds global status flags of the application, e.g. whether a shutdown is in progress
    /// </summary>
    public class TormeraStatus : BindableObject
    {
        /// <summary>
        /// Created once by the static constructor. The private setter and constructor keep it the
        /// only instance.
        /// </summary>
        static public TormeraStatus Instance
        {
            get;
            private set;
        }

        static TormeraStatus()
        {
            Instance = new TormeraStatus();
        }

        private TormeraStatus()
        {
            // All flags start false. They are written from outside this class, and exitTormera
            // reads ShutDownInProgress.
            ShutDownInProgress = false;
            IsCriticalOperationInProgress = false;
            IsShutDownByICE = false;
        }

        /// <summary>
        /// When true during exit, the license dialogs are skipped.
        /// </summary>
        public bool ShutDownInProgress { get; set; }

        public bool IsCriticalOperationInProgress { get; set; }

        public bool IsShutDownByICE { get; set; }
    }
}
