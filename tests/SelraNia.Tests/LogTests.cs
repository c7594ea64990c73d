/*
 * Checks two log singletons and the bundled manuals. EventLog is expected to add each entry on the
 * thread its captured context posts to, and to keep messages passed without arguments unformatted.
 * PortTrace must turn packets into hex text and add nothing until its captured context runs the
 * post. Because both singletons capture SynchronizationContext.Current when first touched, each
 * test controls which context is current at that moment. The last test opens each XPS manual as a
 * package and follows its relationships down to every page's font.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace SelraNia.Tests
{
    public class LogTests
    {
        /// <summary>Keeps what is posted to it until the test runs it, as a UI thread would.</summary>
        private class QueueContext : SynchronizationContext
        {
            public BlockingCollection<Action> Posts { get; } = new BlockingCollection<Action>();
            /// <summary>
            /// The callback is only queued, so the test decides when it runs, as a UI dispatcher
            /// would.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => Posts.Add(() => d(state));
        }

        /// <summary>Runs log and waits for the entry holding expected to be added; returns it and the thread that added it.</summary>
        private static EventLog.LogEntry WaitForEntry(string expected, Action log, out int addedOn)
        {
            // SimulatedDevice's static constructor is the first to touch EventLog.Instance (TESTS.md);
            // its plain context runs posts on the thread pool.
            RuntimeHelpers.RunClassConstructor(typeof(SimulatedDevice).TypeHandle);
            var seen = new ManualResetEventSlim();
            int thread = 0;
            EventLog.LogEntry entry = null;
            // Only the entry with the expected text counts, since the shared EventLog may receive
            // entries from other tests at the same time.
            NotifyCollectionChangedEventHandler handler = (s, e) =>
            {
                // NewItems is null for change kinds such as a reset, which the handler ignores.
                var added = e.NewItems?.Cast<EventLog.LogEntry>().FirstOrDefault(le => le.LogString == expected);
                if (added != null)
                {
                    entry = added;
                    thread = Thread.CurrentThread.ManagedThreadId;
                    seen.Set();
                }
            };
            EventLog.Instance.LogList.CollectionChanged += handler;
            try
            {
                log();
                // The five-second limit makes a missing entry fail the test instead of hanging it.
                Assert.True(seen.Wait(5000));
            }
            finally
            {
                // Unsubscribing in finally keeps the handler from outliving the test on the shared
                // singleton.
                EventLog.Instance.LogList.CollectionChanged -= handler;
            }
            // Set happens before Wait returns, so the values the handler wrote are visible here.
            addedOn = thread;
            return entry;
        }

        [Fact]
        public void EventLogEntryIsPostedToTheCapturedContext()
        {
            // A unique id keeps this entry from matching any other logged text.
            string id = Guid.NewGuid().ToString();
            DateTime before = DateTime.Now;
            var entry = WaitForEntry("Saved workspace " + id + " to COM1.",
                () => EventLog.Instance.Log("Saved workspace {0} to {1}.", id, "COM1"), out int addedOn);
            // The entry must be added from a thread-pool post, never on the calling thread.
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, addedOn);
            // The timestamp must fall between the moment before logging and the moment after the
            // entry was seen.
            Assert.InRange(entry.Time, before, DateTime.Now);
        }

        [Fact]
        public void EventLogKeepsAMessageWithoutArgumentsAsGiven()
        {
            // WorkspaceManager hands in messages already formatted with the file path.
            string message = @"Workspace saved: C:\{old}\" + Guid.NewGuid() + ".bwnxg";
            WaitForEntry(message, () => EventLog.Instance.Log(message), out _);
        }

        [Fact]
        public void PortTraceTurnsPacketsIntoHexEntriesThroughTheContext()
        {
            // Nothing else in the tests touches PortTrace, so it captures this context.
            var context = new QueueContext();
            // The queue context is current only while Instance is first touched, so PortTrace
            // captures it. The previous context is then restored for the rest of the test.
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            var trace = PortTrace.Instance;
            SynchronizationContext.SetSynchronizationContext(previous);

            var packet = new byte[] { 0x01, 0xAB, 0xFF };
            trace.Log("COM3", "Req", packet);
            packet[0] = 0x99; // Log cloned it, so the caller may reuse its buffer
            trace.Log("COM3", "Open", null);

            // Only once the first post is run is the second one taken and run, keeping the entries
            // in order.
            Assert.True(context.Posts.TryTake(out Action first, 5000));
            Assert.Empty(trace.LogList); // nothing is added until the context runs the post
            first();
            Assert.True(context.Posts.TryTake(out Action second, 5000));
            second();

            // Bytes are written as upper-case hex pairs joined by dashes. A null packet yields an
            // empty string, leaving a trailing space after the prefix.
            Assert.Equal(new[] { "COM3 Req 01-AB-FF", "COM3 Open " },
                trace.LogList.Select(t => t.PortName + " " + t.Prefix + " " + t.PacketString));

            // Closing the program waits for the trace to stop.
            Assert.True(trace.Shutdown(true).Wait(5000));
        }

        /// <summary>
        /// File names of the manuals the workspaces open from Resources/XPS.
        /// </summary>
        private static readonly string[] Manuals =
        {
            "BW4031 Enet-J1939 User Manual.xps", "BW2031 RTU-J1939 User Manual.xps",
            "BW4030 Enet-DNet User Manual.xps", "Profinet To J1939 Next Gen BridgeWay User Manual.xps",
        };

        private static readonly XNamespace Xps = "http://schemas.microsoft.com/xps/2005/06";

        /// <summary>
        /// Resolves a relative Source against the referring part's URI and requires the target part
        /// to have the given content type.
        /// </summary>
        private static PackagePart Follow(PackagePart from, string source, string contentType)
        {
            var part = from.Package.GetPart(PackUriHelper.ResolvePartUri(from.Uri, new Uri(source, UriKind.Relative)));
            Assert.Equal(contentType, part.ContentType);
            return part;
        }

        [Fact]
        public void EachUserManualIsAFixedDocumentSequenceWithTextPages()
        {
            // The workspaces open BaseDirectory/Resources/XPS/<name>; the app's Resources are copied
            // next to the tests as well.
            foreach (string name in Manuals)
            {
                using (var package = Package.Open(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "XPS", name),
                    FileMode.Open, FileAccess.Read))
                {
                    // Exactly one fixed-representation relationship must exist at the package
                    // root; it points to the document sequence.
                    var start = package.GetRelationshipsByType("http://schemas.microsoft.com/xps/2005/06/fixedrepresentation").Single();
                    var seq = package.GetPart(PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), start.TargetUri));
                    Assert.Equal("application/vnd.ms-package.xps-fixeddocumentsequence+xml", seq.ContentType);
                    // Only the first DocumentReference is followed.
                    var docRef = XDocument.Load(seq.GetStream()).Root.Element(Xps + "DocumentReference");
                    var doc = Follow(seq, docRef.Attribute("Source").Value, "application/vnd.ms-package.xps-fixeddocument+xml");
                    foreach (var content in XDocument.Load(doc.GetStream()).Root.Elements(Xps + "PageContent"))
                    {
                        var page = Follow(doc, content.Attribute("Source").Value, "application/vnd.ms-package.xps-fixedpage+xml");
                        var glyphs = XDocument.Load(page.GetStream()).Root.Elements(Xps + "Glyphs").ToList();
                        Assert.NotEmpty(glyphs);
                        // Only the first glyph run's font is checked, and it must resolve to an
                        // OpenType part.
                        string font = glyphs[0].Attribute("FontUri").Value;
                        Follow(page, font, "application/vnd.ms-opentype");
                        // The font must also be listed as a required resource of the page. Both
                        // sides are resolved against the page URI before comparison, because
                        // relationship targets may be relative.
                        Assert.Contains(page.GetRelationshipsByType("http://schemas.microsoft.com/xps/2005/06/required-resource"),
                            r => PackUriHelper.ResolvePartUri(page.Uri, r.TargetUri) == PackUriHelper.ResolvePartUri(page.Uri, new Uri(font, UriKind.Relative)));
                    }
                }
            }
        }
    }
}
