/*
 * Shows the about window, whose close button handler closes it.
 */
using System.Windows;

namespace SelraNia.Views
{
    public partial class AboutView : Window
    {
        public AboutView()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
