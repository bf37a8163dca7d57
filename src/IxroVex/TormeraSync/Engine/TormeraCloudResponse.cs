/*
 * Parses a server reply into a dictionary and exposes its modified time, its list of success ids
 * and an error flag. Reading Modified or Success caches the value and removes that key, so later
 * reads return the cached result. Error tests for an empty dictionary, so it can turn true once
 * both keys have been consumed; read Error before the other two.
 */
using System;
using System.Collections.Generic;

using System.Collections;
using System.Globalization;

namespace IxroVex.TormeraSync.Engine
{
    public class TormeraCloudResponse
    {
        private Dictionary<String, Object> response = new Dictionary<string, object>();
        private double modified = Double.NaN;
        private List<String> success = new List<string>();

        public TormeraCloudResponse(String jsonString)
        {
            // Text that does not parse to a JSON object leaves the empty dictionary in place, and
            // Error then reports true.
            Dictionary<String, Object> res = fastJSON.JSON.Instance.Parse(jsonString) as Dictionary<String, Object>;
            if (res != null)
            {
                this.response = res;
            }
        }

        public double Modified
        {
            get
            {
                if (this.response.ContainsKey("modified"))
                {
                    try
                    {
                        // The value must be a JSON string; a number gives a null string, Parse
                        // throws, the catch swallows it and Modified stays NaN.
                        this.modified = double.Parse(this.response["modified"] as String, CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    { 
                    }
                    this.response.Remove("modified");
                }
                return modified;
            }
        }

        public List<String> Success
        {
            get
            {
                if (this.response.ContainsKey("success"))
                {
                    try
                    {
                        // Expects an array of strings; any other shape throws inside the loop and
                        // is ignored, keeping only the strings added before the failure.
                        foreach (String s in (this.response["success"] as ArrayList))
                        {
                            this.success.Add(s);
                        }
                    }
                    catch (Exception)
                    { 
                    }
                    this.response.Remove("success");
                }
                return success;
            }
        }

        public Boolean Error
        {
            get
            {
                return this.response.Count == 0;
            }
        }
    }
}
