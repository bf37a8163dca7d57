/*
 * Bindable state of a copy progress panel. It owns one MoCopyOpProgressViewModel for import and
 * one for export, and adds header text, status text, per-view visibility and button flags around
 * them. Every settable property writes through SetAndNotify with its own name, so bindings refresh
 * when a value is assigned. The two child models are exposed read-only, so bindings keep the same
 * instances and only their contents change.
 */
using ManagedInterfaces;
using BelsaTra.Utils;
using System;

namespace MOP {
    public class MoCopyProgressViewModel : BindableObject {
        #region Members

        /// <summary>
        /// Created with the parent and never replaced; callers update progress through these
        /// objects rather than swapping them.
        /// </summary>
        protected MoCopyOpProgressViewModel importProgress = new MoCopyOpProgressViewModel();
        protected MoCopyOpProgressViewModel exportProgress = new MoCopyOpProgressViewModel();

        protected String headerText = String.Empty;
        protected bool isHeaderTextVisible = false;

        /// <summary>
        /// Three independent visibility flags, one for each place the panel can appear, so showing
        /// it in one place does not show it in the others.
        /// </summary>
        protected bool isVisibleInMo = false;
        protected bool isVisibleInMp = false;
        protected bool isVisibleInTabPL = false;

        protected String statusText = String.Empty;
        protected bool isStatusTextVisible = false;

        /// <summary>
        /// Both button flags start false and change only when a caller assigns them.
        /// </summary>
        private bool isCancelButtonClose = false;
        private bool isDetailsButtonVisible = false;

        #endregion Members

        #region Properties

        public MoCopyOpProgressViewModel ImportProgress {
            get {
                return importProgress;
            }
        }

        public MoCopyOpProgressViewModel ExportProgress {
            get {
                return exportProgress;
            }
        }

        /// <summary>
        /// Header and status each pair a text with its own visibility flag; setting a text does not
        /// change whether it is shown.
        /// </summary>
        public String HeaderText {
            get {
                return headerText;
            }
            set {
                SetAndNotify( ref headerText, value, "HeaderText" );
            }
        }

        public bool IsHeaderTextVisible {
            get {
                return isHeaderTextVisible;
            }
            set {
                SetAndNotify( ref isHeaderTextVisible, value, "IsHeaderTextVisible" );
            }
        }

        public bool IsVisibleInMo {
            get {
                return isVisibleInMo;
            }
            set {
                SetAndNotify( ref isVisibleInMo, value, "IsVisibleInMo" );
            }
        }

        public bool IsVisibleInMp {
            get {
                return isVisibleInMp;
            }
            set {
                SetAndNotify( ref isVisibleInMp, value, "IsVisibleInMp" );
            }
        }

        public bool IsVisibleInTabPL {
            get {
                return isVisibleInTabPL;
            }
            set {
                SetAndNotify( ref isVisibleInTabPL, value, "IsVisibleInTabPL" );
            }
        }

        public String StatusText {
            get {
                return statusText;
            }
            set {
                SetAndNotify( ref statusText, value, "StatusText" );
            }
        }

        public bool IsStatusTextVisible {
            get {
                return isStatusTextVisible;
            }
            set {
                SetAndNotify( ref isStatusTextVisible, value, "IsStatusTextVisible" );
            }
        }

        public Boolean IsCancelButtonClose {
            get {
                return isCancelButtonClose;
            }
            set {
                SetAndNotify( ref isCancelButtonClose, value, "IsCancelButtonClose" );
            }
        }

        public Boolean IsDetailsButtonVisible {
            get {
                return isDetailsButtonVisible;
            }
            set {
                SetAndNotify( ref isDetailsButtonVisible, value, "IsDetailsButtonVisible" );
            }
        }

        #endregion Properties
    }
}
