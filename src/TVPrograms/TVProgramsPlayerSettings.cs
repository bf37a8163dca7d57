using ManagedConfig;
using ManagedInterfaces;
using BelsaTra.Utils;
using RSControls;
using Utils;



namespace TVPrograms
{
    /// <summary>
    /// Process-wide singleton created in the static constructor; the private constructor copies the
    /// viewport flag from the config once.
    /// </summary>
    public class TVProgramsPlayerSettings : BindableObject
    {
        public static TVProgramsPlayerSettings Instance { get; private set; }

        static TVProgramsPlayerSettings()
        {
            Instance = new TVProgramsPlayerSettings();
        }

        private ManagedConfig.TVProgramsConfig config = null;

        private TVProgramsPlayerSettings()
        {
            config = ManagedConfig.TVProgramsConfig.Instance;
            useViewport = config.UseViewportWithInternalPlayer;
        }

        #region UseViewport
        /// <summary>
        /// When this property is a subject to change:
        /// do nothing if the same value is assigned.
        /// Otherwise notify referenced object
        /// and switch on the config setting if needed.
        /// </summary>
        private bool useViewport = true;
        public bool UseViewport
        {
            get
            {
                return useViewport;
            }
            set
            {
                // Notification fires only on a real change, but the config sync below runs on
                // every assignment.
                if (useViewport != value)
                {
                    useViewport = value;
                    Notify(nameof(UseViewport));
                }

                // The config is only ever switched on here; setting false changes the local flag
                // but leaves the stored setting true.
                if (config.UseViewportWithInternalPlayer != value)
                {
                    if (value == true)
                    {
                        config.UseViewportWithInternalPlayer = true;
                    }
                }
            }
        }
        #endregion UseViewport
    }

}
