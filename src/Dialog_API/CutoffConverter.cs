/*
 * One-way converter that gives true only when the bound double is strictly greater than Cutoff.
 * With Cutoff 0.5, a value of 0.6 gives true and 0.5 gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dialog_API
{
	class CutoffConverter : IValueConverter
	{		
		public double Cutoff { get; set; }

		#region IValueConverter Members
		object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return (double)value > Cutoff;
		}
		
	    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		}
		#endregion
	}
}
