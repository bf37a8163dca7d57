/*
 * Holds the shared equalizer state: an on/off flag and ten band gains in dB, each limited to plus
 * or minus MaxValue. Property setters raise change notifications and then call the attached
 * IEqualizerBusinessLogic, if there is one, so it can react to activation or gain changes. After
 * onPlayingStarted, the equalizer is reported as used for two seconds; a timer then asks the
 * business logic whether the playing item really uses it. EqualizerBusinessLogic is null after
 * construction and must be assigned from outside.
 */
using System.Linq;
using ManagedInterfaces;

namespace IxroVex
{
    public class EqualizerDataModel : BindableObject
    {
        // Properties
        // ============================================================

        private bool isEqualizerActive = false;

        // The equalizer values for the 10 frequency bands in dB. The range is -MaxValue to MaxValue.
        private double[] volumeValues = new double[FrequencyBandsCount];


        // =======================================
        public static EqualizerDataModel Instance { get; private set; }
        static EqualizerDataModel()
        {
            Instance = new EqualizerDataModel();
        }


        public enum State
        {
            EqualizerOff,
            EqualizerOnButUnused,
            EqualizerOnAndUsed
        }

        /// <summary>
        /// One-shot delay for onPlayingStarted. Its own Elapsed handler stops it, and
        /// System.Timers.Timer raises Elapsed on a thread-pool thread by default.
        /// </summary>
        private System.Timers.Timer playingStartedTimer = new System.Timers.Timer();
        private bool isUsedByCurrentPlayingItem = true;

        protected EqualizerDataModel()
        {
            EqualizerBusinessLogic = null;
            for (int i = 0; i < FrequencyBandsCount; i ++)
            {
                volumeValues[i] = 0;
            }

            playingStartedTimer.Elapsed += playingStartedTimer_Elapsed;
        }

        public IEqualizerBusinessLogic EqualizerBusinessLogic { get; set; }

        public bool IsUsedByCurrentPlayingItem
        {
            get => isUsedByCurrentPlayingItem;
            private set => SetAndNotify(ref isUsedByCurrentPlayingItem, value, "IsUsedByCurrentPlayingItem");
        }

        public void onPlayingStarted()
        {
            // Stopping first restarts the two-second delay when playback starts again before it
            // has run out, so only the last start triggers the check. Until the check runs, the
            // item is reported as using the equalizer.
            playingStartedTimer.Stop();
            IsUsedByCurrentPlayingItem = true;
            playingStartedTimer.Interval = 2000;
            playingStartedTimer.Start();
        }

        private void playingStartedTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            playingStartedTimer.Stop();          
            IsUsedByCurrentPlayingItem = EqualizerBusinessLogic.isEqualizerUsedByCurrentPlayingItem();
        }


        public bool IsEqualizerActive
        {
            get => isEqualizerActive;
            set
            {
                // Setting the same value again neither notifies nor calls the business logic.
                if (!(isEqualizerActive == value))
                {
                    isEqualizerActive = value;
                    Notify("IsEqualizerActive");

                    if (EqualizerBusinessLogic != null)
                    {
                        EqualizerBusinessLogic.onActiveStatusChanged();
                    }
                }
            }
        }

        public const double MaxValue = 12.0;

        public const int FrequencyBandsCount = 10;

        public double[] VolumeValues
        {
            get => volumeValues;
            set
            {
                // Check if values are correct
                bool different = false;
                // A null array changes nothing. Only the first ten entries are read, and a shorter
                // array updates only its own bands. An entry outside -12..12 is ignored and that
                // band keeps its old value, so {3, 15} sets band 0 to 3 and leaves band 1 as it
                // was. The notification and business-logic call happen once, and only if some band
                // changed.
                if (value != null)
                {
                    for (int i = 0; i < FrequencyBandsCount && i < value.Length; ++i)
                    {
                        var newValue = value[i];
                        if (newValue != double.NaN && System.Math.Abs(newValue) <= MaxValue)
                        {
                            if (volumeValues[i] != newValue)
                            {
                                different = true;
                                volumeValues[i] = newValue;
                            }
                        }
                    }
                }

                if (different)
                {
                    Notify("VolumeValues");


                    if (EqualizerBusinessLogic != null)
                    {
                        EqualizerBusinessLogic.onVolumeValuesChanged();
                    }
                }
            }
        }

        // Return all values as a string delimited by space
        public string ValuesAsString
        {
            get
            {
                // Invariant culture keeps '.' as the decimal mark, so the string reads back the
                // same under any system locale.
                return string.Join(@" ", volumeValues.Select(value => value.ToString(System.Globalization.CultureInfo.InvariantCulture)).ToArray());
            }

            set
            {
                // Converts a string with 10 volume values delimitied by space to double[]
                var values = value.Split(' ');
                for (int i = 0; i < FrequencyBandsCount; i++)
                {
                    double outValue;
                    if (i < values.Length && double.TryParse(values[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out outValue))
                    {
                        volumeValues[i] = outValue;
                    }
                    else
                    {
                        volumeValues[i] = 0;
                    }
                }
            }
        }

        public void resetAllValues()
        {
            for (int i = 0; i < FrequencyBandsCount; i++)
            {
                volumeValues[i] = 0.0;
            }

            // Notifies and calls the business logic every time, even when all bands were already
            // zero.
            Notify("VolumeValues");


            if (EqualizerBusinessLogic != null)
            {
                EqualizerBusinessLogic.onVolumeValuesChanged();
            }
        }


    }
}
