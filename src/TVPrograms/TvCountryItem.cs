/*
 * Wraps a TvCountry record as a bindable item that exposes its code, name and flag, and loads a
 * flag image through the shared image cache the first time Logo is read. SetCountry swaps the
 * record and raises change notifications for the three text properties.
 */
using System;
using System.Windows;
using System.Windows.Media;
using IxroVex.TormeraServerAPI;
using IxroVex.Utils;
using jData.broadcast.tv;
using jData.wishlist;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace TVPrograms 
{
    public class TvCountryItem : BindableObject
    {
        /// <summary>
        /// Shared entry named All, built from a record that has only its name set.
        /// </summary>
        public static readonly TvCountryItem All = new TvCountryItem(new TvCountry{name = "All"});

        public TvCountryItem(TvCountry tvCountry)
        {
            this.tvCountry = tvCountry;
            // Strips the "/country/" prefix in place on the record passed in, so "/country/xy"
            // becomes "xy"; a null UID stays null.
            tvCountry.countryUID = tvCountry.countryUID?.Replace("/country/", "");
        }

        private TvCountry tvCountry;

        public string Code { get => tvCountry.countryUID; }
        public string Name { get => tvCountry.name; }
        public string Flag { get => tvCountry.flag; }
        
        private bool isLogoLoadingStarted;
        private ImageSource logo;
        public virtual ImageSource Logo 
        {
            get
            {
                // Only the first read starts a request; the callback assigns Logo, which notifies
                // bindings.
                if (!isLogoLoadingStarted)
                {
                    isLogoLoadingStarted = true;
                    ImageCache.Instance.RequestImage(Flag, img => Logo = img);
                }
                return logo;
            }
            set
            {
                SetAndNotify(ref logo, value);
            }
        }

        #region Actions

        public void SetCountry(TvCountry tvCountry)
        {
            this.tvCountry = tvCountry;
            Notify(nameof(Code));
            Notify(nameof(Name));
            Notify(nameof(Flag));
        }   

        #endregion
    }
}
