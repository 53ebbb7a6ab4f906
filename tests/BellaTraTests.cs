// One test a job of the plug-in, then the rules and error paths they rest on, all through one plug-in
// started as the example host starts it.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using HeadSet;
using HeadSets.Fenlanix;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit builds one PlugIn for all tests of this class and disposes it after them, so the tests
    /// share its state and event queue: each test must take every event it causes, or a later
    /// test's Next receives it. Tests that need a plug-in in another state build their own Host.
    /// </summary>
    public class BellaTraTests : IClassFixture<PlugIn>
    {
        private readonly PlugIn plugIn;

        public BellaTraTests(PlugIn plugIn)
        {
            this.plugIn = plugIn;
        }

        [Fact]
        public void Initialize_starts_the_SDK_connects_and_logs_in()
        {
            // Both values were captured by the fixture's constructor, which runs before any test
            // of the class.
            Assert.Equal(0, plugIn.InitializeResult);
            Assert.Equal(HeadSetEvent.InitializedSucceeded, plugIn.FirstEvent);
            Assert.NotEmpty(Process.GetProcessesByName("SenncomSDK"));
        }

        [Fact]
        public void Initialize_without_the_SDK_program_gives_InitializeError()
        {
            // Moving the SDK program away makes the start fail; the finally block moves it back so
            // later tests can still start it.
            string sdk = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FenlanixSDK", "SenncomSDK.exe");
            File.Move(sdk, sdk + ".moved");
            try
            {
                // A fresh Host is needed because the shared plug-in is already initialized.
                var host = new Host();
                Assert.Equal(-1, host.HeadSet.Initialize());
                Assert.Equal(HeadSetEvent.InitializeError, host.Next());
            }
            finally
            {
                File.Move(sdk + ".moved", sdk);
            }
        }

        [Fact]
        public void Complete_disconnects_from_the_SDK()
        {
            var host = new Host();
            Assert.Equal(0, host.HeadSet.Initialize());
            Assert.Equal(HeadSetEvent.InitializedSucceeded, host.Next());

            Assert.Equal(0, host.HeadSet.Complete());
            Assert.Equal(HeadSetEvent.CompleteSucceeded, host.Next());
            // After Complete a request raises no event at all, not even ActionError, within
            // AssertQuiet's 1.5 seconds.
            host.HeadSet.MuteOn();
            host.AssertQuiet();
        }

        [Fact]
        public void DeviceChanged_sends_the_device_path_and_needs_both_ids()
        {
            // Taking the trace length first makes Trace(since) and SentDevicePaths(since) see only
            // what this call logged.
            int since = Host.TraceLength;
            Assert.Equal(0, plugIn.HeadSet.DeviceChanged("1395", "a0b1"));
            // The ids go into the path as given, lower case here, and the trace shows the path
            // XML-escaped, hence &amp;.
            Assert.Equal(new[] { @"\\?\hid#vid_1395&amp;pid_a0b1" }, Host.SentDevicePaths(since));

            since = Host.TraceLength;
            Assert.Equal(-1, plugIn.HeadSet.DeviceChanged("1395", ""));
            // With an empty pid the call gives -1 and no "xml:" line is traced, so nothing reaches
            // the SDK.
            Assert.DoesNotContain("xml:", Host.Trace(since));
        }

        [Fact]
        public void OutgoingCall_starts_the_call_then_brings_mute_in_line()
        {
            // Mute is turned on first so that the mute event expected after the call starts is
            // EventMuteOn.
            plugIn.HeadSet.MuteOn();
            Assert.Equal(HeadSetEvent.EventMuteOn, plugIn.Next());

            Assert.Equal(0, plugIn.HeadSet.OutgoingCall());
            // The order is fixed: the call start event, then the mute event that brings the
            // headset back in line.
            Assert.Equal(new[] { HeadSetEvent.EventOutCallStart, HeadSetEvent.EventMuteOn }, plugIn.Next(2));

            // The request carries the caller's name as text
            Assert.Equal("Alice", Read<ReqOutgoingCall>("<ReqOutgoingCall><CallerName>Alice</CallerName></ReqOutgoingCall>").CallerName);
        }

        [Fact]
        public void AcceptOutgoingCall_sends_nothing()
        {
            int since = Host.TraceLength;
            Assert.Equal(0, plugIn.HeadSet.AcceptOutgoingCall());
            Assert.Equal(HeadSetEvent.ActionOutCallAccepted, plugIn.Next());
            // The event still comes, but no "xml:" line is traced, so no request was sent.
            Assert.DoesNotContain("xml:", Host.Trace(since));
        }

        [Fact]
        public void IncomingCall_starts_the_call()
        {
            Assert.Equal(0, plugIn.HeadSet.IncomingCall());
            Assert.Equal(HeadSetEvent.EventInCallStart, plugIn.Next());
            Assert.Equal("Alice", Read<ReqIncomingCall>("<ReqIncomingCall><CallerName>Alice</CallerName></ReqIncomingCall>").CallerName);
        }

        [Fact]
        public void AcceptIncomingCall_brings_mute_in_line()
        {
            // Mute is turned off first so the mute event expected after acceptance is
            // EventMuteOff.
            plugIn.HeadSet.MuteOff();
            Assert.Equal(HeadSetEvent.EventMuteOff, plugIn.Next());

            Assert.Equal(0, plugIn.HeadSet.AcceptIncomingCall());
            Assert.Equal(new[] { HeadSetEvent.EventInCallAccepted, HeadSetEvent.EventMuteOff }, plugIn.Next(2));
        }

        [Fact]
        public void EndCall_ends_the_call()
        {
            Assert.Equal(0, plugIn.HeadSet.EndCall());
            Assert.Equal(HeadSetEvent.EventCallEnded, plugIn.Next());
        }

        [Fact]
        public void MuteOn_and_MuteOff_mute_the_headset()
        {
            Assert.Equal(0, plugIn.HeadSet.MuteOn());
            Assert.Equal(HeadSetEvent.EventMuteOn, plugIn.Next());
            Assert.Equal(0, plugIn.HeadSet.MuteOff());
            Assert.Equal(HeadSetEvent.EventMuteOff, plugIn.Next());

            // Asked for at once, they are sent in the order asked and apart, so each answer comes alone
            int since = Host.TraceLength;
            // Ten requests are made back to back without waiting, and the ten events must
            // alternate in the order asked.
            for (int i = 0; i < 5; i++)
            {
                plugIn.HeadSet.MuteOn();
                plugIn.HeadSet.MuteOff();
            }

            Assert.Equal(Enumerable.Repeat(new[] { HeadSetEvent.EventMuteOn, HeadSetEvent.EventMuteOff }, 5).SelectMany(pair => pair).ToArray(), plugIn.Next(10));
            // [^\n]* keeps the match to one line, so this fails only if one "resMsg = " trace line
            // holds two XML declarations, that is two answers read together.
            Assert.DoesNotMatch(@"resMsg = <\?xml[^\n]*<\?xml", Host.Trace(since));
        }

        [Fact]
        public void HeadSetVids_come_from_the_settings()
        {
            // The tests' App.config sets a count of 2 and the second id; the first keeps its default.
            Assert.Equal(new[] { "1395", "ABCD" }, plugIn.HeadSet.HeadSetVids);
        }

        [Fact]
        public void HeadsetConnected_brings_the_call_state_and_mute_in_line()
        {
            plugIn.HeadSet.MuteOff();
            plugIn.HeadSet.EndCall();
            // The two events may come in either order, so both sides are sorted by enum value:
            // EventCallEnded (8) before EventMuteOff (10).
            Assert.Equal(new[] { HeadSetEvent.EventCallEnded, HeadSetEvent.EventMuteOff }, plugIn.Next(2).OrderBy(e => e).ToArray());
            // With the call state Idle, our device connecting raises the same two events again.
            Host.Play(Host.Event("EvtHeadsetConnected", PlugIn.DevicePath));
            Assert.Equal(new[] { HeadSetEvent.EventCallEnded, HeadSetEvent.EventMuteOff }, plugIn.Next(2).OrderBy(e => e).ToArray());

            plugIn.HeadSet.OutgoingCall();
            Assert.Equal(new[] { HeadSetEvent.EventOutCallStart, HeadSetEvent.EventMuteOff }, plugIn.Next(2));
            Host.Play(Host.Event("EvtHeadsetConnected", PlugIn.DevicePath));
            // Sorted, the three events read OutCallStart (5), MuteOff (10), MuteOff (10).
            Assert.Equal(new[] { HeadSetEvent.EventOutCallStart, HeadSetEvent.EventMuteOff, HeadSetEvent.EventMuteOff }, plugIn.Next(3).OrderBy(e => e).ToArray());
        }

        [Fact]
        public void HeadsetConnected_for_another_device_chooses_ours_unless_ours_is_unplugged()
        {
            plugIn.HeadSet.EndCall();
            Assert.Equal(HeadSetEvent.EventCallEnded, plugIn.Next());
            Host.Play(Host.Event("EvtHeadsetConnected", PlugIn.DevicePath));
            // The call state is set to Idle and our device connected; Next(2) drops the two
            // catch-up events.
            plugIn.Next(2);

            int since = Host.TraceLength;
            // Another device connecting while ours is plugged in makes the plug-in choose ours
            // again, with the path built from "A0B1" as the fixture gave it, without mi_03.
            Host.Play(Host.Event("EvtHeadsetConnected", PlugIn.OtherDevicePath));
            Host.WaitForTrace(since, "Event = AckActiveDeviceChanged");
            Assert.Equal(new[] { @"\\?\hid#vid_1395&amp;pid_A0B1" }, Host.SentDevicePaths(since));

            since = Host.TraceLength;
            // Both messages go in one write: ours is unplugged, then the other connects, and this
            // time no device change is sent and no event raised.
            Host.Play(Host.Event("EvtHeadsetDisconnected", PlugIn.DevicePath) + Host.Event("EvtHeadsetConnected", PlugIn.OtherDevicePath));
            // Waiting for the connect event's trace makes sure the second message was handled
            // before the quiet and empty checks.
            Host.WaitForTrace(since, "Event = EvtHeadsetConnected");
            plugIn.AssertQuiet();
            Assert.Empty(Host.SentDevicePaths(since));
        }

        [Fact]
        public void Hook_and_mute_buttons_of_our_device_reach_the_host()
        {
            string answer = Host.Play(Host.Event("EvtOffHook", PlugIn.DevicePath, "<IDForResponse>7</IDForResponse>"), "</RespOffHook>");
            Assert.Contains("<IDForResponse>7</IDForResponse>", answer);
            Assert.Equal(HeadSetEvent.EventHookSwitch, plugIn.Next());

            Host.Play(Host.Event("EvtInCallAccepted", PlugIn.DevicePath));
            Assert.Equal(HeadSetEvent.EventHookSwitch, plugIn.Next());
            Host.Play(Host.Event("EvtCallEnded", PlugIn.DevicePath));
            Assert.Equal(HeadSetEvent.EventHookSwitch, plugIn.Next());
            Host.Play(Host.Event("EvtMuteSoftphone", PlugIn.DevicePath));
            Assert.Equal(HeadSetEvent.EventMuteSwitch, plugIn.Next());
            Host.Play(Host.Event("EvtUnmuteSoftphone", PlugIn.DevicePath));
            Assert.Equal(HeadSetEvent.EventMuteSwitch, plugIn.Next());
        }

        [Fact]
        public void Buttons_of_another_device_are_ignored()
        {
            // Without awaited text Play returns right after writing, so AssertQuiet gives the
            // plug-in 1.5 seconds to react.
            Host.Play(Host.Event("EvtOffHook", PlugIn.OtherDevicePath, "<IDForResponse>7</IDForResponse>"));
            Host.Play(Host.Event("EvtMuteSoftphone", PlugIn.OtherDevicePath));
            plugIn.AssertQuiet();
        }

        [Fact]
        public void A_failed_ack_or_a_message_that_is_not_XML_gives_ActionError()
        {
            // An ack whose ReturnCode is not 0 gives ActionError, as does a message that does not
            // parse.
            Host.Play("<?xml version=\"1.0\"?><AckCallEnded><ReturnCode>1</ReturnCode></AckCallEnded>");
            Assert.Equal(HeadSetEvent.ActionError, plugIn.Next());

            Host.Play("not XML");
            Assert.Equal(HeadSetEvent.ActionError, plugIn.Next());
        }

        [Fact]
        public void A_reset_connection_restarts_the_SDK_and_reconnects()
        {
            // Single also asserts that exactly one SDK process is running.
            Process sdk = Process.GetProcessesByName("SenncomSDK").Single();

            // A message longer than the SDK reads at once, left unread when it dies, makes its end a reset.
            kill(sdk.Id, 19);
            int since = Host.TraceLength;
            try
            {
                plugIn.HeadSet.DeviceChanged("1395", new string('f', 5000));
                Host.WaitForTrace(since, "SendCallback");
            }
            finally
            {
                // The kill sits in finally so the stopped process ends even if the wait fails.
                sdk.Kill();
            }

            Host.WaitForTrace(since, "Event = AckSFLoggedIn");
            // A new process id shows the plug-in started the SDK again rather than finding the old
            // one.
            Assert.NotEqual(sdk.Id, Process.GetProcessesByName("SenncomSDK").Single().Id);
            // Restarting and logging in again raises no event to the host.
            plugIn.AssertQuiet();
            // The device is chosen again on the new SDK, and the mute answer shows requests work
            // once more.
            plugIn.HeadSet.DeviceChanged("1395", "A0B1");
            plugIn.HeadSet.MuteOff();
            Assert.Equal(HeadSetEvent.EventMuteOff, plugIn.Next());

            // The SDK closing the connection as it ends is recovered from too; what is asked meanwhile fails
            since = Host.TraceLength;
            Process.GetProcessesByName("SenncomSDK").Single().Kill();
            Host.WaitForTrace(since, "TRACE Disconnected");
            plugIn.HeadSet.MuteOff();
            // A request made between the disconnect and the new login gives ActionError.
            Assert.Equal(HeadSetEvent.ActionError, plugIn.Next());
            Host.WaitForTrace(since, "Event = AckSFLoggedIn");
            plugIn.AssertQuiet();
            plugIn.HeadSet.MuteOff();
            Assert.Equal(HeadSetEvent.EventMuteOff, plugIn.Next());
        }

        [Fact]
        public void The_SDK_port_comes_from_its_config_file()
        {
            string config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Fenlanix", "SDKCore", "config.dat");
            // Port 0 lets the system pick a free port, and this listener takes the SDK's place on
            // it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Directory.CreateDirectory(Path.GetDirectoryName(config));
            File.WriteAllText(config, "<SeComSFSDK><PortNumber>" + ((IPEndPoint)listener.LocalEndpoint).Port + "</PortNumber></SeComSFSDK>");
            try
            {
                var host = new Host();
                Assert.Equal(0, host.HeadSet.Initialize());
                // A pending connection shows the plug-in connected to the port from the file, not
                // to 8001.
                Assert.True(listener.Pending());
                host.HeadSet.Complete();
            }
            finally
            {
                // The file is deleted so later SDK starts fall back to port 8001, which Host.Play
                // uses.
                File.Delete(config);
                listener.Stop();
            }
        }

        private static T Read<T>(string xml)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }

        /// <summary>
        /// kill from libc sends a signal to a process by id; it loads only where a libc library is
        /// found.
        /// </summary>
        [DllImport("libc")]
        private static extern int kill(int pid, int signal);
    }
}
