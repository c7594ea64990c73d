/*
 * Records traffic through ports as a bindable list of timestamped hex strings. Log copies each
 * packet and posts it with the time, port name and prefix into a dataflow ActionBlock. The block
 * converts the bytes to text on the thread pool and posts the finished entry to the
 * SynchronizationContext captured when the single instance was created. Entries are therefore
 * added to the list only on that context's thread, and each add raises a LogCount notice. Shutdown
 * stops the block from taking new items and cancels conversions not yet started.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.ComponentModel;
using System.Text;
using System.Windows;

namespace SelraNia
{
    /// <summary>
    /// Trace of the packets passing through the ports.
    /// </summary>
    public sealed class PortTrace : INotifyPropertyChanged
    {
        /// <summary>
        /// Represents a traced packet.
        /// </summary>
        public class TraceEntry
        {
            public DateTime Time { get; set; }
            public string PortName { get; set; }
            public string Prefix { get; set; }
            public string PacketString { get; set; }

            public TraceEntry()
            {
                // setup for XmlSerializer
            }

            public TraceEntry(DateTime timestamp, string portName, string prefix, string packet)
            {
                Time = timestamp;
                PortName = portName;
                Prefix = prefix;
                // A null packet is stored as an empty string, so copying prints empty brackets for
                // it.
                if (packet != null)
                    PacketString = packet;
                else
                    PacketString = string.Empty;
            }
        }

        // singleton support
        private static readonly Lazy<PortTrace> _instance =
                                    new Lazy<PortTrace>(() => new PortTrace());
        private readonly SynchronizationContext _syncContext;

        public static PortTrace Instance => _instance.Value;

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
        private ObservableCollection<TraceEntry> _logList =
            new ObservableCollection<TraceEntry>();
        /// <summary>
        /// Cancelled by Shutdown, so items still queued in the block are dropped instead of
        /// reaching the list.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        // Infrastructure:
        private readonly ActionBlock<Tuple<DateTime, string, string, byte[]>> _processor;

        public ObservableCollection<TraceEntry> LogList => _logList;

        public int LogCount => _logList.Count;

        private PortTrace() {
            _syncContext = SynchronizationContext.Current;
            _processor = new ActionBlock<Tuple<DateTime, string, string, byte[]>>(
                async tracedata =>
                {
                    var timestamp = tracedata.Item1;
                    var portname = tracedata.Item2;
                    var prefix = tracedata.Item3;
                    var packet = tracedata.Item4;
                    await Task.Run(() => {
                        try
                        {
                            // Checked per item, so work queued before Shutdown but not yet run
                            // adds nothing.
                            if (_cts.IsCancellationRequested)
                                return;

                            TraceEntry entry;
                            if (packet != null)
                            {
                                // Gives hyphenated hex; e.g. bytes 0x01, 0xAB become "01-AB".
                                var packetString = BitConverter.ToString(packet.ToArray());
                                entry = new TraceEntry(timestamp, portname, prefix, packetString);
                            }
                            else
                            {
                                entry = new TraceEntry(timestamp, portname, prefix, null);
                            }
                            // Only the conversion runs off the context's thread; the collection
                            // change is sent back to it.
                            _syncContext.Post(o => this.PostTraceEntry(entry), null);
                        }
                        catch (Exception)
                        {
                        }
                    });
                }
                );
        }

        /// <summary>
        /// Shutdown the ActionBlock; the returned task optionally waits for its completion
        /// </summary>
        public async Task Shutdown(bool waitForCompletion = false)
        {
            // Complete comes first so no new items are accepted. Cancel then makes items already
            // queued return early, and awaiting Completion waits for that drain.
            _processor.Complete();
            _cts.Cancel();
            if (waitForCompletion)
            {
                await _processor.Completion;
            }
        }

        public void Log(string portName, string prefix, byte[] packet)
        {
            // Cloning lets the caller reuse or change its buffer as soon as Log returns. The
            // timestamp is taken here, not when the entry is built.
            var tracedata = 
                (packet == null) ? 
                new Tuple<DateTime, string, string, byte[]>(DateTime.Now, portName, prefix, null) :
                new Tuple<DateTime, string, string, byte[]>(DateTime.Now, portName, prefix, (byte[])packet.Clone());

            // After Shutdown the block declines new items, so Post returns false and the packet is
            // not traced.
            _processor.Post(tracedata);
        }

        private void PostTraceEntry(TraceEntry entry)
        {
            _logList.Add(entry);
            NotifyPropertyChanged("LogCount");
        }

        public void Clear()
        {
            // Runs on the caller's thread rather than being posted like additions.
            _logList.Clear();
            NotifyPropertyChanged("LogCount");
        }

        public void CopyToClipboard()
        {
            _syncContext.Post(o => this.PostCopyToClipboard(), null);
        }

        private void PostCopyToClipboard()
        {
            StringBuilder strBuilder = new StringBuilder();
            foreach (TraceEntry tt in _logList)
                strBuilder.AppendFormat("{0:yyyy-MM-dd HH:mm:ss.ffff} {1}:{2}:[{3}]{4}",
                    tt.Time, tt.PortName, tt.Prefix, tt.PacketString, Environment.NewLine);

            Clipboard.SetText(strBuilder.ToString());
        }
    }
}
