/*
 * Shows the shared PortTrace log in a list view, exposing it through the Log property. The window
 * subscribes to the log's change notifications when it is built. On each change it keeps the list
 * scrolled to the bottom if the user was already there, then widens the fourth column to fit the
 * longest packet text. Measuring is incremental: two fields keep the widest width seen and the
 * last entry measured. Menu handlers clear or copy the shared log.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Globalization;
using System.ComponentModel;

namespace SelraNia.Views
{
    public partial class PortTraceView : Window
    {
        /// <summary>
        /// Widest packet text measured so far; 20 is the starting minimum.
        /// </summary>
        double _currentColWidth = 20;
        /// <summary>
        /// Index of the last entry already measured; -1 means none, so measuring starts at entry 0.
        /// </summary>
        int _lastResizeCheckIndex = -1;

        public PortTraceView()
        {
            InitializeComponent();
            
            PortTrace.Instance.LogList.CollectionChanged += this.OnLogCollectionChanged;
        }

        public ObservableCollection<PortTrace.TraceEntry> Log
        {
            get
            {
                return PortTrace.Instance.LogList;
            }
        }

        private void OnLogCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (lvTraceLog.Items.Count > 0)
            {
                if (VisualTreeHelper.GetChildrenCount(lvTraceLog) > 0)
                {
                    Decorator border = VisualTreeHelper.GetChild(lvTraceLog, 0) as Decorator;
                    if (border != null)
                    {
                        ScrollViewer scroll = border.Child as ScrollViewer;
                        // Auto-scrolls only when offset plus viewport height equals the extent
                        // height, so a user who scrolled up to older entries stays where they are.
                        if (scroll != null && (scroll.VerticalOffset + scroll.ViewportHeight) == scroll.ExtentHeight)
                        {
                            scroll.ScrollToEnd();
                        }
                    }
                }
            }
            CorrectColumnWidths();
        }

        public void CorrectColumnWidths()
        {
            // A log that shrank to this index or below, for example after a clear, makes old
            // measurements stale. With index 9 and an empty log, 0 <= 9, so width and index reset.
            if (Log.Count <= _lastResizeCheckIndex)
            {
                _lastResizeCheckIndex = -1;
                _currentColWidth = 20;
            }

            // Measures only entries added since the last call, so each append costs one
            // measurement.
            for (int i = _lastResizeCheckIndex+1; i <  Log.Count; i++)
            {
                FormattedText formattedText = new FormattedText(Log[i].PacketString, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(lvTraceLog.FontFamily, lvTraceLog.FontStyle, lvTraceLog.FontWeight, lvTraceLog.FontStretch), lvTraceLog.FontSize, Brushes.Black);
                if (formattedText.Width > _currentColWidth)
                {
                    _currentColWidth = formattedText.Width;
                }
                _lastResizeCheckIndex = i;
            }
            GridView gView  = lvTraceLog.View as GridView;
            if (gView != null)
            {
                // Pads the fourth column by 25, so a widest text of 180 gives a column of 205.
                gView.Columns[3].Width = _currentColWidth + 25;
            }
        }

        private void mnuClear_Click(object sender, RoutedEventArgs e)
        {
            PortTrace.Instance.Clear();
        }

        private void mnuCopy_Click(object sender, RoutedEventArgs e)
        {
            PortTrace.Instance.CopyToClipboard();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing the window turns the trace view off in the workspace and stops following
            // the shared log.
            Models.WorkspaceManager.Instance.ViewTraceLog = false;
            // Removes the shared log's reference to this window's handler.
            PortTrace.Instance.LogList.CollectionChanged -= this.OnLogCollectionChanged;
            base.OnClosing(e);
        }
    }
}
