/*
 * Looks up country and coordinates from a geo-IP web service. Initialize fetches the JSON response
 * for a language, strips surrounding square brackets, deserializes it into a Location with
 * fastJSON and copies four fields into string properties. Each step yields null on failure, and
 * the properties then keep their empty-string defaults, so callers get empty values rather than an
 * exception.
 */
using System;
using System.IO;
using System.Net;
using fastJSON;

using jData;

namespace IxroVex.Utils
{
    public class GeoLocation
    {
        private static string DEFAULT_LANG = "en";

        //Geo IP API request URL
        private static string URL = "http://geoip.example/?v=0&format=json&response=city&lang=";

        public string CountryName { get; set;} 

        public string CountryCode { get; set;} 

        public string Latitude { get; set;}

        public string Longitude { get; set;}

        /// <summary>
        ///   Create a new Location instance.
        /// </summary>
        public GeoLocation()
        {
            CountryName = string.Empty;
            CountryCode = string.Empty;
            Latitude = string.Empty;
            Longitude = string.Empty;
        }

        private string GetLocationData(string lang)
        {
            string ret = null;
            HttpWebResponse res = null;
            StreamReader sr = null;
            try
            {
                // Null or empty falls back to "en"; the code is appended to the request's query
                // string.
                if (string.IsNullOrEmpty(lang)) lang = DEFAULT_LANG;

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(URL + lang);
                res = req.GetResponse() as HttpWebResponse;
                sr = new StreamReader(res.GetResponseStream());
                // Any exception on the way leaves ret null, which ParseLocatioData turns into a
                // null Location.
                ret = sr.ReadToEnd();
            }
            catch (Exception ex)
            {
                // Ignore; only an error response is closed
                (ex as WebException)?.Response?.Close();
            }
            finally
            {
                if (res != null) res.Close();
                if (sr != null) sr.Close();
            }

            return ret;
        }

        private Location ParseLocatioData(string o)
        {
            Location locObj;
            if (string.IsNullOrEmpty(o))
            {
                locObj = null;
            }
            else
            {
                try
                {
                    // Strips leading and trailing brackets, e.g. "[{...}]" becomes "{...}", so a
                    // reply wrapped as a one-element array deserializes as a single object.
                    o = o.Trim(new char[] {'['});
                    o = o.Trim(new char[] {']'});
                    locObj = (Location) JSON.Instance.ToObject(o, typeof (Location));
                }
                catch (Exception)
                {
                    locObj = null;
                }
            }

            return locObj;
        }

        public void Initialize(string lang)
        {
            // Only a supplied value is lowercased, e.g. "DE" becomes "de"; null or empty passes
            // through to the default.
            if (!string.IsNullOrEmpty(lang)) lang = lang.ToLower();

            Location locData = ParseLocatioData(GetLocationData(lang));
            if (locData != null)
            {
                CountryName = locData.country_name;
                CountryCode = locData.country_code;
                Latitude = locData.latitude;
                Longitude = locData.longitude;
            }
        }
    }
}
