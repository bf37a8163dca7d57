/*
 * Bindable state of a general progress display: visibility, a raw position and maximum, a main and
 * a secondary operation text, and whether a cancel button is shown. Each setter goes through
 * SetAndNotify with its own property name.
 */
using ManagedInterfaces;
using System;

namespace MOP
{
    public class MoProgressViewModel : BindableObject
    {
        #region Members

        protected Boolean isVisible = false;

        /// <summary>
        /// Pos and Max are stored as given and no percentage is derived here; the view receives
        /// both raw values.
        /// </summary>
        private double pos = 0;

        private double max = 0;

        /// <summary>
        /// Both texts start empty. OpText and SubOpText are independent, so changing the operation
        /// text does not clear the sub-operation text.
        /// </summary>
        private String opText = String.Empty;

        private String subOpText = String.Empty;

        private Boolean isCancelButtonVisible = false;

        #endregion Members

        #region Properties

        public Boolean IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                SetAndNotify(ref isVisible, value, "IsVisible");
            }
        }

        public double Pos
        {
            get
            {
                return pos;
            }
            set
            {
                SetAndNotify(ref pos, value, "Pos");
            }
        }

        public double Max
        {
            get
            {
                return max;
            }
            set
            {
                SetAndNotify(ref max, value, "Max");
            }
        }

        public String OpText
        {
            get
            {
                return opText;
            }
            set
            {
                SetAndNotify(ref opText, value, "OpText");
            }
        }

        public String SubOpText
        {
            get
            {
                return subOpText;
            }
            set
            {
                SetAndNotify(ref subOpText, value, "SubOpText");
            }
        }

        public Boolean IsCancelButtonVisible
        {
            get
            {
                return isCancelButtonVisible;
            }
            set
            {
                SetAndNotify(ref isCancelButtonVisible, value, "IsCancelButtonVisible");
            }
        }

        #endregion Properties
    }
}
