/*
 * Binding converter that, when the parameter is "TRY_BUTTON_CAPTION", fills the localized
 * try-button caption with the bound value; for any other parameter it returns the value's text.
 * The resource dictionary is loaded lazily into a static field and shared by every instance. A
 * failed load is swallowed and tried again on the next call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ManagedInterfaces;
using BelsaTra.RSControls;
using BelsaTra.Utils;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Globalization;
 
namespace Dialog_API
{
    class StringWithTranslatableFormatWithOneParameterConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Res == null)
            {
                try
                {
                    Res = Application.LoadComponent(new Uri("IxroVex;component/DialogAPI/Dialogs/BuyNowResources.xaml", UriKind.Relative)) as ResourceDictionary;
                }
                catch (Exception ) { }
            }

            string s = string.Empty;
            string val = string.Empty;
            if (value!= null)
            {
                val = value.ToString();
            }
            string parameterStr = parameter as string;

            string tryButtonTextWithTime = string.Empty;
            if (Res != null && Res.Contains("BuyNowDlg_Button_Try_Caption")) tryButtonTextWithTime = Res["BuyNowDlg_Button_Try_Caption"] as string;

            if (!string.IsNullOrEmpty(parameterStr) && parameterStr == "TRY_BUTTON_CAPTION")
            {
                // If the caption is missing or empty, the result is an empty string. Otherwise the
                // value fills {0}, so a value of 7 puts 7 in its place.
                if (string.IsNullOrEmpty(tryButtonTextWithTime)) s = ""; else s = string.Format(tryButtonTextWithTime, value);
            }
            else
            {
                // A null value gives an empty string here.
                s = val;
            }
           
             return s;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
       	    throw new NotSupportedException("StringWithTranslatableFormatWithOneParameterConverter ConvertBack not supported!");
        }
#endregion

        static ResourceDictionary Res = null;
    }
}
