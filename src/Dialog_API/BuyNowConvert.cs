/*
 * Turns product and view enum values into each other and into display names: ToString gives the
 * name shown for a view, and ToTormeraView picks the view that belongs to a product.
 * ChangeViewConfirmationDlg uses ToString to fill its confirmation text. Values with no case do
 * not throw; they fall through to a fallback instead.
 */
using ManagedInterfaces;
using BelsaTra.Utils;


namespace Dialog_API
{
	public class BuyNowConvert
	{
		public static string ToString(TormeraViewType view)
		{
			switch (view)
			{
				case TormeraViewType.TormeraOne:
					return "TormeraOne";
					
				case TormeraViewType.TormeraStandard:
					return "TormeraStandard";
					
				case TormeraViewType.Tunebite:
					return "Tormera Tunebite";
					
				case TormeraViewType.RadioTracker:
					return "Tormera Radiotracker";
					
				case TormeraViewType.Light:
					return "Tormera Light";
					
				case TormeraViewType.MovieBox:
					return "Tormera Moviebox";
					
				case TormeraViewType.Music:
					return "Tormera Music";
					
				case TormeraViewType.MusicZoom:
					return "Tormera Musiczoom";

                case TormeraViewType.Recorder:
                    return "Tormera Recorder";

                case TormeraViewType.VideoRecorder:
                    return "Tormera TV Player";
                    
                case TormeraViewType.TVRecorder:
                    return "Tormera TV Recorder";

                case TormeraViewType.TVRecorderPelmerel:
                    return "Pelmerel TV Recorder";

                case TormeraViewType.MusicTube:
                    return "Tormera Musictube";

            }
			// Any view with no case lands here. That includes the -1 that ToTormeraView returns
			// for unmapped products, unless some member has that value.
			return "<undefined>";
		}

		public static TormeraViewType ToTormeraView(TormeraProductId product)
		{
			switch (product)
			{
				case TormeraProductId.TormeraToolbox:
					return TormeraViewType.TormeraOne;

				case TormeraProductId.Tunebite:
					return TormeraViewType.Tunebite;

				case TormeraProductId.RadioTracker:
					return TormeraViewType.RadioTracker;

				case TormeraProductId.DownloaderLight:
					return TormeraViewType.Light;

				case TormeraProductId.MovieBOX:
					return TormeraViewType.MovieBox;

				case TormeraProductId.MusicRecorder:
					return TormeraViewType.Music;

				case TormeraProductId.Recorder:
					return TormeraViewType.Recorder;
					
				case TormeraProductId.VideoRecorder:
					// The VideoRecorder product maps to the TVRecorder view, not to the
					// VideoRecorder view.
					return TormeraViewType.TVRecorder;

				case TormeraProductId.TVRecorderPelmerel:
					return TormeraViewType.TVRecorderPelmerel;
			}
			// Products with no case, such as TormeraStandard's product or MusicTube's, get -1 cast
			// to the enum. The cast never throws, even when no member has that value, so callers
			// have to check for it themselves.
			return (TormeraViewType)(-1);
		}
	}
}
