/*
 * Keeps a TCP client connection to a server on the loopback address and exchanges UTF-8 text with
 * it. Initialize stores the settings and creates the socket, then ConnectRetry connects it over
 * several attempts. Receive starts a read loop that ReceiveCallback rearms after each read,
 * handing each decoded chunk to DataReceived. Send queues each message on an exclusive scheduler,
 * waits for SendCallback through the sendComplete event and reports failures through SendErrored.
 * DisConnect sets the Complete flag and clears the Socket property, which the callbacks check so
 * that a local close ends the read loop without raising Disconnected.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using HeadSet.Log;

namespace HeadSets.Fenlanix
{
    internal class SocketLib
    {
        /// <summary>
        /// Result of one connect attempt; ConnectRetry stops on NORMAL and pauses an extra
        /// ConnectTimeout after any result other than TIMEOUT.
        /// </summary>
        private enum ConnectError
        {
            NORMAL = 0,
            /// <summary>
            /// Returned when the connect wait ended but the socket still reports that it is not
            /// connected.
            /// </summary>
            CONNECTING = 1,
            ERROR = -1,
            /// <summary>
            /// The callback did not signal within ConnectTimeout milliseconds; a failed EndConnect
            /// also ends here, because the callback sets the event only on success.
            /// </summary>
            TIMEOUT = -2,
        };
        private const int BufferSize = 4096;
        /// <summary>
        /// Milliseconds ConnectRetry sleeps before every attempt, the first included.
        /// </summary>
        private const int ConnectInterval = 2000;
        private const int SendInterval = 50;

        /// <summary>
        /// One receive buffer shared by every read; each callback decodes its bytes before the next
        /// read starts into it, so one DataReceived call carries at most 4096 bytes.
        /// </summary>
        private readonly byte[] Buffer = new byte[BufferSize];

        /// <summary>
        /// Set by ConnectCallback only after EndConnect succeeds; Connect resets it before each
        /// BeginConnect and waits on it.
        /// </summary>
        private readonly ManualResetEvent connectComplete = new ManualResetEvent(false);
        /// <summary>
        /// Set by SendCallback whether the send succeeded or failed.
        /// </summary>
        private readonly ManualResetEvent sendComplete = new ManualResetEvent(false);
        // Runs this instance's sends one at a time, in the order they were asked for
        private readonly TaskFactory sendTasks = new TaskFactory(new ConcurrentExclusiveSchedulerPair().ExclusiveScheduler);

        /// <summary>
        /// Raised on the receive callback thread with the text of one read, trailing newlines
        /// removed.
        /// </summary>
        public EventHandler<string> DataReceived;
        public EventHandler Disconnected;
        public EventHandler SendErrored;

        private IPEndPoint ServerIPEndPoint { get; set; }
        private Socket Socket { get; set; }
        private int Port;
        private int ConnectRetryCnt;
        /// <summary>
        /// Milliseconds for each connect wait, also used as the extra pause after a non-timeout
        /// failure.
        /// </summary>
        private int ConnectTimeout;
        /// <summary>
        /// Milliseconds each queued send waits for SendCallback before raising SendErrored.
        /// </summary>
        private int SendTimeout;
        /// <summary>
        /// Set by DisConnect and cleared by Initialize; while true, a closed or failed read does
        /// not raise Disconnected.
        /// </summary>
        private bool Complete;

        public SocketLib()
        {

        }

        /// <summary>
        /// The finalizer closes the socket as well; after an earlier DisConnect it finds Socket
        /// null and only sets Complete.
        /// </summary>
        ~SocketLib()
        {
            DisConnect();
        }

        /// <summary>
        /// Must run before ConnectRetry, Receive or Send, which all use the Socket property it
        /// creates. The timeouts are milliseconds, as WaitOne and Thread.Sleep take them.
        /// </summary>
        public bool Initialize(int port, int connectRetryCnt, int connectTimeout, int sendTimeout)
        {
            Logging.WriteTrace(BellaTra.Tag, "Initialize");

            this.Port = port;
            this.ConnectRetryCnt = connectRetryCnt;
            this.ConnectTimeout = connectTimeout;
            this.SendTimeout = sendTimeout;
            // Clears the flag left by a previous DisConnect, so the read loop reports lost
            // connections again.
            this.Complete = false;

            //IPエンドポイントを設定
            this.ServerIPEndPoint = new IPEndPoint(IPAddress.Loopback, this.Port);
            if (this.ServerIPEndPoint == null)
            {
                Logging.WriteError(BellaTra.Tag, (int)ErrorCode.FenlanixInitializingSdkError, "ServerIPEndPoint is null");
                return false;
            }

            // ソケット準備
            this.Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            if (this.Socket == null)
            {
                Logging.WriteError(BellaTra.Tag, (int)ErrorCode.FenlanixInitializingSdkError, "Socket is null");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Makes up to ConnectRetryCnt attempts and returns whether the socket ended up connected;
        /// a count of zero makes no attempt. For example, with three attempts and ConnectTimeout
        /// 1000, three timeouts take about 3 × (2000 + 1000) = 9000 ms.
        /// </summary>
        public bool ConnectRetry()
        {
            Logging.WriteTrace(BellaTra.Tag, "ConnectRetry");

            // 接続
            for (int retryCnt = 0; retryCnt < this.ConnectRetryCnt; retryCnt++)
            {
                Logging.WriteTrace(BellaTra.Tag, "ConnectRetryCnt:" + retryCnt.ToString(CultureInfo.InvariantCulture));

                Thread.Sleep(ConnectInterval);

                ConnectError ret = this.Connect();
                if (ret == ConnectError.NORMAL)
                {
                    Logging.WriteTrace(BellaTra.Tag, "Connect:OK");
                    break;
                }

                // しばらくスリープして、リトライ
                if (ret != ConnectError.TIMEOUT)
                {
                    // A timed-out attempt already waited ConnectTimeout inside Connect, so only
                    // other failures pause here before the next try.
                    Thread.Sleep(this.ConnectTimeout);
                }
            }

            return this.Socket.Connected;
        }

        /// <summary>
        /// Blocks the caller until ConnectCallback signals or ConnectTimeout passes; a socket that
        /// is already connected returns NORMAL without a new attempt.
        /// </summary>
        private ConnectError Connect()
        {
            Logging.WriteTrace(BellaTra.Tag, "Connect");

            // ソケット通信準備
            try
            {
                if (this.Socket == null)
                {
                    Logging.WriteError(BellaTra.Tag, (int)ErrorCode.FenlanixCreatingSockError, "Socket is Null");
                    return ConnectError.ERROR;
                }

                if (this.Socket.Connected)
                {
                    return ConnectError.NORMAL;
                }

                // 接続
                connectComplete.Reset();
                this.Socket.BeginConnect(this.ServerIPEndPoint, ConnectCallback, this.Socket);
                if (!connectComplete.WaitOne(this.ConnectTimeout))
                {
                    Logging.WriteTrace(BellaTra.Tag, "Connect:Timeout");
                    return ConnectError.TIMEOUT;
                }
            }
            catch (Exception e)
            {
                Logging.WriteTrace(BellaTra.Tag, e.Message);
                return ConnectError.ERROR;
            }

            if (this.Socket.Connected)
            {
                return ConnectError.NORMAL;
            }

            return ConnectError.CONNECTING;
        }

        public bool IsConnected()
        {
            Logging.WriteTrace(BellaTra.Tag, "IsConnected");

            if (this.Socket == null)
            {
                return false;
            }

            return this.Socket.Connected;
        }

        /// <summary>
        /// Runs on a thread-pool thread when the connect finishes; a failure is only logged and
        /// leaves the event unset, so Connect waits out its full timeout.
        /// </summary>
        private void ConnectCallback(IAsyncResult asyncResult)
        {
            Logging.WriteTrace(BellaTra.Tag, "ConnectCallback");

            // Connect終了処理へ
            try
            {
                Socket sock = (Socket)asyncResult.AsyncState;
                sock.EndConnect(asyncResult);

                connectComplete.Set();
            }
            catch (Exception e)
            {
                Logging.WriteError(BellaTra.Tag, (int)ErrorCode.FenlanixCreatingSockError, e.Message);
            }
        }

        /// <summary>
        /// Starts the read loop that ReceiveCallback keeps going. Returns true also when the socket
        /// is not connected and no read was started, and false when starting throws, as when Socket
        /// is null.
        /// </summary>
        public bool Receive()
        {
            Logging.WriteTrace(BellaTra.Tag, "Receive");

            try
            {
                if (this.Socket.Connected)
                {
                    // 受信受付
                    Socket.BeginReceive(this.Buffer, 0, this.Buffer.Length, 0, new AsyncCallback(this.ReceiveCallback), this.Socket);
                    Logging.WriteTrace(BellaTra.Tag, "BeginReceive Complete");
                }
            }
            catch (Exception e)
            {
                Logging.WriteError(BellaTra.Tag, (int)ErrorCode.FenlanixCreatingSockError, e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes the socket out of the Socket property before closing it, so callbacks that run
        /// during or after the close see null and stop; Shutdown is called only on a connected
        /// socket.
        /// </summary>
        public bool DisConnect()
        {
            Logging.WriteTrace(BellaTra.Tag, "DisConnect");

            try
            {
                Complete = true;

                // ソケットを閉じる
                Socket lsock = this.Socket;
                this.Socket = null;
                if (lsock != null)
                {
                    if (lsock.Connected)
                    {
                        lsock.Shutdown(SocketShutdown.Both);
                    }
                    lsock.Dispose();
                }
            }
            catch (Exception e)
            {
                Logging.WriteError(BellaTra.Tag, (int)ErrorCode.FenlanixCreatingSockError, e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// If the queued task runs while Socket is null, the message is dropped without raising
        /// SendErrored.
        /// </summary>
        public void Send(string message)
        {
            Logging.WriteTrace(BellaTra.Tag, "Send");

            try
            {
                // Sending runs on the thread pool, one message after another, and Send returns at
                // once. The catch below sees only failures to start the task, not errors inside it.
                sendTasks.StartNew(() =>
                {
                    // ソケット準備
                    if (this.Socket != null)
                    {
                        var encoding = new UTF8Encoding();
                        Byte[] sendBytes = encoding.GetBytes(message);

                        // Reset right before BeginSend so that a Set left from the previous
                        // message cannot end this wait early.
                        sendComplete.Reset();
                        try
                        {
                            Socket.BeginSend(sendBytes, 0, sendBytes.Length, SocketFlags.None, this.SendCallback, this.Socket);
                        }
                        catch (Exception e)
                        {
                            // A socket that is not connected, as while recovering, fails here
                            Logging.WriteError(BellaTra.Tag, (int)ErrorCode.FenlanixTimeoutError, e.Message);
                            SendErrored?.Invoke(this, new EventArgs());
                            return;
                        }
                        // SendCallback sets the event also when it reports a failed send, so only
                        // a send that never completes times out here.
                        if (!sendComplete.WaitOne(this.SendTimeout))
                        {
                            Logging.WriteError(BellaTra.Tag, (int)ErrorCode.FenlanixTimeoutError, "SendTimeout");
                            SendErrored?.Invoke(this, new EventArgs());
                        }
                        // Keeps a gap of SendInterval milliseconds after each send before the
                        // next one starts.
                        Thread.Sleep(SendInterval);

                    }
                });
            }
            catch (Exception e)
            {
                Logging.WriteError(BellaTra.Tag, (int)ErrorCode.FenlanixTimeoutError, e.Message);
                SendErrored?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Completes a send on a thread-pool thread; a failed EndSend raises SendErrored here, and
        /// because the event is then set, the waiting task in Send does not raise it a second time.
        /// </summary>
        private void SendCallback(IAsyncResult asyncResult)
        {
            Logging.WriteTrace(BellaTra.Tag, "SendCallback");

            try
            {
                Socket sock = (Socket)asyncResult.AsyncState;
                sock.EndSend(asyncResult);

                sendComplete.Set();
            }
            catch (Exception e)
            {
                Logging.WriteError(BellaTra.Tag, (int)ErrorCode.FenlanixTimeoutError, e.Message);
                SendErrored?.Invoke(this, new EventArgs());
                sendComplete.Set();
            }
        }

        /// <summary>
        /// Handles each finished read; DataReceived is invoked before the next read starts, so a
        /// handler that blocks holds up further reading.
        /// </summary>
        private void ReceiveCallback(IAsyncResult asyncResult)
        {
            Logging.WriteTrace(BellaTra.Tag, "ReceiveCallback");

            Socket sock = asyncResult.AsyncState as Socket;
            try
            {
                // A null Socket means DisConnect ran, so the loop ends without reading the result.
                if (this.Socket == null) return;

                int ret = sock.EndReceive(asyncResult);

                // A zero-byte read means the peer closed the connection, which raises Disconnected
                // as a reset does.
                if (ret > 0)
                {
                    string message = Encoding.UTF8.GetString(this.Buffer, 0, ret);
                    // Removes every trailing newline, so text ending in two newlines loses both,
                    // while a carriage return before them stays.
                    message = message.TrimEnd('\n');
                    DataReceived?.Invoke(this, message);

                    // Checked again because a DataReceived handler may have called DisConnect.
                    if (this.Socket == null) return;
                    sock.BeginReceive(this.Buffer, 0, this.Buffer.Length, 0, new AsyncCallback(this.ReceiveCallback), sock);

                }
                else if (!Complete)
                {
                    // Passing true keeps the socket object reusable, so ConnectRetry can connect
                    // the same Socket again.
                    this.Socket.Disconnect(true);
                    Disconnected?.Invoke(this, new EventArgs());
                }
            }
            catch (SocketException se)
            {
                Logging.WriteTrace(BellaTra.Tag, se.Message);

                // A socket error after DisConnect set Complete is only logged.
                if (!Complete)
                {
                    this.Socket.Disconnect(true);
                    Disconnected?.Invoke(this, new EventArgs());
                }
            }
            catch (Exception e)
            {
                Logging.WriteTrace(BellaTra.Tag, e.Message);

                // Any other exception, such as one thrown by a DataReceived handler, is logged and
                // the read restarts while the socket is still held.
                if (this.Socket != null)
                    sock.BeginReceive(this.Buffer, 0, this.Buffer.Length, 0, new AsyncCallback(this.ReceiveCallback), sock);
            }

        }
    }
}
