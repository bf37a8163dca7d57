/*
 * Code-behind for a WPF Popup; its content comes from the XAML loaded by InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Dialog_API
{
    /// <summary>
    /// Interaktionslogik für InfoPopup.xaml
    /// </summary>
    public partial class InfoPopup : Popup
    {
        public InfoPopup()
        {
            InitializeComponent();
        }
    }
}
