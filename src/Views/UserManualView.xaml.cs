/*
 * Opens an XPS file read-only, shows its fixed document sequence in the window's viewer, and
 * closes the file when the window closes.
 */
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Xps.Packaging;

namespace SelraNia.Views
{
    public partial class UserManualView : Window
    {
        public UserManualView(string windowTitle, string userManualLocation)
        {
            InitializeComponent();
            Title = windowTitle;
            var doc = new XpsDocument(userManualLocation, System.IO.FileAccess.Read);
            // The document stays open while the viewer uses it, and is released only after the
            // window has closed.
            Closed += (sender, e) => doc.Close();
            this.docView.Document = doc.GetFixedDocumentSequence();
        }

        private void OnDocLoaded(object sender, RoutedEventArgs e)
        {
            // fit the document to viewers width
            this.docView.FitToWidth();
        }
    }
}
