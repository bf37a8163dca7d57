using jData.media;
using ManagedInterfaces;
using BelsaTra.Utils;
using System;
using System.Text.RegularExpressions;

namespace SearchMusic {
    public class CompilationGuiItem {

        /// <summary>
        /// Matches four digits, one separator of "-", space or "_", then two digits, such as
        /// "2015-03" or "2015 03".
        /// </summary>
        static Regex extractYearMonth = new Regex("\\d{4}[- _]\\d{2}");

        /// <summary>
        /// Extracts the year and month embeded in the name for compilations which have the format "YYYY-MM"
        /// Will return a DateTime with Year and Month from "YYYY-MM" and day equal to the 15th 
        /// This day is used for comparison (order). A movie ost of a new movie will have this day and the day of its release will be at the 23th!
        /// </summary>
        public static DateTime? ExtractYearMonthFromTitle(string CompilationName) {
            DateTime? result = null;

            string year = null, month = null;
            
            if(!string.IsNullOrEmpty(CompilationName)) {
                string mergedYearMonth = extractYearMonth.Match(CompilationName).Value;
                if(!string.IsNullOrEmpty(mergedYearMonth)) {
                    year = mergedYearMonth.Substring(0, 4);

                    if( !string.IsNullOrEmpty(year) ) {
                        mergedYearMonth = mergedYearMonth.Remove(0, 4);
                        month = mergedYearMonth.Replace(" ", "").Replace("-", "").Replace("_", "");
                    }
                }

                if(!string.IsNullOrEmpty(year) && !string.IsNullOrEmpty(month)) {
                    int monthNumber = 0, yearNumber = 0;

                    if(int.TryParse(year, out yearNumber) && int.TryParse(month, out monthNumber)
                        && yearNumber >= 1 && monthNumber >= 1 && monthNumber <= 12) {
                        result = new DateTime(yearNumber, monthNumber, 15);
                    }
                }
            }

            return result;
        }
                
    }
}
