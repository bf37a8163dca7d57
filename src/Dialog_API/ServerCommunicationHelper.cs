/*
 * Talks to the dialog messaging server over HTTP. doAPICall builds a versioned, session-scoped
 * URL, POSTs an optional JSON body with signature headers, and returns the response text. On any
 * failure it returns an empty string. abortAPICall can cancel the call in flight from another
 * thread, through a static request slot guarded by a lock. GetBuyNowXML is a separate GET that
 * fetches XML from a given URL and returns null on failure.
 */
using System;
using System.Windows;
using System.IO;
using System.Net;
using System.Text;
using BelsaTra.Utils;
using ManagedConfig;
using System.Globalization;
using IxroVex;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using IxroVex.Utils;

namespace Dialog_API
{
    class ServerCommunicationHelper
    {
        #region API Version
        private const string apiVersion = "1.1";
        #endregion

        #region Call Types
        public const string CallType_ClientInfo = "clientinfo";
        public const string CallType_GetAction = "getaction";
        public const string CallType_RestrictedFeature = "restrictedfeature";
        #endregion

        /// <summary>
        /// Guards request, the single slot holding the most recently started call so abortAPICall
        /// can reach it; a later call overwrites an earlier one.
        /// </summary>
        private static object syncObject = new object();
        private static HttpWebRequest request = null;

        #region Prepare API Calls
        /// <summary>
        /// Builds base/apiVersion/session/dialog/callType. Trailing slashes are stripped first, so
        /// a base ending in two slashes, with session abc and call getaction, yields
        /// base/1.1/abc/dialog/getaction. With no session (null or empty) it returns an empty
        /// string, which doAPICall treats as no call.
        /// </summary>
        private static string BuildAPICallURL(String callType)
        {
            String serverBaseURL = "https://messaging.example";
            // A configured messaging server replaces the built-in base URL.
            if (!String.IsNullOrEmpty(CommonConfig.Instance.MessagingServerInsteadOfBuiltIn))
                serverBaseURL = CommonConfig.Instance.MessagingServerInsteadOfBuiltIn;
            // Test tool mode is checked last, so its server wins over both the built-in and the
            // configured one.
            if (CommonConfig.Instance.IsInMessagingTestToolMode)
                serverBaseURL = CommonConfig.Instance.MessagingTestTool_Server;
            String URL = serverBaseURL;

            while (URL.EndsWith("/"))
                URL = URL.Substring(0, URL.Length - 1);

            URL += "/";
            URL += ServerCommunicationHelper.apiVersion;
            URL += "/";
            String sessionID = IxroVex.TormeraServerAPI.TormeraServerBaseAPI.GetCurrentSession()?.TormeraSessionID;
            if (String.IsNullOrEmpty(sessionID))
            {
                Logger.Instance().DialogAPILog(LogLevels.L_DEBUG, "SessionId is EMPTY!");
                return "";
            }
            URL += sessionID;
            URL += "/dialog/";
            URL += callType;

            Logger.Instance().DialogAPILog(LogLevels.L_DIAG, "URL to server: " + URL);

            return URL;
        }
        #endregion

        public static String doAPICall(String callType, String jsonData)
        {
            String URL = BuildAPICallURL(callType);

            if (string.IsNullOrEmpty(URL))
            {
                Logger.Instance().DialogAPILog(LogLevels.L_DEBUG, "Server URL is EMPTY, the call will not be made. Return string will be empty!");
                return ""; // no valid URL
            }

            Logger.Instance().DialogAPILog(LogLevels.L_DIAG, "Sending json: " + jsonData);
            HttpWebRequest localRequest = null;
            try
            {
                localRequest = WebRequest.Create(URL) as HttpWebRequest;
                // Publishing under the lock lets abortAPICall cancel this request from another
                // thread as soon as it exists.
                lock (syncObject)
                    request = localRequest;

                // No 100-continue handshake, no keep-alive and a zero lease time, so the
                // connection is not kept for reuse after this call.
                localRequest.ServicePoint.Expect100Continue = false;
                localRequest.ServicePoint.ConnectionLeaseTimeout = 0;
                localRequest.Method = "POST";
                localRequest.KeepAlive = false;
                // Assigning Headers replaces the whole collection with the signature headers
                // computed for this URL.
                localRequest.Headers = (new TormeraViewsSignature(URL, null, null)).GetAuthentificationHeader();

                if (!String.IsNullOrEmpty(jsonData)) // the body is optional
                {
                    using (Stream writeStream = localRequest.GetRequestStream())
                    {
                        // UTF8Encoding(false) writes no byte order mark before the JSON.
                        using (StreamWriter writer = new StreamWriter(writeStream, new UTF8Encoding(false)))
                        {
                            writer.Write(jsonData);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance().DialogAPILog(LogLevels.L_DEBUG, String.Format("Cannot create DialogAPI request {0}; reason: {1}", callType, ex.Message));
                // The slot is cleared only if it still holds this request, so a newer call
                // published meanwhile keeps its entry; nulling localRequest skips the response
                // step.
                lock (syncObject)
                    if (request == localRequest)
                        request = null;
                localRequest = null;
            }

            HttpWebResponse response = null;
            string result = String.Empty;

            if (null != localRequest)
            {
                try
                {
                    // If abortAPICall has run, GetResponse throws and the catch below leaves
                    // result empty.
                    response = localRequest.GetResponse() as HttpWebResponse;

                    using (StreamReader reader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                    {
                        result = reader.ReadToEnd();

                        Logger.Instance().DialogAPILog(LogLevels.L_DIAG, "Received: " + result);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance().DialogAPILog(LogLevels.L_DEBUG, String.Format("Cannot obtain DialogAPI server response for {0}; reason: {1}", callType.ToString(), ex.Message));
                }

                localRequest.Abort();
            }

            if (null != response)
                response.Close();

            // Same compare-and-clear as on the setup failure: the slot is released only if no
            // later call has replaced it.
            lock (syncObject)
                if (request == localRequest)
                    request = null;

            // Empty on every failure path, never null.
            return result;
        }

        /// <summary>
        /// Aborts only the most recently published request and does nothing when none is in flight;
        /// GetBuyNowXML requests are never published, so they cannot be aborted here.
        /// </summary>
        public static void abortAPICall()
        {
            lock (syncObject)
            {
                if (null != request)
                {
                    request.Abort();
                }
            }
        }

        /// <summary>
        /// Returns null for an empty URL and for any request or read failure, unlike doAPICall's
        /// empty string; Accept-Language carries the current culture's IETF tag, such as en-US.
        /// </summary>
        public static String GetBuyNowXML(String url)
        {
            Logger.Instance().DialogAPILog(LogLevels.L_DIAG, "GetBuyNowXML: " + url);

            if (string.IsNullOrEmpty(url))
            {
                Logger.Instance().DialogAPILog(LogLevels.L_DEBUG, "Server URL is EMPTY, the call will not be made. Return string will be empty!");
                return null; // no valid URL
            }
            String result = null;

            try
            {
                HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
                req.Headers.Add(HttpRequestHeader.AcceptLanguage, CultureInfo.CurrentCulture.IetfLanguageTag);
                req.Method = "GET";
                req.ContentType = "text/xml; encoding='utf-8'";
                req.ServicePoint.Expect100Continue = false;

                using (HttpWebResponse response = req.GetResponse() as HttpWebResponse)
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                    {
                        result = reader.ReadToEnd();

                        Logger.Instance().DialogAPILog(LogLevels.L_DIAG, "Received: " + result);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance().DialogAPILog(LogLevels.L_DEBUG, "Failed reading from server the BuyNow xml. Error: " + ex.Message);
            }

            return result;
        }
    }
}
