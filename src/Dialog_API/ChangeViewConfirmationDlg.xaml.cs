/*
 * Confirmation window that asks whether to switch from one view to another, for either the Try or
 * the Reset reason. The constructor only stores the reason and the two views. The texts are filled
 * in on Loaded: it loads a shared resource dictionary, picks a label and a confirm-button caption
 * by reason, and puts the two views' display names into the label. Confirming sets DialogResult to
 * true, and the other button just closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ManagedInterfaces;
using BelsaTra.RSControls;
using BelsaTra.Utils;

namespace Dialog_API
{
	/// <summary>
	/// Interaction logic for ChangeViewConfirmationDlg.xaml
	/// </summary>
	public partial class ChangeViewConfirmationDlg : WPFWindow
	{
		public enum ChangeViewReason
		{
			Try,
			Reset,
		}
		
		public ChangeViewConfirmationDlg(
			ChangeViewReason reason,
			TormeraViewType oldView,  
			TormeraViewType newView)
		{
			InitializeComponent();
			
			this.oldView = oldView;
			this.newView = newView;
			this.reason = reason;
		}

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ResourceDictionary res = null;
            try
            {
                // If the load fails, the error is logged and res stays null. The label and the
                // button caption then stay empty.
                res = Application.LoadComponent(new Uri("IxroVex;component/DialogAPI/Dialogs/BuyNowResources.xaml", UriKind.Relative)) as ResourceDictionary;
            }
            catch (Exception ex)
            {
                Logger.Instance().DialogAPILog(LogLevels.llError, "Failed to load BuyNowResources.xaml! Error: " + ex.Message);
            }

            string label = "";
            string btn_confirm = "";
            
            switch (reason)
            {
                case ChangeViewReason.Try:
                    if (res != null)
                    {
                        if (res.Contains("ChangeViewConfirmation_testDrive_lbl")) label = res["ChangeViewConfirmation_testDrive_lbl"] as string;
                        if (res.Contains("ChangeViewConfirmation_testDrive_btn_confirm")) btn_confirm = res["ChangeViewConfirmation_testDrive_btn_confirm"] as string;
                    }
                    break;
                    
                case ChangeViewReason.Reset:
                    if (res != null)
                    {
                        if (res.Contains("ChangeViewConfirmation_stopTesting_lbl")) label = res["ChangeViewConfirmation_stopTesting_lbl"] as string;
                        if (res.Contains("ChangeViewConfirmation_stopTesting_btn_confirm")) btn_confirm = res["ChangeViewConfirmation_stopTesting_btn_confirm"] as string;
                    }
                    break;
            }
            
            // The label's {0} gets the old view's name and {1} the new one's. For example, Light
            // to Music gives "Tormera Light" and "Tormera Music".
            tbChangeViewInfo.Text = String.Format(label, 
                BuyNowConvert.ToString(oldView), 
                BuyNowConvert.ToString(newView));
            ChangeViewConfirmation_btn_confirm.Content = btn_confirm;
        }

        private void ChangeView_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult also closes a window shown with ShowDialog, and ShowDialog then
            // returns true.
            DialogResult = true;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false.
            Close();
        }


        private TormeraViewType oldView;
        private TormeraViewType newView;
        private ChangeViewReason reason;
    }
}
