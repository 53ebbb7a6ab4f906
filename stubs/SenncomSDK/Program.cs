// Stands in for the headset vendor's SDK program: it listens on the loopback address, answers each
// request with its ack and passes every other message on to the other connections, so that a
// headset's events can be played in by connecting to its port. It ends when its last connection closes.
// Under Mono every program's process is named after the runtime, so it first runs itself again under
// a copy of the runtime named SenncomSDK: the back end looks for its SDK by that process name.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace SenncomSDK
{
    internal static class Program
    {
        private static readonly List<Socket> connections = new List<Socket>();

        private static TcpListener listener;

        private static int Main()
        {
            string runtime = Process.GetCurrentProcess().MainModule.FileName;
            if (Path.GetFileNameWithoutExtension(runtime) != "SenncomSDK")
            {
                return RunAsSenncomSDK(runtime);
            }

            listener = new TcpListener(IPAddress.Loopback, GetPort());
            listener.Start();
            try
            {
                while (true)
                {
                    Socket connection = listener.AcceptSocket();
                    lock (connections)
                    {
                        connections.Add(connection);
                    }

                    Send(connection, Message(new XElement("EvtSocketConnected", new XElement("ReturnCode", 0))));
                    new Thread(() => Serve(connection)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener stopped: the last connection closed.
                return 0;
            }
        }

        // Runs this program under a copy of the runtime named SenncomSDK, and ends with it
        private static int RunAsSenncomSDK(string runtime)
        {
            string copy = Path.Combine(Path.GetTempPath(), "SenncomSDK", "SenncomSDK");
            if (!File.Exists(copy))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(runtime, copy);
            }

            var startInfo = new ProcessStartInfo(copy, "\"" + typeof(Program).Assembly.Location + "\"") { UseShellExecute = false };
            using (Process process = Process.Start(startInfo))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        // PortNumber of <LocalApplicationData>/Fenlanix/SDKCore/config.dat, else 8001
        private static int GetPort()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Fenlanix", "SDKCore", "config.dat");
            try
            {
                return (int)XDocument.Load(path).Root.Element("PortNumber");
            }
            catch (Exception e) when (e is IOException || e is XmlException || e is ArgumentNullException || e is FormatException)
            {
                return 8001;
            }
        }

        private static void Serve(Socket connection)
        {
            var buffer = new byte[4096];
            try
            {
                int read;
                while ((read = connection.Receive(buffer)) > 0)
                {
                    foreach (string message in Regex.Split(Encoding.UTF8.GetString(buffer, 0, read), @"(?=<\?xml)").Where(text => text.Length > 0))
                    {
                        Console.WriteLine(message);
                        XElement ack = Ack(message);
                        if (ack != null)
                        {
                            Send(connection, Message(ack));
                        }
                        else
                        {
                            Socket[] others;
                            lock (connections)
                            {
                                others = connections.Where(other => other != connection).ToArray();
                            }

                            foreach (Socket other in others)
                            {
                                Send(other, message);
                            }
                        }
                    }
                }
            }
            catch (SocketException)
            {
            }

            connection.Close();
            lock (connections)
            {
                connections.Remove(connection);
                if (connections.Count == 0)
                {
                    listener.Stop();
                }
            }
        }

        // The ack of a request: its elements under the ack's name, with ReturnCode 0; null for any other message
        private static XElement Ack(string message)
        {
            XElement request;
            try
            {
                request = XElement.Parse(message);
            }
            catch (XmlException)
            {
                return null;
            }

            if (!request.Name.LocalName.StartsWith("Req", StringComparison.Ordinal))
            {
                return null;
            }

            return new XElement("Ack" + request.Name.LocalName.Substring(3), request.Elements(), new XElement("ReturnCode", 0));
        }

        private static string Message(XElement root)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + root.ToString(SaveOptions.DisableFormatting);
        }

        private static void Send(Socket connection, string message)
        {
            try
            {
                connection.Send(Encoding.UTF8.GetBytes(message));
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
            }
        }
    }
}
