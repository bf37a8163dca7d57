/*
 * Opens feedback pages in the browser with usage and license details appended as URL parameters.
 * InitInstance must run before Instance is read, and it also records the start tick used by the
 * post-session check. Each trigger picks a configured base URL, and constructFeedbackUrl appends
 * the query built by generalQueryString. openUrl then opens the result and reports the tracking id
 * generated while building that query.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using ManagedInterfaces;
using BelsaTra.BaseServicesNet;
using BelsaTra.Utils;

namespace IxroVex
{
  public class Feedback
  {
    private static Feedback instance;
    private static ITormeraInterfaces ai;

    public static Feedback Instance
    {
      get
      {
        if (instance == null)
          throw new Exception("Feedback object not created");
        return instance;
      }
      private set
      {
      }
    }

    /// <summary>
    /// Only the first call creates the instance and starts the clock; later calls, even with a
    /// different interface, change nothing.
    /// </summary>
    public static void InitInstance(ITormeraInterfaces ai)
    {
      if (instance == null)
      {
        instance = new Feedback(ai);
        initTicks = Environment.TickCount;
      }
    }

    private static string ufid = "";
    private static int initTicks = 0;

    private Feedback(ITormeraInterfaces tormeraInterface)
    {
      ai = tormeraInterface;
    }
     
    public void TriggerPreSessionFeedback(object sender, EventArgs e)
    {
      if (TormeraInfo.Instance.IsBeta && !String.IsNullOrEmpty(ManagedConfig.FeedbackConfig.Instance.Url_PreSessionFeedback))
        openUrl(constructFeedbackUrl(ManagedConfig.FeedbackConfig.Instance.Url_PreSessionFeedback));
    }

    /// <summary>
    /// TickCount counts milliseconds, so the page opens only in beta builds once more than 300
    /// seconds have passed since InitInstance. For example, 301000 ms gives 301, which is greater
    /// than 300.
    /// </summary>
    public void TriggerPostSessionFeedback(object sender, EventArgs e)
    {
      Int64 elapsedMsecsSinceInit = Environment.TickCount - initTicks;
      if (TormeraInfo.Instance.IsBeta && ((elapsedMsecsSinceInit / 1000) > 300) && !String.IsNullOrEmpty(ManagedConfig.FeedbackConfig.Instance.Url_UserFeedback))
        openUrl(constructFeedbackUrl(ManagedConfig.FeedbackConfig.Instance.Url_UserFeedback));
    }

    /// <summary>
    /// Unlike the session triggers, this path checks neither for a beta build nor for an empty
    /// configured URL.
    /// </summary>
    public void TriggerUserTriggeredFeedback()
    {
      if (TormeraInfo.Instance.IsDvdNextVersion)
      {
        openUrl("http://www.disc-tool.example/faq/?");
      }
      else
      {
        openUrl(constructFeedbackUrl(ManagedConfig.FeedbackConfig.Instance.Url_UserFeedback));
      }
    }

    private static string constructFeedbackUrl(string baseUrl)
    {
      try
      {
        // Append URL parameters to feedback URL
        UriBuilder ub = new UriBuilder(baseUrl);
        // UriBuilder.Query reads back with its leading '?', so a length above 1 means parameters
        // already exist. They are kept without the '?' and the general parameters follow, so
        // '?a=1' becomes 'a=1&newtest=Y&...'. A base URL that fails to parse is logged and
        // returned unchanged.
        if (ub.Query != null && ub.Query.Length > 1)
          ub.Query = ub.Query.Substring(1) + "&" + generalQueryString();
        else
          ub.Query = generalQueryString();
        return ub.Uri.AbsoluteUri;
      }
      catch (Exception ex)
      {
        Logger.Instance().WriteLog(LogLevels.Error, "Tormera Feedback - error constructing url: " + ex.ToString());
        return baseUrl;
      }
    }

    private static string generalQueryString()
    {
      // 0 is sent when the license list cannot be read or is empty, since Max throws on an empty
      // sequence.
      int regType = 0;
      try
      {
        regType = ai.getLicenseManager().getLicensesDetailedListSorted().Max(x => x.regtype);
      }
      catch (Exception ex)
      {
        Logger.Instance().WriteLog(LogLevels.Error, "Tormera Feedback - error getting license data: " + ex.ToString());
      }

      try
      {
        // The ufid entry generates a new GUID on every call and stores it in the static field. The
        // id openUrl reports therefore matches the one in the URL just built.
        NameValueCollection feedbackParams = new NameValueCollection {
          {"newtest", "Y"},
          {"lang",  LanguageSupport.CurrentLanguage},
          {"feedbackChannel", TormeraInfo.Instance.FeedbackChannel},
          {"appLang", TormeraInfo.Instance.Language},
          {"productName", ((int)ai.getLicenseManager().getActiveTormeraView()).ToString()},
          {"regType", regType.ToString()},
          {"isDemo",  ai.getLicenseManager().IsDemoLicense().ToString()},
          {"versionNr", TormeraInfo.Instance.AppVersion},
          {"CBVersionNr", TormeraInfo.Instance.CaptureBackendVersion},
          {"view", MainWndStatus.Instance.CurrentTabSelection.ToString()},
          /*Usage informations*/
          {"ufid", ufid = Guid.NewGuid().ToString()}, //Internal user tracking ID
          {"globalUsageCounter", ManagedConfig.ConfigUpdate.Instance.UsageCounter.ToString()},
          {"softUsageCounter", ManagedConfig.FeedbackConfig.Instance.SoftUsageCounter.ToString()},
          {"token", ManagedConfig.FeedbackConfig.Instance.SurveyToken}
        };

        // Keys with null or whitespace values are dropped, and every key and value is URL-encoded
        // before joining with '&'.
        return String.Join(
          "&",
          feedbackParams.AllKeys
            .Where(key => !string.IsNullOrWhiteSpace(feedbackParams[key]))
            .Select(key => String.Join(
              "&",
              feedbackParams.GetValues(key).Select(val => String.Format("{0}={1}",
                // URLEncode key and value pairs to avoid problems with special characters in the values
                HttpUtility.UrlEncode(key),
                HttpUtility.UrlEncode(val)
              ))
            ))
        );
      }
      catch (Exception ex)
      {
        // On failure a fixed string is returned in place of the parameters.
        Logger.Instance().WriteLog(LogLevels.Error, "Tormera Feedback - error getting general query parameters: " + ex.ToString());
        return "http://feedback.example";
      }
    }

    private static void openUrl(string url)
    {
      BrowserHelper.OpenUrl(url);
      Logger.Instance().WriteLog(LogLevels.Info, "Tormera Feedback - url opened: " + url.ToString());
      UsageStatistics.AppendReport("ufid", ufid);
    }
  }
}
