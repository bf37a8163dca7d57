using System.Windows;
using DVDRip;

namespace IxroVex.Start
{
    /// <summary>
    /// The DVD wizard: the pages that the DVD ripper's data model shows, the disc's titles and
    /// streams with the selections (handed to the ripper by the data model), and the rip's progress.
    /// </summary>
    public partial class DVDRipWizard : Window
    {
        public DVDRipWizard(IDVDRipBusinessLogic ripper)
        {
            InitializeComponent();
            DataContext = ripper.DataModel;
        }

        private void Close_Click(object sender, RoutedEventArgs e) { Close(); }
    }
}
