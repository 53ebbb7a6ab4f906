/*
 * Drives a headset through a separate SDK process reached over a local socket: the base class's
 * Act* actions become XML request messages, and the SDK's XML acks and events become HeadSetEvent
 * notifications. ActInitialize loads config, attaches the socket callbacks, creates a folder under
 * LocalApplicationData, then InitializeSDK finds or starts the SDK executable, reads its port,
 * connects and begins receiving. The handshake then runs inside DataReceived: EvtSocketConnected
 * leads to ReqEstablishConnection, its ack leads to ReqSFLoggedIn, and that ack raises
 * InitializedSucceeded while the phone status is still Unknown. deviceInfo, filled by
 * ActDeviceChanged, is the shared state that decides which headset paths are acted on.
 * Disconnected waits and reruns InitializeSDK in recovery mode, and ActComplete or the finalizer
 * ends the SDK process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace HeadSets.Fenlanix
{
    using HeadSet;
    using HeadSet.Log;
    using static HeadSet.LogExtension;
    using static HeadSet.HeadSetMgr;

    // コールセンター向け SC 60 / 60 USB ML
    // コールセンター向け SC 75 / 75 USB ML
    // ビジネス向け MB Pro 1
    // ビジネス向け MB Pro 2 ML
    public class BellaTra : HeadSet
    {
        #region const
        /// <summary>
        /// The executing assembly's name; every log call uses it as its source, and every config
        /// parameter below is created with it, so all their entries are keyed under this assembly.
        /// </summary>
        internal static readonly string Tag = Assembly.GetExecutingAssembly().GetName().Name;

        //SDKConfig(InstallFolder)
        private const string SdkRegistryKey = @"Software\WOW6432Node\Fenlanix Communications\Fenlanix SDK\Configs";
        private const string SdkRegistryItem = "DestinationDir";
        /// <summary>
        /// Folder name that CreateFenlanixFolder makes directly under LocalApplicationData.
        /// </summary>
        private const string SdkFolder = "Fenlanix";
        /// <summary>
        /// GetSDKPort reads the port from LocalApplicationData\SdkConfigFolder\SdkConfigFile, so
        /// these two constants together locate the SDK's own config file.
        /// </summary>
        private const string SdkConfigFolder = @"Fenlanix\SDKCore";
        private const string SdkConfigFile = "config.dat";
        /// <summary>
        /// Port used when the SDK config file is missing or cannot be parsed.
        /// </summary>
        private const int SdkPortNo = 8001;
        /// <summary>
        /// The executable path becomes Application.StartupPath\SdkExeFolder\SdkExeName.exe;
        /// SdkExeName is also passed bare to Process.GetProcessesByName, which expects the name
        /// without the ".exe" extension.
        /// </summary>
        private const string SdkExeFolder = "FenlanixSDK";
        private const string SdkExeName = "SenncomSDK";
        /// <summary>
        /// IsSDKProcess also treats a running process with this name as proof that the SDK is up,
        /// but EndSDK does not kill it.
        /// </summary>
        private const string HeadSetupProName = "HeadSetupPro";
        /// <summary>
        /// Sent as SFName in ReqEstablishConnection when the handshake starts.
        /// </summary>
        private const string SoftphoneName = "IP Softphone";

        // リトライ間隔（ms）
        private const int SdkRetryInterval = 500;
        // 再試行回数上限
        private const int SdkWaitCntMax = 3;
        // SDK起動後のSocket接続開始待機時間(ms)    
        private const int SdkConnectReadyInterval = 1000;
        // Device切断から新たにデバイスを切り替えるまでの待ち時間（ms）
        private const int SdkDisconnectInterval = 500;
        // ActiveDeviceWaitingTime = 55F  (500ms)
        private const int ActiveDeviceWaitingTime = 500;

        //EndCallInterval = 53F（50ms）
        private const int EndCallInterval = 50;

        //HID接続パスキーワード
        private const string HeadsetPathKey = @"\\?\hid#";

        // VId,Pid
        private const string VendorId = "vendorId";
        /// <summary>
        /// These two strings are the named groups in DevicePathPattern, and AvailableHeadSetEvent
        /// reads the groups by them, so the pattern and these names must change together.
        /// </summary>
        private const string ProductId = "productId";

        // デバイスパス正規表現パターン
        private const string DevicePathPattern = "vid_(?<vendorId>[0-9a-f]*?)&pid_(?<productId>[0-9a-f]*?)&";

        // HDStatus
        private const int HSStatusSsenheiser = 1;
        #endregion

        #region static
        // 正規表現（vid pid）
        private static readonly Regex devicePathRegex = new Regex(DevicePathPattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        #endregion

        #region variable
        /// <summary>
        /// Holds the selected headset's vid and pid in upper case, set by ActDeviceChanged, and a
        /// Connected flag set and cleared by headset connect and disconnect events. While either id
        /// is empty, AvailableHeadSetEvent rejects every path.
        /// </summary>
        private readonly DeviceInfo deviceInfo = new DeviceInfo();
        /// <summary>
        /// The single socket to the SDK; ActInitialize subscribes DataReceived, Disconnected and
        /// SendErrored to it, and those callbacks run the whole receive side of this class.
        /// </summary>
        private readonly SocketLib client = new SocketLib();

        // SDK実行パス
        private string sdkExePathName = string.Empty;

        // SDK初期化状態
        private bool initialized;

        // SDK処理起動リトライ
        private int sdkExecRetryCnt;

        // XMLメッセージ区切り正規表現
        private readonly Regex xmlSplitter = new Regex(@"(?=\<\?xml)");
        #endregion

        #region config
        // Vids
        private EnumParamInfo FenlanixVID = new EnumParamInfo("FenlanixVIDCount", 1, "", "FenlanixVID{0}", new Dictionary<int, string>
            {
                {1,"1395" }
            }, Tag);

        // SDK再試行回数
        private ValParamInfo<int> FenlanixSDKRetryCnt = new ValParamInfo<int>(nameof(FenlanixSDKRetryCnt), 3, "", Tag);

        // 接続再試行回数
        private ValParamInfo<int> FenlanixConnectRetryCnt = new ValParamInfo<int>(nameof(FenlanixConnectRetryCnt), 3, "", Tag);

        // 切断タイムアウト
        private ValParamInfo<int> FenlanixConnectTimeout = new ValParamInfo<int>(nameof(FenlanixConnectTimeout), 3000, "", Tag);

        // 送信タイムアウト
        private ValParamInfo<int> FenlanixSendTimeout = new ValParamInfo<int>(nameof(FenlanixSendTimeout), 3000, "", Tag);

        // SDK終了時間隔
        private ValParamInfo<int> FenlanixFinalizeInterval = new ValParamInfo<int>(nameof(FenlanixFinalizeInterval), 5000, "", Tag);
        #endregion

        #region prop
        // HS　VID 読み取り専用
        public override IEnumerable<string> HeadSetVids => FenlanixVID.EnumValues?.Select(item => item.Value) ?? new string[] { };
        #endregion

        #region method
        // コンストラクタ
        public BellaTra()
        {
        }

        // デストラクタ
        ~BellaTra()
        {
            // ホストアプリケーション終了時にSDKを終了させる
            if (EndSDK() != 0)
            {
                // Runs on the finalizer thread when the host lets this object go; EndSDK
                // recomputes the executable path itself, so this works even if InitializeSDK never
                // ran, and a failure is only traced.
                Logging.WriteTrace(Tag, "EndSDK Failure");
            }
        }

        // 初期化処理
        protected override int ActInitialize()
        {
            // Config must be loaded before InitializeSDK, which reads the retry count and timeouts
            // from these fields. A return of 0 only means the socket is connected;
            // InitializedSucceeded arrives later, from DataReceived, once the login ack comes
            // back.
            Logging.WriteTrace(Tag, "ActInitialize");

            // Config情報読み込み
            HeadSetConfig.Load(ref FenlanixVID);
            // Each numeric value loaded here is checked at its point of use, and a negative value
            // is replaced by its DefaultValue; zero is accepted as it stands.
            HeadSetConfig.Load(ref FenlanixSDKRetryCnt);
            HeadSetConfig.Load(ref FenlanixConnectRetryCnt);
            HeadSetConfig.Load(ref FenlanixConnectTimeout);
            HeadSetConfig.Load(ref FenlanixSendTimeout);
            HeadSetConfig.Load(ref FenlanixFinalizeInterval);

            HeadSetConfig.Write(Tag);

            // SocketLibイベント登録
            if ((client.DataReceived?.GetInvocationList()?.Count() ?? 0) == 0)
            {
                // Subscribes only when the event has no handler yet. Nothing in this class
                // unsubscribes, so calling ActInitialize twice on the same instance fails here
                // with -1, and a message is not handled twice.
                client.DataReceived += DataReceived;
            }
            else
            {
                // ActError logs the code and raises ActionError, not InitializeError, for this
                // failure.
                ActError(ErrorCode.FenlanixInitializingSdkError, "DataReceived Regist Error");
                return -1;
            }

            if ((client.Disconnected?.GetInvocationList()?.Count() ?? 0) == 0)
            {
                // Same guard as for DataReceived; a second subscription would run recovery twice
                // for one socket loss.
                client.Disconnected += Disconnected;
            }
            else
            {
                ActError(ErrorCode.FenlanixInitializingSdkError, "Disconnected Regist Error");
                return -1;
            }

            if ((client.SendErrored?.GetInvocationList()?.Count() ?? 0) == 0)
            {
                // Same guard; a duplicate would raise ActionError twice for one failed send.
                client.SendErrored += SendErrored;
            }
            else
            {
                ActError(ErrorCode.FenlanixInitializingSdkError, "SendErrored Regist Error");
                return -1;
            }

            // Fenlanixフォルダ作成
            if (!CreateFenlanixFolder())
            {
                // CreateFenlanixFolder has already logged the exception; only the event is raised
                // here.
                OnHeadSetEventOccurred(HeadSetEvent.InitializeError);
                return -1;
            }

            // SDK Send Start
            if (InitializeSDK(Mode.INITIALIZE) != 0)
            {
                // INITIALIZE mode is the only mode that creates the socket through
                // client.Initialize; recovery reuses it.
                OnHeadSetEventOccurred(HeadSetEvent.InitializeError);
                return -1;
            }

            // At this point the SDK process is running and the socket is receiving, but the
            // connect and login handshake is still pending.
            return 0;
        }

        //Fenlanixフォルダを作成
        private static bool CreateFenlanixFolder()
        {
            // Stays false unless the directory exists or was created, so any exception leads to a
            // false return.
            bool ret = false;
            Logging.WriteTrace(Tag, "CreateFenlanixFolder");

            try
            {
                // For example, with LocalApplicationData at C:\Users\x\AppData\Local this gives
                // C:\Users\x\AppData\Local\Fenlanix.
                string fenlanixPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\" + SdkFolder;
                Logging.WriteTrace(Tag, "FenlanixFolder:" + fenlanixPath);

                if (!Directory.Exists(fenlanixPath))
                {
                    Directory.CreateDirectory(fenlanixPath);
                }

                // 成功
                ret = true;
            }
            catch (Exception e)
            {
                // Errors such as access denied or an invalid path are logged with the SDK
                // initialization error code and swallowed.
                Logging.WriteError(Tag, (int)ErrorCode.FenlanixInitializingSdkError, e.Message);
            }

            return ret;
        }

        // 開放処理
        protected override int ActComplete()
        {
            // Tears down in the order disconnect, wait, then kill; CompleteSucceeded is raised
            // whatever the result of that teardown.
            Logging.WriteTrace(Tag, "ActComplete");

            // SDK End Send
            if (FinalizeSDK() != 0)
            {
                Logging.WriteTrace(Tag, "FinalizeSDK Failure");
            }

            // HS解放完了イベント通知
            OnHeadSetEventOccurred(HeadSetEvent.CompleteSucceeded);
            return 0;
        }

        #region action
        /// <summary>
        /// デバイス変更
        /// </summary>
        protected override int ActDeviceChanged(string vid, string pid)
        {
            // Selects which headset the SDK should use. For vid "abcd" and pid "12ef" the path
            // sent is \\?\hid#vid_abcd&pid_12ef, kept in the caller's case, while deviceInfo
            // stores ABCD and 12EF for later comparisons.
            Logging.WriteTrace(Tag, "ActDeviceChangedCall");

            if (string.IsNullOrEmpty(vid) || string.IsNullOrEmpty(pid))
            {
                Logging.WriteTrace(Tag, "Invalid Parameter");
                // Returns -1 without raising ActionError, unlike a failed send below.
                return -1;
            }


            // HID Pathを組み立てる
            string desiredPath = string.Concat(HeadsetPathKey + @"vid_", vid, @"&pid_", pid);
            Logging.WriteTrace(Tag, "vid:" + vid);
            Logging.WriteTrace(Tag, "pid:" + pid);
            Logging.WriteTrace(Tag, "Path:" + desiredPath);

            // AvailableHeadsetEvent用に保持しておく
            deviceInfo.VendorId = vid.ToUpper(CultureInfo.InvariantCulture);
            deviceInfo.ProductId = pid.ToUpper(CultureInfo.InvariantCulture);

            // aidSDKハング対策
            Thread.Sleep(SdkDisconnectInterval);

            // The thread first blocks for SdkDisconnectInterval (500 ms). ActSend returns nonzero
            // only when the request cannot be turned into XML text; socket send failures arrive
            // later through SendErrored.
            if (ActSend(new ReqActiveDeviceChanged
            {
                ReqId = 0,
                SFId = 0,
                HDStatus = HSStatusSsenheiser,
                HeadsetPath = desiredPath
            }) != 0)
            {
                OnHeadSetEventOccurred(HeadSetEvent.ActionError);
                return -1;
            }

            // 成功
            return 0;
        }

        // アクション: 発信
        protected override int ActOutgoingCall()
        {
            // All ids are zero. When AckOutgoingCall arrives, DataReceived raises
            // EventOutCallStart and sends ReqOutCallAccepted, whose ack then reapplies the mute
            // state.
            Logging.WriteTrace(Tag, "ActOutgoingCall");

            if (ActSend(new ReqOutgoingCall
            {
                SFId = 0,
                CallId = 0,
                CallerName = string.Empty,
                ReqId = 0
            }) != 0)
            {
                OnHeadSetEventOccurred(HeadSetEvent.ActionError);
                return -1;
            }

            // 成功
            return 0;
        }

        // アクション:発信承認 
        protected int ActOutCallAccepted()
        {
            // Not part of the base class; it is called only from DataReceived, right after
            // AckOutgoingCall succeeds.
            Logging.WriteTrace(Tag, "ActOutCallAccepted");

            if (ActSend(new ReqOutCallAccepted
            {
                SFId = 0,
                CallId = 0,
                ReqId = 0,
            }) != 0)
            {
                OnHeadSetEventOccurred(HeadSetEvent.ActionError);
                return -1;
            }

            // 成功
            return 0;
        }


        // アクション : 着信受付
        protected override int ActIncomingCall()
        {
            // Its ack, AckIncomingCall, makes DataReceived raise EventInCallStart.
            Logging.WriteTrace(Tag, "ActIncomingCall");

            if (ActSend(new ReqIncomingCall
            {
                SFId = 0,
                CallId = 0,
                CallerName = string.Empty,
                ReqId = 0
            }) != 0)
            {
                OnHeadSetEventOccurred(HeadSetEvent.ActionError);
                return -1;
            }

            // 成功
            return 0;
        }

        // アクション : 発信受付完了（実装無し）
        protected override int ActAcceptOutgoingCall()
        {
            // No request is sent for this action; the completion event is raised at once on the
            // caller's thread and 0 is returned.
            Logging.WriteTrace(Tag, "ActAcceptOutgoingCall");

            // IServerから送信は行わずに、直接、発信完了イベント通知する
            OnHeadSetEventOccurred(HeadSetEvent.ActionOutCallAccepted);
            return 0;
        }

        // アクション : 着信受付完了
        protected override int ActAcceptIncomingCall()
        {
            // Its ack reapplies the current mute state before EventInCallAccepted is raised, so
            // listeners see the call accepted with the mute state already matched.
            Logging.WriteTrace(Tag, "ActAcceptIncomingCall");

            if (ActSend(new ReqInCallAccepted
            {
                SFId = 0,
                CallId = 0,
                ReqId = 0,
            }) != 0)
            {
                OnHeadSetEventOccurred(HeadSetEvent.ActionError);
                return -1;
            }

            // 成功
            return 0;
        }

        // アクション : 切断
        protected override int ActEndCall()
        {
            // Also used by SetPhoneStatus for Idle, and before a new incoming call. Its ack raises
            // EventCallEnded.
            Logging.WriteTrace(Tag, "ActEndCall");

            if (ActSend(new ReqCallEnded
            {
                SFId = 0,
                CallId = 0,
                ReqId = 0,
            }) != 0)
            {
                OnHeadSetEventOccurred(HeadSetEvent.ActionError);
                return -1;
            }

            // 成功
            return 0;

        }

        // アクション ミュートON
        protected override int ActMuteOn()
        {
            // AckMuteHeadSet, matched through FenlanixEventKey rather than nameof, raises
            // EventMuteOn.
            Logging.WriteTrace(Tag, "ActMuteOn");

            if (ActSend(new ReqMuteHeadset
            {
                SFId = 0,
                ReqId = 0
            }) != 0)
            {
                OnHeadSetEventOccurred(HeadSetEvent.ActionError);
                return -1;
            }

            // 成功
            return 0;
        }

        // アクション ミュートOFF
        protected override int ActMuteOff()
        {
            // AckUnmuteHeadSet raises EventMuteOff.
            Logging.WriteTrace(Tag, "ActMuteOff");

            if (ActSend(new ReqUnmuteHeadset
            {
                SFId = 0,
                ReqId = 0
            }) != 0)
            {
                OnHeadSetEventOccurred(HeadSetEvent.ActionError);
                return -1;
            }

            // 成功
            return 0;
        }

        /// <summary>
        /// 接続
        /// </summary>
        private int ActConnect()
        {
            // First handshake step, sent when EvtSocketConnected arrives. It announces mute and
            // off-hook support and no redial. Failure is only logged here; DataReceived raises the
            // ActionError.
            Logging.WriteTrace(Tag, "ActConnect");

            // SDK接続確立要求電文送信
            if (ActSend(new ReqEstablishConnection
            {
                SFName = SoftphoneName,
                SFIconImage = string.Empty,
                MuteSupport = "Yes",
                RedialSupport = "No",
                OffHookSupport = "Yes"
            }) != 0)
            {
                Logging.WriteError(Tag, (int)ErrorCode.FenlanixInitializingSdkError, "ReqEstablishConnection Send Error");
                return -1;
            }

            // 成功
            return 0;
        }

        /// <summary>
        /// ログイン
        /// </summary>
        private int ActLoggedIn()
        {
            // Second handshake step, sent after AckEstablishConnection; its ack completes
            // initialization.
            Logging.WriteTrace(Tag, "ActLoggedIn");

            if (ActSend(new ReqSFLoggedIn
            {
                SFId = 0,
                ReqId = 0
            }) != 0)
            {
                Logging.WriteError(Tag, (int)ErrorCode.FenlanixInitializingSdkError, "ReqSFLoggedIn Send Error");
                return -1;
            }

            // 成功
            return 0;
        }

        /// <summary>
        /// 通話再開
        /// </summary>
        private int ActResume()
        {
            // Sent when the selected headset reconnects, before the call and mute state are
            // replayed.
            Logging.WriteTrace(Tag, "ActResume");

            if (ActSend(new ReqHeldCallResumed
            {
                SFId = 0,
                ReqId = 0,
                CallId = 0
            }) != 0)
            {
                Logging.WriteError(Tag, (int)ErrorCode.FenlanixInitializingSdkError, "ReqHeldCallResumed Send Error");
                return -1;
            }

            // 成功
            return 0;
        }

        // アクション : OFFフック(応答)
        private int ActOffHook(string idForResponse)
        {
            // Answers an EvtOffHook by echoing its IdForResponse with ReturnCode 0. An empty id
            // sends nothing but still returns 0, so DataReceived raises EventHookSwitch anyway.
            Logging.WriteTrace(Tag, "ActOffHook");

            if (string.IsNullOrEmpty(idForResponse))
            {
                Logging.WriteTrace(Tag, "Invalid Parameter");
                return 0;
            }

            if (ActSend(new RespOffHook
            {
                SFId = 0,
                IdForResponse = idForResponse,
                ReturnCode = 0
            }) != 0)
            {
                Logging.WriteError(Tag, (int)ErrorCode.FenlanixInitializingSdkError, "RespOffHook Send Error");
                return -1;
            }

            // 成功
            return 0;
        }
        #endregion

        #region event
        /// <summary>
        /// データ受信
        /// </summary>
        /// <param name="resMsg">受信メッセージ</param>
        private void DataReceived(object sender, string resMsg)
        {
            // One socket read can hold several XML documents. The split uses a lookahead, so each
            // piece keeps its own "<?xml" declaration: "<?xml..?><A/><?xml..?><B/>" gives two
            // pieces, and the empty piece before the first declaration is dropped.
            Logging.WriteTrace(Tag, "resMsg = " + resMsg);

            // XMLメッセージ区切り
            var msgs = xmlSplitter.Split(resMsg).Where(value => !string.IsNullOrEmpty(value));

            foreach (var msg in msgs)
            {
                string eventName = string.Empty;

                // XMLメッセージで受信したイベントを取得
                try
                {
                    // Each piece is parsed only to read its root element's local name, which picks
                    // the case below; the typed object is deserialized again inside the case.
                    using (var reader = new StringReader(msg))
                    {
                        var document = new XmlDocument();
                        document.Load(reader);

                        eventName = document.DocumentElement.LocalName;
                    }
                }
                catch (Exception e)
                {
                    // A piece that fails to parse is reported and skipped, and the loop goes on to
                    // the next piece of the same read.
                    ActError(ErrorCode.FenlanixAckError, e.Message);
                    continue;
                }

                Logging.WriteTrace(Tag, "DataReceived: Event = " + eventName);

                string errMsg;

                // Inside the cases, a failure uses return rather than continue, so any remaining
                // pieces of this read are dropped without being handled.
                switch (eventName)
                {
                    //AckActiveDeviceChanged（HS発話開始）
                    case nameof(AckActiveDeviceChanged):
                        // DeserializeAck gives null when parsing throws or the ack's ReturnCode is
                        // nonzero; errMsg then holds the reason passed to ActError.
                        if (DeserializeAck<AckActiveDeviceChanged>(msg, out errMsg) == null)
                        {
                            ActError(ErrorCode.FenlanixAckError, errMsg);
                            return;
                        }
                        break;
                    // ソケット接続
                    case nameof(EvtSocketConnected):
                        if (DeserializeAck<EvtSocketConnected>(msg, out errMsg) == null)
                        {
                            ActError(ErrorCode.FenlanixAckError, errMsg);
                            return;
                        }

                        // 接続開始
                        if (ActConnect() != 0)
                        {
                            // The socket being up is the cue to start the handshake; if
                            // ReqEstablishConnection cannot be built, initialization stalls here.
                            ActError(ErrorCode.FenlanixInitializingSdkError, "ActConnect Error");
                            return;
                        }

                        break;
                    // ソケット接続確立
                    case nameof(AckEstablishConnection):
                        if (DeserializeAck<AckEstablishConnection>(msg, out errMsg) == null)
                        {
                            ActError(ErrorCode.FenlanixAckError, errMsg);
                            return;
                        }

                        // ログイン開始
                        if (ActLoggedIn() != 0)
                        {
                            // Login follows only a successful connection ack.
                            ActError(ErrorCode.FenlanixInitializingSdkError, "ActLoggedIn Error");
                            return;
                        }

                        break;
                    // ログイン
                    case nameof(AckSFLoggedIn):
                        if (DeserializeAck<AckSFLoggedIn>(msg, out errMsg) == null)
                        {
                            ActError(ErrorCode.FenlanixAckError, errMsg);
                            return;
                        }

                        // 初期化中のみ通知する
                        if (HeadSetPhoneStatus == HeadSetPhoneStatus.Unknown)
                        {
                            // Only the first login, while the phone status is still Unknown,
                            // reports initialization; a later login raises nothing.
                            OnHeadSetEventOccurred(HeadSetEvent.InitializedSucceeded);
                        }
                        break;
                    // 通話再開
                    case nameof(AckHeldCallResumed):
                        if (DeserializeAck<AckHeldCallResumed>(msg, out errMsg) == null)
                        {
                            ActError(ErrorCode.FenlanixAckError, errMsg);
                            return;
                        }
                        break;
                    // 発信
                    case nameof(AckOutgoingCall):
                        if (DeserializeAck<AckOutgoingCall>(msg, out errMsg) == null)
                        {
                            ActError(ErrorCode.FenlanixAckError, errMsg);
                            return;
                        }

                        // シーケンスを進める
                        OnHeadSetEventOccurred(HeadSetEvent.EventOutCallStart);

                        // 発信承認
                        if (ActOutCallAccepted() != 0)
                        {
                            // EventOutCallStart is raised before ReqOutCallAccepted is sent, so
                            // listeners see the call start first, even if acceptance then fails.
                            ActError(ErrorCode.FenlanixAckError, "ActOutCallAccepted Error");
                            return;
                        }

                        break;
                    // 着信承認
                    case nameof(AckIncomingCall):
                        if (DeserializeAck<AckIncomingCall>(msg, out errMsg) == null)
                        {
                            ActError(ErrorCode.FenlanixAckError, errMsg);
                            return;
                        }

                        // シーケンスを進める
                        OnHeadSetEventOccurred(HeadSetEvent.EventInCallStart);
                        break;
                    // 発信承認
                    case nameof(AckOutCallAccepted):
                        if (DeserializeAck<AckOutCallAccepted>(msg, out errMsg) == null)
                        {
                            ActError(ErrorCode.FenlanixAckError, errMsg);
                            return;
                        }

                        // ミュート
                        if (SetMuteStatus(HeadSetMuteStatus) != 0)
                        {
                            // Pushes the base class's current mute status to the headset so it
                            // matches once the outgoing call is accepted.
                            ActError(ErrorCode.FenlanixSendError, "SetMuteStatus Error");
                            return;
                        }

                        break;
                    // 着信受付
                    case nameof(AckInCallAccepted):
                        if (DeserializeAck<AckInCallAccepted>(msg, out errMsg) == null)
                        {
                            ActError(ErrorCode.FenlanixAckError, errMsg);
                            return;
                        }

                        // ミュート
                        if (SetMuteStatus(HeadSetMuteStatus) != 0)
                        {
                            ActError(ErrorCode.FenlanixSendError, "SetMuteStatus Error");
                            return;
                        }

                        // シーケンスを進める
                        OnHeadSetEventOccurred(HeadSetEvent.EventInCallAccepted);
                        // Raised only after the mute request has been sent; a failed mute send
                        // ends handling before the event.
                        break;
                    // 切断
                    case nameof(AckCallEnded):
                        if (DeserializeAck<AckCallEnded>(msg, out errMsg) == null)
                        {
                            ActError(ErrorCode.FenlanixAckError, errMsg);
                            return;
                        }

                        // シーケンスを進める
                        OnHeadSetEventOccurred(HeadSetEvent.EventCallEnded);
                        // The ack for ReqCallEnded, which may come from ActEndCall or from
                        // SetPhoneStatus.
                        break;
                    // HS ミュートON
                    case FenlanixEventKey.AckMuteHeadSet:
                        if (DeserializeAck<AckMuteHeadSet>(msg, out errMsg) == null)
                        {
                            ActError(ErrorCode.FenlanixAckError, errMsg);
                            return;
                        }

                        // シーケンスを進める
                        OnHeadSetEventOccurred(HeadSetEvent.EventMuteOn);
                        break;
                    // HS ミュートOFF
                    case FenlanixEventKey.AckUnmuteHeadSet:
                        if (DeserializeAck<AckUnmuteHeadSet>(msg, out errMsg) == null)
                        {
                            ActError(ErrorCode.FenlanixAckError, errMsg);
                            return;
                        }

                        // シーケンスを進める
                        OnHeadSetEventOccurred(HeadSetEvent.EventMuteOff);
                        break;
                    // ヘッドセット接続
                    case nameof(EvtHeadsetConnected):
                        // 変数の取得
                        var connected = Deserialize<EvtHeadsetConnected>(msg, out errMsg);

                        // When the path matches the selected device, the headset is marked
                        // connected and the call and mute state are replayed. Otherwise, with a
                        // device selected, the SDK is told once to switch to that device, and
                        // after that only while it is marked connected.
                        if (connected == null)
                        {
                            ActError(ErrorCode.FenlanixAckError, errMsg);
                            return;
                        }

                        // 初回接続確認
                        if (!AvailableHeadSetEvent(connected.HeadsetPath))
                        {
                            // 自分以外？
                            if (string.IsNullOrEmpty(deviceInfo.VendorId) || string.IsNullOrEmpty(deviceInfo.ProductId))
                            {
                                // No device was chosen by ActDeviceChanged yet, so there is
                                // nothing to switch to; this return also drops the rest of the
                                // read.
                                Logging.WriteTrace(Tag, "deviceInfo Null");
                                return;
                            }

                            // 一度も有効なデバイスが接続されていない(切断中はtrue)
                            if (!deviceInfo.Connected && initialized)
                            {
                                // After the first forced switch, a non-matching connect is ignored
                                // while the selected headset is marked disconnected, so another
                                // device plugging in does not take over.
                                Logging.WriteTrace(Tag, "Device Not Connected");
                                return;
                            }

                            // 状態不正だが、念のためにPathはアプリケーションを信じる
                            if (ActSend(new ReqActiveDeviceChanged
                            {
                                ReqId = 0,
                                SFId = 0,
                                HDStatus = HSStatusSsenheiser,
                                HeadsetPath = HeadsetPathKey + deviceInfo.GetHeadsetPath()
                            }) != 0)
                            {
                                // The path is built from deviceInfo rather than taken from the
                                // event, so the SDK is pointed back at the device the application
                                // chose.
                                ActError(ErrorCode.FenlanixSendError, "DeviceChang Error");
                                return;
                            }

                            // Set only here; from now on the forced switch above happens only
                            // while deviceInfo.Connected is true.
                            initialized = true;

                            break;
                        }

                        // WindowsHIDイベントでまだConnect確認出来ていないデータが来るのでフラグ設定
                        deviceInfo.Connected = true;

                        // 通話切り替え
                        if (ActResume() != 0)
                        {
                            ActError(ErrorCode.FenlanixAckError, "ActResume Error");
                            return;
                        }

                        // HeadSetの状態時変更を促進
                        if (SetPhoneStatus(HeadSetPhoneStatus) != 0)
                        {
                            // SetPhoneStatus replays the current call state: Idle ends the call,
                            // OutCalling and OutCalled start an outgoing call, and InCalling ends
                            // and then starts an incoming call.
                            ActError(ErrorCode.FenlanixSendError, "SetPhoneStatus Error");
                            return;
                        }

                        // ミュート状態整合
                        if (SetMuteStatus(HeadSetMuteStatus) != 0)
                        {
                            ActError(ErrorCode.FenlanixSendError, "SetMuteStatus Error");
                            // Mute is matched after the call state, because the accept acks in
                            // this switch also reapply mute.
                            return;
                        }

                        break;
                    // ヘッドセット切断
                    case nameof(EvtHeadsetDisconnected):
                        // 変数の取得
                        var disconnected = Deserialize<EvtHeadsetDisconnected>(msg, out errMsg);
                        if (disconnected == null)
                        {
                            ActError(ErrorCode.FenlanixAckError, errMsg);
                            return;
                        }

                        // A disconnect from any other device leaves the state as it is.
                        if (!AvailableHeadSetEvent(disconnected.HeadsetPath))
                        {
                            break;
                        }

                        // 各種制御禁止
                        deviceInfo.Connected = false;
                        // Clearing the flag stops the forced device switch in the connect case
                        // until this headset comes back.
                        break;
                    // オフフック
                    case nameof(EvtOffHook):
                        // 変数の取得
                        var offhook = Deserialize<EvtOffHook>(msg, out errMsg);
                        if (offhook == null)
                        {
                            ActError(ErrorCode.FenlanixAckError, errMsg);
                            return;
                        }

                        // Off-hook from other devices is neither answered nor reported.
                        if (!AvailableHeadSetEvent(offhook.HeadsetPath))
                        {
                            break;
                        }

                        // 応答(たまに来るので仕方なく対処。SDK側をこれで直して欲しい)
                        if (ActOffHook(offhook.IdForResponse) != 0)
                        {
                            ActError(ErrorCode.FenlanixSendError, "ActOffHook Error");
                            return;
                        }

                        // The hook-switch event is raised only after the SDK has been answered.
                        OnHeadSetEventOccurred(HeadSetEvent.EventHookSwitch);
                        break;
                    // 着信受付 
                    case nameof(EvtInCallAccepted):
                        var inCallAccepted = Deserialize<EvtInCallAccepted>(msg, out errMsg);
                        if (inCallAccepted == null)
                        {
                            ActError(ErrorCode.FenlanixAckError, errMsg);
                            return;
                        }

                        if (!AvailableHeadSetEvent(inCallAccepted.HeadsetPath))
                        {
                            break;
                        }

                        // Call acceptance, call end and off-hook from the headset all raise the
                        // same EventHookSwitch, with no detail about which one it was.
                        OnHeadSetEventOccurred(HeadSetEvent.EventHookSwitch);
                        break;
                    // 切断
                    case nameof(EvtCallEnded):
                        var callEnded = Deserialize<EvtCallEnded>(msg, out errMsg);
                        if (callEnded == null)
                        {
                            ActError(ErrorCode.FenlanixAckError, errMsg);
                            return;
                        }

                        if (!AvailableHeadSetEvent(callEnded.HeadsetPath))
                        {
                            break;
                        }

                        // Same event as off-hook and accept; only the device path filters it.
                        OnHeadSetEventOccurred(HeadSetEvent.EventHookSwitch);
                        break;
                    // ミュートON
                    case nameof(EvtMuteSoftphone):
                        var muteSoftphone = Deserialize<EvtMuteSoftphone>(msg, out errMsg);
                        if (muteSoftphone == null)
                        {
                            ActError(ErrorCode.FenlanixAckError, errMsg);
                            return;
                        }

                        if (!AvailableHeadSetEvent(muteSoftphone.HeadsetPath))
                        {
                            break;
                        }

                        // Mute and unmute from the softphone side both raise EventMuteSwitch; the
                        // direction is not passed on.
                        OnHeadSetEventOccurred(HeadSetEvent.EventMuteSwitch);
                        break;
                    // ミュートOFF
                    case nameof(EvtUnmuteSoftphone):
                        var unmuteSoftphone = Deserialize<EvtUnmuteSoftphone>(msg, out errMsg);
                        if (unmuteSoftphone == null)
                        {
                            ActError(ErrorCode.FenlanixAckError, errMsg);
                            return;
                        }

                        if (AvailableHeadSetEvent(unmuteSoftphone.HeadsetPath))
                        {
                            OnHeadSetEventOccurred(HeadSetEvent.EventMuteSwitch);
                        }

                        break;
                    // Root element names not listed above are ignored without logging an error.
                    default:
                        break;
                }
            }
        }

        // ヘッドセット接続・切断イベント利用可能判定
        private bool AvailableHeadSetEvent(string devicePath)
        {
            // True only when a device is selected and the path's vid and pid match it,
            // case-insensitively. "\\?\hid#vid_abcd&pid_12ef&mi_00#..." against ABCD/12EF gives
            // true. A path with no "&" after the pid gives empty groups and false.
            if (!string.IsNullOrEmpty(deviceInfo.VendorId) &&
                !string.IsNullOrEmpty(deviceInfo.ProductId))
            {
                // The lazy groups stop at the first "&", so "vid_abcd&pid_12ef&" gives exactly
                // "abcd" and "12ef".
                Match pathMatch = devicePathRegex.Match(devicePath);
                string vid = pathMatch.Groups[VendorId].Value.ToUpper(CultureInfo.InvariantCulture);
                string pid = pathMatch.Groups[ProductId].Value.ToUpper(CultureInfo.InvariantCulture);

                // vid/pidが取得できるなら判定
                if (!string.IsNullOrEmpty(vid) && !string.IsNullOrEmpty(pid))
                {
                    if (deviceInfo.VendorId != vid || deviceInfo.ProductId != pid)
                    {
                        return false;
                    }

                    return true;
                }
            }

            // Reached when no device is selected or the path does not contain both a vid and a
            // pid.
            return false;
        }
        #endregion

        //内線通話状態/ミュート 整合処理
        private int SetPhoneStatus(HeadSetPhoneStatus phoneStatus)
        {
            // Returns the first nonzero result from the requests it sends, and 0 when it sends
            // nothing.
            Logging.WriteTrace(Tag, "SetPhoneStatus");

            int ret = 0;

            // 以下裏仕様。確認した内容を記載
            // => 既に発話中の場合は何もおこらない
            // => ヘッドセットから出力したい音声がある場合は、発話要求待ち
            switch (phoneStatus)
            {
                // Idle is replayed as an explicit end of call.
                case HeadSetPhoneStatus.Idle:
                    ret = ActEndCall();

                    // エラー処理
                    if (ret != 0)
                    {
                        Logging.WriteError(Tag, (int)ErrorCode.CausedSystemError, "ActEndCall Error");
                        return ret;
                    }
                    break;

                case HeadSetPhoneStatus.OutCalling:
                    ret = ActOutgoingCall();

                    // エラー処理
                    if (ret != 0)
                    {
                        Logging.WriteError(Tag, (int)ErrorCode.CausedSystemError, "ActOutgoingCall Error");
                        return ret;
                    }
                    break;

                case HeadSetPhoneStatus.InCalling:
                    // An existing call is ended first, so that the incoming-call request starts a
                    // fresh call.
                    ret = ActEndCall();

                    // 失敗したら切り上げる
                    if (ret != 0)
                    {
                        Logging.WriteError(Tag, (int)ErrorCode.CausedSystemError, "ActEndCall Error");
                        return ret;
                    }

                    // 既に発行中の電文で相手にデータ破棄されたらその呼をいきなり終わらせるかもしれないので、待つ
                    Thread.Sleep(EndCallInterval);

                    // Sent after EndCallInterval (50 ms), so the end-call request above goes out
                    // first.
                    ret = ActIncomingCall();

                    // エラー処理
                    if (ret != 0)
                    {
                        Logging.WriteError(Tag, (int)ErrorCode.CausedSystemError, "ActIncomingCall Error");
                        return ret;
                    }
                    break;

                // OutCalled sends the same request as OutCalling; its ack then leads to
                // ReqOutCallAccepted.
                case HeadSetPhoneStatus.OutCalled:
                    ret = ActOutgoingCall();

                    // エラー処理
                    if (ret != 0)
                    {
                        Logging.WriteError(Tag, (int)ErrorCode.CausedSystemError, "ActOutgoingCall Error");
                        return ret;
                    }
                    break;

                // Unknown and any other status send nothing and return 0.
                case HeadSetPhoneStatus.Unknown:
                default:
                    break;
            }

            return ret;
        }

        // ヘッドセットミュート状態整合
        private int SetMuteStatus(HeadSetMuteStatus muteStatus)
        {
            // Called after call-accept acks and on reconnect, so the headset follows the base
            // class's mute status.
            Logging.WriteTrace(Tag, "SetMuteStatus");

            int ret = 0;

            // 以下裏仕様。確認した内容を記載
            // => 既に要求と同等の状態の場合は何も起こらない
            switch (muteStatus)
            {
                case HeadSetMuteStatus.MuteOn:
                    ret = ActMuteOn();

                    // エラー処理
                    if (ret != 0)
                    {
                        Logging.WriteError(Tag, (int)ErrorCode.CausedSystemError, "ActMuteOn Error");
                        return ret;
                    }
                    break;

                case HeadSetMuteStatus.MuteOff:
                    ret = ActMuteOff();

                    // エラー処理
                    if (ret != 0)
                    {
                        Logging.WriteError(Tag, (int)ErrorCode.CausedSystemError, "ActMuteOff Error");
                        return ret;
                    }
                    break;

                // Any other mute status sends nothing and returns 0.
                default:
                    break;
            }

            return ret;
        }

        #region
        // SDK起動
        private int InitializeSDK(Mode mode)
        {
            // Used for first start and for recovery. Both modes check the SDK process and
            // reconnect the socket if it is down; only INITIALIZE creates the socket.
            Logging.WriteTrace(Tag, "InitializeSDK: MODE = " + mode.ToString());

            try
            {
                // SDK実行パスの取得
                string sdkPath = GetSDKPath();
                // Stored in the field so that StartSDK and ProcessStart use this path.
                sdkExePathName = sdkPath + @"\" + SdkExeName + ".exe";
                Logging.WriteTrace(Tag, "SDK EXE:" + sdkExePathName);

                // SDK実行確認（無ければ起動）
                if (StartSDKRetry() != 0)
                {
                    // StartSDKRetry fails once the total of failed starts reaches the configured
                    // count, including failures from earlier calls.
                    Logging.WriteError(Tag, (int)ErrorCode.FenlanixInitializingSdkError, "StartSDKRetry Error");
                    return -1;
                }

                // 通信用ポートの取得
                int port = GetSDKPort();
                // The port is read before the socket is created, and is not passed again on
                // recovery.
                Logging.WriteTrace(Tag, "SDKPort:" + port.ToString(CultureInfo.InvariantCulture));

                // initializeの場合は初期化する
                int retryCnt = FenlanixConnectRetryCnt.Value;
                int connectTimeout = FenlanixConnectTimeout.Value;
                int sendTimeout = FenlanixSendTimeout.Value;

                // 不正な場合は初期値を入れる
                if (retryCnt < 0)
                {
                    // Negative values fall back to their defaults, 3 tries and 3000 ms for both
                    // timeouts; zero is used as it stands.
                    retryCnt = FenlanixConnectRetryCnt.DefaultValue;
                }

                if (connectTimeout < 0)
                {
                    connectTimeout = FenlanixConnectTimeout.DefaultValue;
                }

                if (sendTimeout < 0)
                {
                    sendTimeout = FenlanixSendTimeout.DefaultValue;
                }

                // RECOVERY skips this, so the socket keeps the port and timeouts it was created
                // with.
                if (mode == Mode.INITIALIZE && !client.Initialize(port, retryCnt, connectTimeout, sendTimeout))
                {
                    Logging.WriteError(Tag, (int)ErrorCode.FenlanixInitializingSdkError, "Socket Create Error");
                    return -1;
                }

                // SDK起動から接続まで待機
                Thread.Sleep(SdkConnectReadyInterval);

                // 回線接続
                if (!client.IsConnected())
                {
                    // 接続前にSDKの起動状態を再確認する
                    if (StartSDKRetry() != 0)
                    {
                        Logging.WriteError(Tag, (int)ErrorCode.FenlanixInitializingSdkError, "StartSDKRetry Error");
                        return -1;
                    }

                    // The SDK is checked again first, because it may have exited during the
                    // one-second wait; only then is the connection retried.
                    if (!client.ConnectRetry())
                    {
                        // Receive is started only after a fresh connection; if the socket was
                        // already connected, the existing receive goes on.
                        Logging.WriteError(Tag, (int)ErrorCode.FenlanixInitializingSdkError, "Socket Connect Error");
                        return -1;
                    }

                    // Connectに成功したら受信データ待機開始
                    client.Receive();
                }
            }
            catch (Exception e)
            {
                // Any exception, such as from the config or process calls, is logged and turned
                // into -1.
                Logging.WriteError(Tag, (int)ErrorCode.FenlanixInitializingSdkError, e.Message);
                return -1;
            }

            return 0;
        }

        //SDKフォルダパス取得
        private static string GetSDKPath()
        {
            // The SDK folder is taken from the host's startup folder, not from the registry.
            Logging.WriteTrace(Tag, "GetSDKPath");

            // Installパスの返し
            return Application.StartupPath + @"\" + SdkExeFolder;
        }

        // SDKの使用ポート取得
        private static int GetSDKPort()
        {
            Logging.WriteTrace(Tag, "GetSDKPort");
            // Kept if the config file is missing or anything below throws.
            int sdkPortNumber = SdkPortNo;

            try
            {
                // For example, LocalApplicationData\Fenlanix\SDKCore\config.dat.
                string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\" + SdkConfigFolder + @"\" + SdkConfigFile;

                if (File.Exists(path))
                {
                    using (var fs = new FileStream(path, FileMode.Open))
                    {
                        // SDKName、SDKPathでConfig内容を設定する
                        // 見つからない場合はデフォルト値のポート番号を設定する
                        sdkPortNumber = fs.ToXml<SEComSFSdk>().PortNumber;
                    }
                }
            }
            catch (Exception e)
            {
                // パース(or ポート番号取得)に失敗しているため、デフォルト値を設定
                Logging.WriteTrace(Tag, e.Message);
            }

            // Either the PortNumber from the SDK's XML config or SdkPortNo.
            return sdkPortNumber;
        }

        //SDK起動確認
        //確認用子プロセスを起動確認していると、Liscenceエラーが出てくる
        //WindowsのプロセスチェックからリトライのSDK起動確認に変更
        private int StartSDKRetry()
        {
            Logging.WriteTrace(Tag, "StartSDKRetry");
            // Three failed starts in total, with the default of 3, end with -1. Two failures
            // followed by a success reset the counter to 0 and give 0. A configured count of 0
            // skips the loop and returns -1 without any start attempt.
            int retryCnt = FenlanixSDKRetryCnt.Value;

            // 不正な場合は初期値を入れる
            if (retryCnt < 0)
            {
                // Only negative values are replaced.
                retryCnt = FenlanixSDKRetryCnt.DefaultValue;
            }

            // sdkExecRetryCnt is a field, so failures add up across calls and reset only on a
            // success. With the default of 3, three failed starts in total, even across
            // recoveries, make every later call fail at once without trying.
            while (retryCnt > sdkExecRetryCnt)
            {
                Logging.WriteTrace(Tag, "SDKExecRetryCnt:" + sdkExecRetryCnt);

                // StartSDK counts a process that is already running as success, so a running SDK
                // also resets the counter.
                if (StartSDK() == 0)
                {
                    // リトライ回数初期化(もう一回、起動リトライ判断が出た場合でもトータルで見る恰好)
                    sdkExecRetryCnt = 0;

                    // 起動状態良好なのでそのまま抜ける(SDK起動チェックと子プロセスでのリカバリ起動判断を分ける)
                    Logging.WriteTrace(Tag, "SDK Exec:OK");
                    break;
                }

                Logging.WriteError(Tag, (int)ErrorCode.FenlanixInitializingSdkError, "SDK Exec:NG");
                sdkExecRetryCnt++;
            }

            // リトライ回数が実行回数より多い場合は起動失敗で終了する（SDKのリカバリしない限り復旧しないのでシステム毎死して復旧を依頼する）
            if (sdkExecRetryCnt >= retryCnt)
            {
                // Reached when the loop ran out of tries or was skipped because the counter had
                // already reached the limit.
                Logging.WriteError(Tag, (int)ErrorCode.FenlanixInitializingSdkError, "FenlanixSDKRetryCntOver");
                return -1;
            }

            return 0;
        }

        // SDK起動処理
        private int StartSDK()
        {
            // Checks the process up to SdkWaitCntMax (3) times, 500 ms apart, and launches the
            // executable only on the first pass. Not running, launched, then found on the second
            // check gives 0 after about 500 ms; never found gives -1 after about 1.5 s.
            Logging.WriteTrace(Tag, "StartSDK");
            int ret;
            bool sdkExec = false;

            // A missing executable fails before any process check.
            if (!File.Exists(sdkExePathName))
            {
                Logging.WriteError(Tag, (int)ErrorCode.FenlanixInitializingSdkError, "Get SDK Path Error");
                return -1;
            }

            // 繰り返し起動要求とするのはシリアル発行処理が時間:0～3と待たずに子プロセスを起動しに来るので、
            // 起動も終了も無い要求になった場合は起動失敗と見做す。
            for (int retryCnt = 0; retryCnt < SdkWaitCntMax; retryCnt++)
            {
                // SDK実行確認
                sdkExec = IsSDKProcess();

                if (sdkExec)
                {
                    // Leaving here skips the sleep, so a running SDK is detected without delay.
                    Logging.WriteTrace(Tag, "IsSDKProcess:" + sdkExec);

                    // 実行されていたら処理しない
                    break;
                }
                else if (retryCnt == 0)
                {
                    // Later passes only wait and check again, so the executable is launched at
                    // most once per StartSDK call.
                    ret = ProcessStart();

                    // 起動失敗
                    if (ret != 0)
                    {
                        Logging.WriteError(Tag, (int)ErrorCode.FenlanixInitializingSdkError, "ProcessStart:NG");
                        return ret;
                    }

                    Logging.WriteTrace(Tag, "ProcessStart:OK");
                }

                // 次の起動リトライまで待機
                Thread.Sleep(SdkRetryInterval);
            }

            // 起動待ち回数を超えたのでエラー
            if (!sdkExec)
            {
                // The process never appeared within the three checks.
                Logging.WriteError(Tag, (int)ErrorCode.FenlanixInitializingSdkError, "IsSDKProcess:" + sdkExec);
                return -1;
            }

            return 0;
        }

        // 起動しているプロセス確認
        private bool IsSDKProcess()
        {
            // True when any process with either name is found, whatever its path; this can be a
            // process that EndSDK will not kill.
            Logging.WriteTrace(Tag, "IsSDKProcess");

            // SDK実行
            bool sdkExec = false;

            // プロセス情報取得
            try
            {
                //StartSDKでSDKがHeadSetupProに切り替えることがあるのでその対処
                Process[] sdkProcesses = Process.GetProcessesByName(SdkExeName);
                Process[] headSetupProProcesses = Process.GetProcessesByName(HeadSetupProName);
                if (sdkProcesses.Length != 0 || headSetupProProcesses.Length != 0)
                {
                    sdkExec = true;
                }
            }
            catch (Exception e)
            {
                // When the process list cannot be read, every SDK process at the expected path is
                // killed and false is returned, so StartSDK treats the SDK as not running.
                Logging.WriteTrace(Tag, e.Message);

                // Win32Exceptionは一部以下の条件でスローされるので、EndSdkで対処して問題ない
                // •ターゲットプロセスを参照するアクセス権を呼び出し側が持っていない。セキュリティで保護されているシステム プロセスをソフトウェアに委任することはできないため、
                // この情報が要求された場合は常にこの例外がスローされます。
                // •ターゲットプロセスが WOW64 プロセスなのに、システム内で 64 ビット プロセスが動作していない。
                // •CPU に異常が発生したとき。
                // •32 ビットで実行中のプロセスにより 64 ビット プロセスのプロセス情報を要求する場合は、PlatformNotSupportedExceptionがスローされます。
                if (EndSDK() != 0)
                {
                    Logging.WriteTrace(Tag, "EndSDK Failure");
                }

                return false; //プロセス確認出来ないので異常扱い
            }

            return sdkExec;
        }

        // プロセスの起動
        private int ProcessStart()
        {
            // Launches the SDK executable at sdkExePathName. Disposing the Process object only
            // frees its handle and leaves the launched process running.
            Logging.WriteTrace(Tag, "ProcessStart");
            bool start = false;

            //SDK強制起動
            using (Process proc = new Process())
            {
                //SDK設定
                proc.StartInfo.FileName = sdkExePathName;

                // Process起動
                try
                {
                    // Process.Start returns false when no new process resource was started, which
                    // is treated like an exception.
                    start = proc.Start();
                }
                catch (Exception e)
                {
                    Logging.WriteTrace(Tag, e.Message);
                    start = false;

                    // After a failed launch, a matching SDK process is killed so the next attempt
                    // starts clean.
                    if (EndSDK() != 0)
                    {
                        Logging.WriteTrace(Tag, "EndSDK Failure");
                    }
                }
            }

            if (!start)
            {
                Logging.WriteError(Tag, (int)ErrorCode.FenlanixInitializingSdkError, "Process Start Error");
                return -1;
            }

            return 0;
        }

        // SDK終了
        private int EndSDK()
        {
            // Kills the first SDK process whose main module path equals the expected executable
            // path, compared with case-sensitive string Equals; processes started from other paths
            // are left alone. Returns -1 if any step throws.
            Logging.WriteTrace(Tag, "EndSDK");
            int ret;

            try
            {
                // SDK実行パスの取得
                string sdkPath = GetSDKPath();
                // Recomputed here so this method does not depend on InitializeSDK having run.
                sdkExePathName = sdkPath + @"\" + SdkExeName + ".exe";
                Process[] procTasks = Process.GetProcessesByName(SdkExeName);

                for (int i = 0; i < procTasks.Length; i++)
                {
                    // プロセス取得
                    Process proc = procTasks[i];

                    // パス名が同じ場合
                    if (proc.MainModule.FileName.Equals(sdkExePathName))
                    {
                        // プロセス終了
                        proc.Kill();
                        // Only one matching process is killed per call.
                        break;
                    }
                }

                return 0;
            }
            catch (Exception e)
            {
                Logging.WriteTrace(Tag, e.Message);
                ret = -1;
            }

            return ret;
        }

        // SDKFinalize処理
        private int FinalizeSDK()
        {
            // Disconnects, waits SdkDisconnectInterval so the SDK can see the socket close, then
            // kills it; the result is 0 whichever step fails.
            Logging.WriteTrace(Tag, "FinalizeSDK");

            //DisConnect
            if (!client.DisConnect())
            {
                //失敗してもSDKを終了させる。
                Logging.WriteTrace(Tag, "DisConnect Failure");
            }

            //SDK終了待ち
            Thread.Sleep(SdkDisconnectInterval);

            //SDKをタイムアウトするか困るので強制終了
            // SDK終了
            if (EndSDK() != 0)
            {
                // A failure to kill is only traced.
                Logging.WriteTrace(Tag, "EndSDK Failure");
            }

            return 0;
        }
        #endregion

        #region SocketLib eventMethod
        // 切断要求
        private void Disconnected(object sender, EventArgs args)
        {
            // Blocks the callback thread for FenlanixFinalizeInterval (default 5000 ms) before
            // recovery. Recovery restarts the SDK if needed and reconnects the existing socket;
            // the handshake then runs again from EvtSocketConnected.
            Logging.WriteTrace(Tag, "Disconnected");

            // DisConnectはソケットが切断された場合、Terminateはソケットは切断されないけれど切った場合に発生する
            int finalizeInterval = FenlanixFinalizeInterval.Value;

            // 不正な場合は初期値を入れる
            if (finalizeInterval < 0)
            {
                finalizeInterval = FenlanixFinalizeInterval.DefaultValue;
            }

            // 次のSDK起動まで待機
            Thread.Sleep(finalizeInterval);

            // Recovery Send Start
            if (InitializeSDK(Mode.RECOVERY) != 0)
            {
                // A failed recovery is reported once; no further attempt is scheduled here.
                ActError(ErrorCode.FenlanixInitializingSdkError, "Recovery Error");
                return;
            }
        }

        /// <summary>
        /// Socket-level send failures are reported as ActionError only, with no retry and no resend
        /// of the message.
        /// </summary>
        public void SendErrored(object sender, EventArgs args)
        {
            Logging.WriteTrace(Tag, "SendErrored");
            OnHeadSetEventOccurred(HeadSetEvent.ActionError);
        }
        #endregion

        #region common
        /// <summary>
        /// Returns -1 only when the request cannot be serialized or serializes to empty text;
        /// otherwise it returns 0 as soon as the text is handed to client.Send.
        /// </summary>
        private int ActSend<T>(T xml)
    where T : class, IXml
        {
            Logging.WriteTrace(Tag, "ActSend");

            string xmlText = string.Empty;

            // XMLパース
            try
            {
                xmlText = xml.ToXmlMsg();
            }
            catch (Exception e)
            {
                Logging.WriteError(Tag, (int)ErrorCode.CausedSystemError, e.Message);
                return -1;
            }

            if (string.IsNullOrEmpty(xmlText))
            {
                Logging.WriteError(Tag, (int)ErrorCode.CausedSystemError, "XMLMessageSet Error");
                return -1;
            }

            Logging.WriteTrace(Tag, "xml:" + xmlText);

            client.Send(xmlText);
            return 0;
        }

        // デシリアライズ
        private static T Deserialize<T>(string xmlMsg, out string errMsg)
                    where T : class, IXml
        {
            // A parse exception or a null result both give null, with errMsg set to the reason; on
            // success errMsg is empty.
            T ret = default(T);

            try
            {
                ret = xmlMsg.ToXml<T>();
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                return default(T);
            }

            if (ret == null)
            {
                errMsg = "Deserialize Err";
                return default(T);
            }

            errMsg = string.Empty;
            return ret;
        }

        // Ack電文のデシリアライズ
        private static T DeserializeAck<T>(string ackXmlMsg, out string errMsg)
                    where T : class, IXml, IAckXml
        {
            // Besides parsing, any nonzero ReturnCode counts as failure, with errMsg such as
            // "AckCallEnded Err".
            T ret = default(T);

            try
            {
                ret = ackXmlMsg.ToXml<T>();
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                return default(T);
            }

            if (ret.ReturnCode != 0)
            {
                errMsg = typeof(T).Name + " Err";
                return default(T);
            }

            errMsg = string.Empty;
            return ret;
        }

        // エラー通知
        private void ActError(ErrorCode code, string detail)
        {
            // Every error here is both logged with its code and raised as ActionError, including
            // failures during the connect and login handshake.
            Logging.WriteError(Tag, (int)code, detail);
            OnHeadSetEventOccurred(HeadSetEvent.ActionError);
        }
        #endregion
        #endregion
    }
}
