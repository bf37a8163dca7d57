/*
 * Fetches search-as-you-type suggestions. GetResults sends the text through YouTubeRequest to a
 * suggest endpoint and gets the JSONP reply as a string. When that string is non-empty,
 * YouTubeParseResponse pulls the suggestion strings out of it and caps them at maxCount. Network
 * and parse exceptions are logged and caught inside these classes, so they produce an empty or
 * partial list rather than an exception for the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using fastJSON;
using BelsaTra.Utils;

namespace IxroVex.SearchProposal
{
    class YouTubeParseResponse
    {
        /// <summary>
        /// Greedy match from the first '[' to the last ']', which strips the JSONP callback wrapper
        /// and leaves the JSON array inside it.
        /// </summary>
        static string pattern = @"(\[.*\])";
        public List<string> Parse(string response, int maxCount)
        {
            List<string> ret = new List<string>();
            try
            {
                Match m = Regex.Match(response, pattern, RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    string result = m.Groups[1].Value;
                    ArrayList responses = JSON.Instance.Parse(result) as ArrayList;
                    if (responses.Count > 0)
                    {
                        // Element 1 is taken as the list of suggestions, and each suggestion is
                        // itself an array whose first item is the text. If the reply has another
                        // shape, the cast or indexing throws and the catch below logs it.
                        foreach (object obj in responses[1] as ArrayList)
                        {
                            ArrayList innerList = obj as ArrayList;
                            ret.Add(innerList[0] as string);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log4net.LogManager.GetLogger("YouTubeParseResponse").Error("Unexpected exception: " + e);
            }

            // A maxCount of zero or less means no limit. For example, 10 parsed suggestions with
            // maxCount 4 keep only the first 4.
            if (maxCount > 0 && ret.Count > maxCount)
            {
                ret = (ret.Take(maxCount)).ToList();
            }
            return ret;
        }
    }

    public class YouTubeRequest
    {
        //http://suggestqueries.google.com/complete/search?ds=yt&client=youtube&hjson=t&jsonp=window.yt.www.suggest.handleResponse&q=britney%20s
        static string url = "http://suggestqueries.google.com/complete/search?ds=yt&client=youtube&hjson=t&jsonp=window.yt.www.suggest.handleResponse&q={0}";
        private string BuildUrlRequest(string text)
        {
            // The search text is placed into the q parameter exactly as passed in.
            return string.Format(url, text);
        }

        public string GetResponse(string textToSearch)
        {
            string ret = string.Empty;
            HttpWebResponse response = null;
            StreamReader reader = null;
            try
            {

                // The Accept, Referer, language and user-agent headers make the request look like
                // one from a browser on the YouTube site.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(BuildUrlRequest(textToSearch));
                request.Accept = "application/javascript, */*;q=0.8";
                request.Referer = "http://www.youtube.com/";
                request.Headers.Add("Accept-Language", "en-US");
                request.UserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; WOW64; Trident/5.0)";

                response = request.GetResponse() as HttpWebResponse;
                reader = new StreamReader(response.GetResponseStream());
                ret = reader.ReadToEnd();
            }
            catch (WebException e)
            {
                // Closes the error response carried by the exception so its connection is
                // released.
                e.Response?.Close();
                Logger.Instance().WriteLog(LogLevels.Warn, "YouTubeRequest WEBexception:" + e.ToString());
            }
            catch (Exception e)
            {
                Logger.Instance().WriteLog(LogLevels.Warn, "YouTubeRequest exception:" + e.ToString());
            }
            finally
            {
                // Runs on success and failure alike. On failure ret is still empty, which
                // GetResults treats as no results.
                if (response != null) response.Close();
                if (reader != null) reader.Close();
            }

            return ret;
        }
    }

    public class YouTubeSearchProposal
    {
        public static List<string> GetResults(string text, int maxCount)
        {
            List<string> list = new List<string>();
            YouTubeRequest request = new YouTubeRequest();
            String responseFromServer = request.GetResponse(text);
            // An empty string means either a failed request or an empty body, and in both cases
            // parsing is skipped.
            if (!String.IsNullOrEmpty(responseFromServer))
            {
                //Parse answer
                YouTubeParseResponse parser = new YouTubeParseResponse();
                list = parser.Parse(responseFromServer, maxCount);
            }

            return list;
        }
    }
}
