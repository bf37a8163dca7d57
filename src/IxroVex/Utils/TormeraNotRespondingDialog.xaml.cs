/*
 * Code-behind for a dialog window whose stop button handler sets DialogResult to true.
 */
using System.Windows;
using BelsaTra.RSControls;

namespace IxroVex.Utils {

public partial class TormeraNotRespondingDialog : WPFWindow
{
    public TormeraNotRespondingDialog()
    {
        this.InitializeComponent();
    }

    private void OnButtonStop(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

}

}
