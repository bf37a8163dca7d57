/*
 * Turns a delimited configuration string into the list of integer limits used by the limit config
 * classes.
 */
using AutoRip;
using System;
using System.Collections.Generic;

namespace IxroVex.AutoRipContext
{
    class ConfigParser
    {
        // SERVER helpers
        public static List<int> ParseConfigLimitsString(string configString)
        {
            List<int> limits = new List<int>();
            // remove all whitespace, tabs, commas,...
            char[] delims = new char[] { ' ', ',', '\t', '\n' };
            // Consecutive delimiters yield empty tokens, which the check below skips; e.g. "128,
            // 384,abc\t512" gives 128, 384, 512, keeping order and duplicates.
            Array toks = configString.Split(delims);
            foreach (string val in toks)
            {
                if (!string.IsNullOrEmpty(val))
                {
                    try
                    {
                        // Tokens that are not integers or overflow Int32 throw here and are
                        // dropped.
                        int limit = int.Parse(val);
                        limits.Add(limit);
                    }
                    catch (Exception)    // ignore all format errors
                    {
                    }
                }
            }
            return limits;
        }        
    }

}
