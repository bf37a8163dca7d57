using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IxroVex.Utils
{
    /// <summary>
    /// An image loaded through the ImageCache from an absolute URL. Image stays null until the
    /// download has finished; PropertyChanged reports when it arrives.
    /// </summary>
    public class CachedImage : SolneTor.CachedImageBase, INotifyPropertyChanged
    {
        private ImageSource image = null;

        public CachedImage(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                ImageCache.Instance.RequestImage(url, (BitmapImage img) => Image = img);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ImageSource Image
        {
            get { return image; }
            private set
            {
                if (image == value)
                    return;
                image = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Image"));
            }
        }
    }

    /// <summary>
    /// An image whose path is relative to the current Tormera server (logos, flags).
    /// </summary>
    public class CachedServerImage : CachedImage
    {
        public CachedServerImage(string serverPath)
            : base(IxroVex.TormeraServerAPI.ArtistBrowserAPI.getStationLogo(serverPath))
        {
        }
    }
}
