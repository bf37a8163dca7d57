/*
 * Holds the progress state of one copy direction for binding: a visibility flag, a text, and a
 * position against a maximum from which a percentage is derived. Setting Pos or Max recomputes
 * PosPercent, and PosPercent is the only property those setters announce.
 */
using ManagedInterfaces;
using BelsaTra.Utils;
using System;

namespace MOP {
    public class MoCopyOpProgressViewModel : BindableObject {
        #region Members

        protected bool isVisible = false;

        #endregion Members

        #region Properties

        public bool IsVisible {
            get {
                return isVisible;
            }
            set {
                SetAndNotify( ref isVisible, value, "IsVisible" );
            }
        }

        private double pos = 0;

        public double Pos {
            get {
                return pos;
            }
            set {
                pos = value;
                updatePosPercent();
            }
        }

        private double posPercent = 0;

        public double PosPercent {
            get {
                return posPercent;
            }
        }

        /// <summary>
        /// PosPercent is pos as a share of max: pos 25 with max 200 gives 12.5. A max of zero or
        /// below yields 0 instead of dividing by it.
        /// </summary>
        private void updatePosPercent () {
            if ( max > 0 )
                posPercent = ( pos / max ) * 100;
            else
                posPercent = 0;
            Notify( "PosPercent" );
        }

        private double max = 0;

        public double Max {
            get {
                return max;
            }
            set {
                max = value;
                updatePosPercent();
            }
        }

        /// <summary>
        /// Fixed upper bound of the percentage scale; it has no setter.
        /// </summary>
        private double maxPercent = 100;

        public double MaxPercent {
            get {
                return maxPercent;
            }
        }


        private String text = String.Empty;

        public String Text {
            get {
                return text;
            }
            set {
                SetAndNotify( ref text, value, "Text" );
            }
        }

        #endregion Properties
    }
}
