using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SelraNia.Views
{
    /// <summary>
    /// Interaction logic for EventLogView.xaml
    /// </summary>
    public partial class EventLogView : UserControl
    {
        /// <summary>
        /// Widest measured text width so far, seeded at 20; the column is set to this plus 25 of
        /// padding.
        /// </summary>
        private double _currentColWidth = 20;
        /// <summary>
        /// Index of the last entry already measured, so each change measures only the entries added
        /// since; -1 means none yet.
        /// </summary>
        private int _lastResizeCheckIndex = -1;

        public EventLogView()
        {
            InitializeComponent();

            Log.CollectionChanged += OnLogCollectionChanged;
        }

        public ObservableCollection<EventLog.LogEntry> Log { get { return EventLog.Instance.LogList; } }

        private void OnLogCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //Scroll following the bottom of the listview as new entries are added as long
            //as the viewport is already scrolled to the bottom.
            if (lvEventLog.Items.Count > 0 && VisualTreeHelper.GetChildrenCount(lvEventLog) > 0)
            {
                Decorator decorator = (Decorator) VisualTreeHelper.GetChild(lvEventLog, 0);
                if (decorator != null)
                {
                    ScrollViewer scrollViewer = (ScrollViewer) decorator.Child;
                    if (scrollViewer != null)
                    {
                        // Exact equality holds only when the view sits at the very bottom; a user
                        // scrolled up keeps their position.
                        if ((scrollViewer.VerticalOffset + scrollViewer.ViewportHeight) == scrollViewer.ExtentHeight)
                        {
                            scrollViewer.ScrollToEnd();
                        }
                    }
                }
            }

            //Update the width of the data view columns, depending on
            //what the longest string being displayed is.
            CorrectColumnWidths();
        }

        /// <summary>
        /// Column width only grows while entries are appended; it shrinks only after the log drops
        /// to or below the measured index.
        /// </summary>
        public void CorrectColumnWidths()
        {
            double totalWidth;

            //When the user clears the log, reset the calculation variables
            if (Log.Count <= _lastResizeCheckIndex)
            {
                _lastResizeCheckIndex = -1;
                _currentColWidth = 20;
            }

            // Measures with the list's own font so the width matches what is drawn; the brush has
            // no effect on width.
            for (int i = (_lastResizeCheckIndex + 1); i < Log.Count; i++)
            {
                FormattedText formattedText = new FormattedText(Log[i].LogString,
                                                                System.Globalization.CultureInfo.CurrentUICulture,
                                                                FlowDirection.LeftToRight,
                                                                new Typeface(lvEventLog.FontFamily, lvEventLog.FontStyle,
                                                                    lvEventLog.FontWeight, lvEventLog.FontStretch),
                                                                lvEventLog.FontSize,
                                                                Brushes.Black);
                totalWidth = formattedText.Width;
                if (totalWidth > _currentColWidth)
                {
                    _currentColWidth = totalWidth;
                }

                _lastResizeCheckIndex = i;
            }

            GridView gridView = (GridView)lvEventLog.View;
            if(gridView != null)
            {
                // Assumes the GridView has at least two columns; index 1 holds the log text.
                gridView.Columns[1].Width = _currentColWidth + 25;
            }
        }

        private void mnuClear_Click(object sender, RoutedEventArgs e)
        {
            EventLog.Instance.Clear();
        }

        private void mnuCopy_Click(object sender, RoutedEventArgs e)
        {
            EventLog.Instance.CopyToClipboard();
        }
    }
}
