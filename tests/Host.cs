// The host's part for the tests, as the example joins it: a plug-in whose events are queued, the
// plug-in's trace, and headset events played into the SDK stand-in over its port.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using HeadSet;
using HeadSets.Fenlanix;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Wraps one plug-in and queues each event it raises, so tests take the events in arrival
    /// order.
    /// </summary>
    public class Host
    {
        /// <summary>
        /// Milliseconds; used by Next, WaitForTrace and Play's read timeout.
        /// </summary>
        private const int Timeout = 10000;

        /// <summary>
        /// Static, so every Host and the fixture share one trace of everything written to standard
        /// error.
        /// </summary>
        private static readonly StringBuilder trace = new StringBuilder();
        private static readonly TextWriter traceWriter = TextWriter.Synchronized(new StringWriter(trace));

        private readonly BlockingCollection<HeadSetEvent> events = new BlockingCollection<HeadSetEvent>();

        static Host()
        {
            // The stub log writes to Console.Error, so redirecting it once, before any Host
            // exists, captures all plug-in trace lines.
            Console.SetError(traceWriter);
        }

        public Host()
        {
            // Events may be raised on other threads; BlockingCollection makes Add and TryTake
            // thread-safe.
            HeadSet.HeadSetEventOccurred += (sender, headSetEvent) => events.Add(headSetEvent);
        }

        public BellaTra HeadSet { get; } = new BellaTra();

        public HeadSetEvent Next()
        {
            // Fails the test when no event arrives within 10 seconds.
            Assert.True(events.TryTake(out HeadSetEvent headSetEvent, Timeout), "no event came");
            return headSetEvent;
        }

        /// <summary>
        /// Each of the count events gets its own 10-second wait.
        /// </summary>
        public HeadSetEvent[] Next(int count) => Enumerable.Range(0, count).Select(i => Next()).ToArray();

        public void AssertQuiet()
        {
            // Waits 1.5 seconds and fails on any event, which it also takes from the queue.
            Assert.False(events.TryTake(out HeadSetEvent headSetEvent, 1500), "unexpected " + headSetEvent);
        }

        // The plug-in's trace from the given length on
        public static string Trace(int since)
        {
            lock (traceWriter)
            {
                // Locking the synchronized writer keeps reads in step with writes; since must not
                // exceed the current length.
                return trace.ToString(since, trace.Length - since);
            }
        }

        public static int TraceLength
        {
            get
            {
                lock (traceWriter)
                {
                    return trace.Length;
                }
            }
        }

        public static void WaitForTrace(int since, string text)
        {
            // Polls every 100 ms, so it fails after about 100 tries when the text never appears
            // after since.
            for (int waited = 0; !Trace(since).Contains(text); waited += 100)
            {
                Assert.True(waited < Timeout, "the trace never showed " + text);
                Thread.Sleep(100);
            }
        }

        // The headset paths of the ReqActiveDeviceChanged that the plug-in sent
        public static string[] SentDevicePaths(int since)
        {
            // Singleline lets .*? cross line breaks and the lazy match stops at the first
            // HeadsetPath; only traced lines starting "xml:" followed by an XML declaration count.
            return Regex.Matches(Trace(since), @"xml:<\?xml[^>]*>\s*<ReqActiveDeviceChanged.*?<HeadsetPath>(.*?)</HeadsetPath>", RegexOptions.Singleline)
                .Cast<Match>().Select(match => match.Groups[1].Value).ToArray();
        }

        // Sends one message to the SDK stand-in, which passes it on to the plug-in; returns what came back
        // until the awaited text did
        public static string Play(string message, string awaited = null)
        {
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, 8001);
                NetworkStream stream = client.GetStream();
                byte[] bytes = Encoding.UTF8.GetBytes(message);
                stream.Write(bytes, 0, bytes.Length);

                var received = new StringBuilder();
                var buffer = new byte[4096];
                stream.ReadTimeout = Timeout;
                // With no awaited text the loop is skipped and an empty string returned right
                // after the write.
                while (awaited != null && !received.ToString().Contains(awaited))
                {
                    int read = stream.Read(buffer, 0, buffer.Length);
                    Assert.True(read > 0, "the SDK closed before " + awaited);
                    received.Append(Encoding.UTF8.GetString(buffer, 0, read));
                }

                return received.ToString();
            }
        }

        public static string Event(string name, string path, string more = "")
        {
            // Example: Event("EvtOffHook", p, "<IDForResponse>7</IDForResponse>") gives "<?xml
            // version="1.0"?><EvtOffHook><IDForResponse>7</IDForResponse><HeadsetPath>p</HeadsetPath></EvtOffHook>";
            // the path is inserted raw, so callers escape & themselves.
            return "<?xml version=\"1.0\"?><" + name + ">" + more + "<HeadsetPath>" + path + "</HeadsetPath></" + name + ">";
        }
    }

    // One plug-in, initialized with the device 1395/A0B1 chosen, shared by the tests
    public sealed class PlugIn : Host, IDisposable
    {
        /// <summary>
        /// Already XML-escaped; the two paths differ only in the pid, a0b1 against ffff.
        /// </summary>
        public const string DevicePath = @"\\?\hid#vid_1395&amp;pid_a0b1&amp;mi_03";
        public const string OtherDevicePath = @"\\?\hid#vid_1395&amp;pid_ffff&amp;mi_03";

        public PlugIn()
        {
            // Initializes, takes the first event, chooses the device and waits for its ack, so
            // every test starts with the device chosen and the queue empty.
            InitializeResult = HeadSet.Initialize();
            FirstEvent = Next();
            int since = TraceLength;
            HeadSet.DeviceChanged("1395", "A0B1");
            WaitForTrace(since, "Event = AckActiveDeviceChanged");
        }

        public int InitializeResult { get; }

        public HeadSetEvent FirstEvent { get; }

        public void Dispose()
        {
            // Runs once, after all tests of the class.
            HeadSet.Complete();
        }
    }
}
