/*
 * Holds the capture catalog as delivered by a server, plus the abstract player-app type it refers
 * to. Server_CaptureSessionsData groups one disclaimer, a list of per-method texts and a list of
 * sites. CommonAudioVideoDataModel.setSessionInformations copies Server_Methods into method infos
 * and wraps each Server_Sites entry in a SiteSessionInfo. Server_CaptureSiteData extends the
 * per-method record, so each site carries its own method and help texts alongside its URL, player
 * settings, logos, and browser and app lists.
 */
using System.Collections.Generic;

namespace Capture
{
	public class Server_CaptureSiteData : Server_CaptureMethodData
	{
		public string Url = string.Empty;
		public string Name = string.Empty;
		public string SourceKey = string.Empty;

		public string GroupName = string.Empty;
		public ManagedInterfaces.MovieNameQuality MovieNameQuality = 0;
		public bool EnableHighSpeedHooking = false;
		public bool HideInitialTagsDialog = false;
		public bool AudiobooksAvailable = false;

		public bool AllowMultiplePlayersInstances = false;
		public bool ReduceScreenResolution = false;
		public int MaxVideoHeight = 720;

		public bool Popular = false;

		public System.Drawing.Bitmap DarkSkinsLogoBitmap = null;
		public System.Drawing.Bitmap LightSkinsLogoBitmap = null;
		public System.Windows.Media.Imaging.BitmapSource DarkSkinsLogoBitmapSource = null;
		public System.Windows.Media.Imaging.BitmapSource LightSkinsLogoBitmapSource = null;
		public bool IsBitmapSourcePresents = false;

		public SiteHintPlayerType PlayerType = SiteHintPlayerType.Web;
		public string PlayerName = string.Empty;
		public List<SiteHintBrowser> Browsers = new List<SiteHintBrowser>();
		public List<SiteHintPlayerApp> PlayerApps = new List<SiteHintPlayerApp>();

		/// <summary>
		/// Only the name, URL, method and key are set here. Every other field keeps its declared
		/// default until assigned.
		/// </summary>
		public Server_CaptureSiteData(string name, string url, CaptureSessionMethod method, string sourceKey)
			: base(method)
		{
			Name = name;
			Url = url;
			SourceKey = sourceKey;
		}
	}

	public class Server_CaptureSessionsData
	{
		public SiteHintsDisclaimer Server_Disclaimer = new SiteHintsDisclaimer();

		/// <summary>
		/// Both lists start empty, so setSessionInformations can iterate them even when the server
		/// sent no methods or sites.
		/// </summary>
		public Server_CaptureSessionsData()
		{
			Server_Methods = new List<Server_CaptureMethodData>();
			Server_Sites = new List<Server_CaptureSiteData>();
		}

		public List<Server_CaptureMethodData> Server_Methods { get; private set; }
		public List<Server_CaptureSiteData> Server_Sites { get; private set; }
	}

	public class Server_CaptureMethodData
	{
		// Properties
		public string Text1 = string.Empty;
		public string HelpSection1 = string.Empty;
		public string HelpSection2 = string.Empty;
		public string HelpSection3 = string.Empty;
		public string TooltipIcon = string.Empty;

		/// <summary>
		/// Method is fixed at construction, and its private setter keeps it from changing later.
		/// </summary>
		public Server_CaptureMethodData(CaptureSessionMethod method)
		{
			Method = method;
		}

		public CaptureSessionMethod Method { get; private set; }
	}

	public abstract class SiteHintPlayerApp
	{
		#region Public Fields

		public string Id { get; set; }

		public string Name { get; set; }

		public bool IsProtected { get; set; }

		public bool IsTagPollingSupported { get; set; }

		/// <summary>
		/// CanStartAnotherPlayerInstance in the tagging audio session compares the next player
		/// instance number against this value, taken from the site's first player app.
		/// </summary>
		public uint MaxAllowedInstances { get; set; }

		#endregion

		#region Public Operation Overridables

		public abstract bool IsInstalled { get; }
		public abstract bool Launch();

		public abstract bool IsRunning();

		public abstract bool Kill();

		public abstract bool Close();

		#endregion
	}
}
