/*
 * Keeps an application-wide, bindable list of timestamped text messages. A single lazily created
 * instance captures the SynchronizationContext that is current when it is first used. Log and
 * CopyToClipboard post their work to that context, so the collection is changed and the clipboard
 * read on that thread even when called from elsewhere. Each added or cleared entry raises a change
 * notice for LogCount so bound counters refresh.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.ComponentModel;
using System.Text;
using System.Windows;

namespace SelraNia
{
    /// <summary>
    /// Simple event log for the application.
    /// </summary>
    public sealed class EventLog : INotifyPropertyChanged
    {
        /// <summary>
        /// Represents a logged event.
        /// </summary>
        public class LogEntry
        {
            public DateTime Time { get; set; }
            public string LogString { get; set; }

            public LogEntry()
            {
                // setup for XmlSerializer
            }

            public LogEntry(DateTime timestamp, string logStr)
            {
                Time = timestamp;
                LogString = logStr;
            }
        }

        // singleton support
        private static readonly Lazy<EventLog> _instance =
                                    new Lazy<EventLog>(() => new EventLog());
        /// <summary>
        /// Captured once in the constructor from whichever thread first reads Instance; all posted
        /// work runs there.
        /// </summary>
        private readonly SynchronizationContext _syncContext;

        public static EventLog Instance => _instance.Value;

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        // Create a logging collection object
        private ObservableCollection<LogEntry> _logList =
            new ObservableCollection<LogEntry>();

        public ObservableCollection<LogEntry> LogList => _logList;

        public int LogCount => _logList.Count;

        private EventLog() {
            _syncContext = SynchronizationContext.Current;
        }

        /// <summary>
        /// Formats on the calling thread, then queues the add; e.g. Log("Port {0} open", "COM3")
        /// stores "Port COM3 open" with the local time of the call.
        /// </summary>
        public void Log(string format, params Object[] args)
        {
            // A message given without arguments is logged as it is, braces included.
            LogEntry le = new LogEntry(DateTime.Now, args.Length == 0 ? format : String.Format(format, args));
            _syncContext.Post(o => this.PostLogEntry(le), null);
        }

        private void PostLogEntry(LogEntry entry)
        {
            _logList.Add(entry);
            // ObservableCollection reports its own item changes but not through a LogCount
            // property, so the count is announced separately.
            NotifyPropertyChanged("LogCount");
        }

        /// <summary>
        /// Unlike Log, this runs directly on the caller's thread without posting.
        /// </summary>
        public void Clear()
        {
            _logList.Clear();
            NotifyPropertyChanged("LogCount");
        }

        public void CopyToClipboard()
        {
            _syncContext.Post(o => this.PostCopyToClipboard(), null);
        }

        private void PostCopyToClipboard()
        {
            // Each line reads short date, long time and message, separated by spaces and ended
            // with a newline.
            StringBuilder strBuilder = new StringBuilder();
            foreach (LogEntry le in _logList)
                strBuilder.AppendFormat("{0} {1} {2}{3}", le.Time.ToShortDateString(), le.Time.ToLongTimeString(), le.LogString, Environment.NewLine);

            Clipboard.SetText(strBuilder.ToString());
        }
    }
}
