/*
 * Holds one query setting that is either a named time period or a recentness value, and writes it
 * into request parameters under "timeperiod" or "recentness" depending on IsTimePeriod.
 */
using System;
using System.Globalization;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace IxroVex.TormeraServerAPI
{
    public class TimePeriodOrRecentness
    {
        public TimePeriodOrRecentness(bool isTimePeriod, string parameter)
        {
            IsTimePeriod = isTimePeriod;
            Parameter = parameter;
        }

        public bool IsTimePeriod { get; private set; }
        public string Parameter { get; private set; }

        public void addTimePeriod_OR_Recentness(Dictionary<string, object> parameters)
        {
            if (IsTimePeriod)
            {
                parameters["timeperiod"] = Parameter;
            }
            else
            {
                // A recentness value is sent as a number, parsed with the invariant culture so
                // "1.5" reads the same on any locale; text that does not parse, such as "abc",
                // adds no key at all.
                double number = 0;
                if (Double.TryParse(Parameter, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    parameters["recentness"] = number;
                }
            }
        }

        public void addTimePeriod_OR_Recentness(NameValueCollection parameters)
        {
            // Unlike the dictionary overload, the raw string goes in unparsed, and Add appends to
            // any value already under that key rather than replacing it.
            parameters.Add(IsTimePeriod ? "timeperiod" : "recentness", Parameter);
        }

        public void addRecentnessToParams(NameValueCollection parameters)
        {
            if (!IsTimePeriod)
            {
                parameters.Add("recentness", Parameter);
            }
        }

        public string getTimePeriodOrYearAll()
        {
            // Falls back to "year_all" both for recentness settings and for a time period whose
            // parameter is null or empty.
            return (IsTimePeriod && !string.IsNullOrEmpty(Parameter)) ? Parameter : "year_all";
        }
    }
}
