/*
 * Supplies unit labels through one shared instance and formats megabyte amounts and minute counts
 * as short text. The constructor sets default labels, and the init methods replace a label only
 * when given a non-empty string, so a partial translation keeps the rest.
 */
using ManagedInterfaces;
using System;


namespace IxroVex
{
    public class TranslatableStrings
    {
        public static TranslatableStrings Instance { get; private set; }

        static TranslatableStrings()
        {
            // create instance of native singleton to be able to use proxy in presentation layer
            Instance = new TranslatableStrings();
        }

        private TranslatableStrings()
        {
            Kilobytes = "KB";
            Megabytes = "MB";
            Gigabytes = "GB";
            Minutes = "min";
            Hours = "h";
        }

        #region Format amount
        public string Kilobytes { get; private set; }
        public string Megabytes { get; private set; }
        public string Gigabytes { get; private set; }
        public void initDataAmountStrings( string kb, string mb, string gb )
        {
            if ( !String.IsNullOrEmpty( kb ) ) Kilobytes = kb;
            if ( !String.IsNullOrEmpty( mb ) ) Megabytes = mb;
            if ( !String.IsNullOrEmpty( gb ) ) Gigabytes = gb;
        }

        public string getFormattedAmountLimit( int megabytes, bool use1024or1000 )
        {
            double limit = use1024or1000 ? 1024 : 1000;

            // Below the limit, the whole number is printed with the megabyte label. From the limit
            // up, it is divided by the double limit so the fraction survives, then printed with at
            // most one decimal in the current culture's format. Example: 1536 with 1024 gives 1.5
            // GB; with 1000 it gives 1.536, shown as 1.5 GB; 500 gives 500 MB.
            return (megabytes < limit) ? megabytes.ToString( "# " ) + Megabytes : (megabytes / limit).ToString( "#.# " ) + Gigabytes;
        }
        #endregion

        #region Format timespan
        public string Minutes { get; private set; }
        public string Hours { get; private set; }
        public void initTimeSpanFormatStrings( string minutes, string hours )
        {
            if ( !String.IsNullOrEmpty( minutes ) ) Minutes = minutes;
            if ( !String.IsNullOrEmpty( hours ) ) Hours = hours;
        }

        public string getFormattedTimeSpan( int minutes )
        {
            double limit = 60;

            // Same scheme with a limit of 60: 45 gives 45 min, 90 gives 1.5 h, and 120 gives 2 h
            // because the format drops a zero fraction.
            return (minutes < limit) ? minutes.ToString( "# " ) + Minutes : (minutes / limit).ToString( "#.# " ) + Hours;
        }
        #endregion
    }
}
