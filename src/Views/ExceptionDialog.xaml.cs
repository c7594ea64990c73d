/*
 * Shows an exception's details in a window and lets the user copy them or start a support report
 * by mail. Setting Exception rebuilds the displayed text through UpdateErrorDescription. The
 * description is built recursively through the chain of inner exceptions, and IndentAllLines
 * indents each level. Submitting a report first copies the details to the clipboard. It then opens
 * a mailto link whose body is a template asking the user to paste them, along with the version and
 * an operating system name read through WMI.
 */
using System;
using System.Management;
using System.Text;
using System.Windows;
using System.Diagnostics;

namespace SelraNia.Views
{
    /// <summary>
    /// Interaction logic for ExceptionDialog.xaml
    /// </summary>
    public partial class ExceptionDialog : Window
    {
        private Exception _exception;

        public ExceptionDialog()
        {
            InitializeComponent();
            // Assigning through the property rather than the field also runs
            // UpdateErrorDescription, so the details text starts empty.
            Exception = null;
        }

        #region Public Properties

        public Exception Exception
        {
            get
            {
                return _exception;
            }
            set
            {
                _exception = value;
                UpdateErrorDescription();
            }
        }

        #endregion

        #region Member Functions

        protected void UpdateErrorDescription()
        {
            textBlockExceptionDetails.Text =
                _exception == null ?
                    string.Empty :
                    CreateExceptionTextDescription(_exception, indentLevel: 0);
        }

        public void SubmitReport()
        {
            AssemblyInfo appInfo = new AssemblyInfo();
            string strEmailSupport = "support@vendor.example";
            string subject = "BWConfig: Unhandled Exception Report";
            StringBuilder sbContent = new StringBuilder();
            sbContent.AppendLine("User name: [Please provide your name]");
            sbContent.AppendLine("Company: [Please provide your company]");
            sbContent.AppendFormat("Product: BWConfig (v{0})", appInfo.Version.ToString());
            sbContent.AppendLine();
            sbContent.AppendFormat("Operating system: {0} {1}", GetOSFriendlyName(), System.Environment.Is64BitOperatingSystem ? "x64" : "x86");
            sbContent.AppendLine();
            sbContent.AppendLine();
            sbContent.AppendLine("What were you doing when the error occurred?: ");
            sbContent.AppendLine();
            sbContent.AppendLine("Exception details:");
            sbContent.AppendLine();
            sbContent.AppendLine("[Please paste the exception details here]");
            // Only the body is percent-escaped with Uri.EscapeDataString, so its spaces and line
            // breaks reach the mail client intact.
            string url = string.Format("mailto:{0}?subject={1}&body={2}", strEmailSupport, subject, Uri.EscapeDataString(sbContent.ToString()));
            try
            {
                // The mailto URL is handed to the shell, which opens the default mail handler; any
                // exception here shows a message box instead of propagating.
                Process.Start(url);
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("Unable to launch the default mail client.  Please ensure you have a default mail application configured in Windows.", "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        protected string GetOSFriendlyName()
        {
            String result = string.Empty;
            // Only the first Caption returned by the query is used; if the collection is empty,
            // the empty string is returned.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem"))
            using (ManagementObjectCollection collection = searcher.Get())
            {
                foreach (ManagementBaseObject os in collection)
                {
                    result = os["Caption"].ToString();
                    break;
                }
            }
            return result;
        }


        /// <summary>
        /// Recursion stops when InnerException is null, which yields an empty string, so the last
        /// "Inner Exception:" heading is followed by a blank line. Indents compound because each
        /// enclosing call re-indents the whole text. From level 0, the first inner exception's
        /// lines get 4 spaces, and its own inner exception gets 8 plus 4, so 12.
        /// </summary>
        protected string CreateExceptionTextDescription(Exception ex, int indentLevel = 0)
        {
            if (ex == null)
                return string.Empty;

            StringBuilder strBuilder = new StringBuilder();

            // Type:
            strBuilder.AppendFormat("Exception Type: {0}", ex.GetType().ToString());
            strBuilder.AppendLine();

            // Message:
            strBuilder.AppendFormat("Message: \"{0}\"", ex.Message);
            strBuilder.AppendLine();

            // Stack Trace:
            strBuilder.AppendLine("Stack Trace:");
            strBuilder.AppendLine(ex.StackTrace);

            // Try to get the inner exception details:
            strBuilder.AppendLine("Inner Exception:");
            strBuilder.AppendLine(CreateExceptionTextDescription(ex.InnerException, indentLevel + 1));

            // Indent all the lines by the appropriate amount:
            return IndentAllLines(strBuilder.ToString(), indentLevel);
        }

        protected static string IndentAllLines(string input, int indentLevel)
        {
            string indent = "";
            for (int i = 0; i < indentLevel; i++)
                indent += "    ";
            // The indent is put before the first line and after every newline; TrimEnd(' ') drops
            // the indent left dangling after the final newline. Level 2 gives 8 spaces.
            return indent + input.Replace(Environment.NewLine, Environment.NewLine + indent).TrimEnd(' ');
        }

        #endregion

        #region User Interface Events

        private void SubmitReport_Click(object sender, RoutedEventArgs e)
        {
            // The details go to the clipboard before the mail opens, because the mail body only
            // asks the user to paste them.
            Clipboard.SetText(CreateExceptionTextDescription(_exception, indentLevel: 1));
            SubmitReport();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CopyDetails_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(CreateExceptionTextDescription(_exception, indentLevel: 1));
        }

        #endregion        
    }
}
