using System;
using System.Windows;
using System.Windows.Media;
using IxroVex.Utils;
using jData.broadcast;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Text entry with an optional logo that is loaded lazily, a count, a pin state and a
    /// navigation kind taken from its URL.
    /// </summary>
    public class RTListLabelItem : RTListItem
    {
        protected string name;
        protected string target;

        protected eRadioViewNavigationType navType;

        protected int logoWidth = 0;
        protected int logoHeight = 0;
        protected bool active = false;
        protected int count = 0;

        protected string logoName = null;
        protected ImageSource logo = null;

        protected bool isVisible = true;

        protected bool _hasRightArrow = false;

        protected bool isLogoLoadingStarted = false;

        public RTListLabelItem() { }

        public RTListLabelItem(Label lbl)
            : base(lbl)
        {
            name = lbl.text;
            logoName = lbl.logo;
            logoWidth = lbl.w;
            logoHeight = lbl.h;
            // Pinnable only when the source sent a pin value at all.
            isPinable = (lbl.isPinned != null);
            IsPinned = !(lbl.isPinned == 0);
            count = lbl.count;
            NavigationTargetType = lbl.navigationTargetType;
            // Any custom style, whatever its text, turns the entry into a button in tile modes.
            showAsButtonInTileModes = !String.IsNullOrEmpty(lbl.customStyle);

            // Only these three fixed URLs set a navigation kind; any other URL leaves the default.
            if (NavigationUrl != null)
            {
                if (NavigationUrl.Equals("favorites"))
                {
                    NavType = eRadioViewNavigationType.favoritelist_manager;
                }
                else if (NavigationUrl.Equals("recording"))
                {
                    NavType = eRadioViewNavigationType.recording;
                }
                else if (NavigationUrl.Equals("wishlist"))
                {
                    NavType = eRadioViewNavigationType.wishhunting;
                }
            }
        }

        public string OldContext { get; set; }
        public string NavigationTargetType { get; set; }

        public bool HasImage
        {
            get
            {
                // Checks the logo's file name, not whether the image has loaded yet.
                if (!String.IsNullOrEmpty(LogoFileName))
                    return true;
                else
                    return false;
            }
        }

        protected bool isPinable = false;

        public bool IsPinnable
        {
            get { return isPinable; }
            set
            {
                SetAndNotify(ref isPinable, value);
            }
        }

        public bool IsActive
        {
            get
            {
                return active;
            }
            set
            {
                // Raises a change notice only on a real change, so setting the same value again
                // does not redraw bound views.
                if (active != value)
                {
                    active = value;
                    Notify("IsActive");
                }
            }
        }

        public override bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                if (value != isVisible)
                {
                    isVisible = value;
                    Notify("IsVisible");
                }
            }
        }


        public override string Name
        {
            get { return name; }

            set
            {
                if (name != value)
                {
                    name = value;
                    Notify("Name");
                }
            }
        }

        public int Count
        {
            get { return count; }
            set
            {
                // Name is also announced, since the shown text may include the count.
                if (count != value)
                {
                    count = value;
                    Notify("Count");
                    Notify("Name");
                }
            }
        }

        public eRadioViewNavigationType NavType
        {
            get { return navType; }
            set
            {
                // HasImage and IsAnimatedLabel are also announced, as views may bind to them.
                SetAndNotify(ref navType, value, "NavType", "HasImage", "IsAnimatedLabel");
            }
        }

        public string LogoFileName
        {
            get { return logoName; }
            set { if (logoName != value) logoName = value; }
        }

        // little area with a little Arrow in right side
        public bool HasRightArrow { get { return _hasRightArrow; } set { if (value != _hasRightArrow) { _hasRightArrow = value; Notify("HasRightArrow"); } } }

        public virtual bool DrawImageRounded
        {
            get
            {
                // Only artist entries draw their image with rounded corners.
                return (this is RTListArtistItem);
            }
        }

        public bool IsPinned { get; set; }

        public virtual ImageSource Logo
        {
            get
            {
                // The image is requested only once, on the first read; the callback sets Logo,
                // which then notifies the view.
                if (!isLogoLoadingStarted)
                {
                    isLogoLoadingStarted = true;
                    ImageCache.Instance.RequestImage(LogoFileName, (img) => Logo = img);
                }
                return logo;
            }
            set
            {
                if (value != logo)
                {
                    logo = value;
                    Notify("Logo");
                    Notify("HasImage");
                }
            }
        }

        /// <summary>
        /// shows, if this item is to be displayed as clickable text (default rendering for RTListLabelItem)
        ///    or to be displayed as clickable ImageButton (in case of using jsLabel and its USAGE_HINT_INFORMATION_NOT_AS_EYECATCHER)
        /// </summary>
        private bool showAsButtonInTileModes = false;


        /* anytime, "OLD" syle had an url which navigated to e.g "new Host=broadcast;ViewName=HomeView;url=/radio/browse/country?=fr", here we have to
            do a trick to re-translate new API NavigationUrl to its early original API => to keep NavigationHomeView.navigateTo() working with this static approach
         *    WARNING: statics are bad, but its the easiest way to realize it this time...
         * */
        public static string TranslateToNewApiToOldContext(string basePath, string navigationUrl)
        {
            // Without a trailing slash, resolving a relative URL would replace the last path
            // segment instead of appending to it.
            if (!basePath.EndsWith("/")) basePath += "/";

            UriBuilder bldr = new UriBuilder();
            bldr.Path = basePath;
            // Resolves the URL against the base path; a URL starting with "/" replaces the whole
            // path.
            Uri u = new Uri(new Uri(bldr.Uri.AbsoluteUri), navigationUrl);
            String pth = u.PathAndQuery;
            // Strips the browse prefix and edge slashes, e.g.
            // "/broadcast/radio/browse/HomeView/country?=fr" becomes "country?=fr".
            pth = pth.Replace(BASE_BROWSE_URL, "");
            pth = pth.Trim(new char[] { '/' });
            return pth;
        }

        private static readonly String[] URL_IMG_KEYS = new String[] { "artist", "genre", "country" };
        private static readonly String BASE_BROWSE_URL = "/broadcast/radio/browse/HomeView";

        public bool ShowAsButtonInTileModes
        {
            get { return showAsButtonInTileModes; }
        }

        /// <summary>
        /// Hack Warning!! 
        /// On Windows 10 and .NET Framework 3.5 bitmap animation is notviewed correct.
        /// The AnimationGiveUp and IdleStartTimer values should be the default.
        /// Bitmap animation are not processed while showing the playing animation.
        /// This hack is to remedy thet problem until this has been fixed by Microsoft (if ever).
        /// </summary>
        public bool IsAnimatedLabel
        {
            get
            {
                // Only the recording entry counts as animated.
                if (NavType == eRadioViewNavigationType.recording) return true;

                return false;
            }
        }
    }

}
