/*
 * Builds a signed GET request URI that reports the active view, app version and user id. Values
 * are collected in a dictionary. getUri joins them into a query string and appends a checksum as
 * the last parameter. The checksum is an MD5 hex digest of that query string followed by two fixed
 * strings, which are hashed but never sent.
 */
using System.Security.Cryptography;
using System.Web;
using System.Text;
using System.Collections.Generic;
using System;

namespace IxroVex
{

    public class ActivateFeatureRequest
    {
        private Dictionary<string, string> urlParams = new Dictionary<string, string>();
        private static string UrlHashPasswordPart1 = "YOUR_URL_HASH_KEY";

        private static string BaseUrl = "http://ds2.example/codec_usage.php";


        public ActivateFeatureRequest(int activeView, string appVersion, string userId)
        {
            this.SetParam("view", activeView);
            this.SetParam("version", appVersion);
            this.SetParam("uid", userId);
        }

        public void SetParam(string key, object value)
        {
            // Setting an existing key replaces its value, and a null value becomes an empty string
            // through Convert.ToString.
            urlParams[key] = Convert.ToString(value);
        }

        public System.Uri getUri()
        {
            string url = BaseUrl + "?";
            foreach (string key in urlParams.Keys)
            {
                // Each pair ends with "&", so the hashed text has the fixed strings appended
                // directly after the final "&". The pairs follow the dictionary's enumeration
                // order.
                url += HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(urlParams[key]) + "&";
            }
            string hashUrl = url + UrlHashPasswordPart1 + "YOUR_URL_HASH_SUFFIX";
            url += "checksum=" + GetChecksum(hashUrl);

            return new System.Uri(url);
        }

        private string GetChecksum(string url)
        {
            MD5 md5 = MD5.Create();
            byte[] inputBytes = System.Text.Encoding.Default.GetBytes(url);
            byte[] hash = md5.ComputeHash(inputBytes);

            // step 2, convert byte array to hex string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // "x2" writes two lowercase hex digits per byte, so the 16-byte MD5 hash becomes a
                // 32-character string.
                sb.Append(hash[i].ToString("x2"));
            }

            return sb.ToString();
        }
    }

}
