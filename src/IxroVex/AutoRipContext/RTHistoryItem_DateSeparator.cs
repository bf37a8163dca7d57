using System;
using System.Globalization;
using ManagedInterfaces;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Represents a date separator between entries in the history list
    /// </summary>
    public class RTHistoryItem_DateSeparator : BindableObject
    {
        private string _date;

        /// <summary>
        /// Initializes an instance of the <see cref="RTHistoryItem_DateSeparator"/> class with a reference to a <see cref="DateTime"/> object
        /// </summary>
        /// <param name="date">Specifies the reference date of the separator</param>
        public RTHistoryItem_DateSeparator(DateTime date)
        {
            // The date is formatted with the short date pattern of the culture read when the class
            // was first used; later culture changes do not affect it.
            DateText = date.ToString(HistoryMonthDayPattern);
        }

        /// <summary>
        /// Gets or sets the displayed date string
        /// </summary>
        public string DateText {
            get { return _date; }
            set { SetAndNotify(ref _date, value, "DateText"); }
        }

        /// <summary>
        /// Gets the short date pattern of the current culture
        /// </summary>
        /// <returns></returns>
        private static String GetHistoryMonthDayPattern()
        {
            String shortDatePattern = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            return shortDatePattern;
        }

        /// <summary>
        /// Read once when the class is set up and cached for every later separator.
        /// </summary>
        private static string HistoryMonthDayPattern =  GetHistoryMonthDayPattern();
    }
}
