/*
 * Declares the constants this integration shares: a two-value mode, the XML root names of outgoing
 * messages, the root names of incoming acknowledgements and events, and numeric error codes from
 * 1000 to 1005.
 */
namespace HeadSets.Fenlanix
{
    /// <summary>
    /// Mode
    /// </summary>
    internal enum Mode
    {
        /// <summary>
        /// No explicit values are given, so INITIALIZE is 0 and RECOVERY is 1.
        /// </summary>
        INITIALIZE,
        RECOVERY
    }

    /// <summary>
    /// Define Fenlanix Request Message
    /// </summary>
    internal struct FenlanixRequestKey
    {
        /// <summary>
        /// Each value equals the XmlRoot name of the message class with the same name, so renaming
        /// one without the other breaks the link between key and class.
        /// </summary>
        public const string ReqActiveDeviceChanged = "ReqActiveDeviceChanged";
        public const string ReqOutgoingCall        = "ReqOutgoingCall";
        public const string ReqIncomingCall        = "ReqIncomingCall";
        public const string ReqOutCallAccepted     = "ReqOutCallAccepted";
        public const string ReqInCallAccepted      = "ReqInCallAccepted";
        public const string ReqCallEnded           = "ReqCallEnded";
        public const string ReqMuteHeadset         = "ReqMuteHeadset";
        public const string ReqUnmuteHeadset       = "ReqUnmuteHeadset";
        public const string ReqSFLoggedIn          = "ReqSFLoggedIn";
        public const string ReqEstablishConnection = "ReqEstablishConnection";
        public const string ReqHeldCallResumed     = "ReqHeldCallResumed";
        /// <summary>
        /// RespOffHook sits among the outgoing keys even though it uses the Resp prefix rather than
        /// Req.
        /// </summary>
        public const string RespOffHook            = "RespOffHook";
    }
    
    /// <summary>
    /// Define Fenlanix request event key
    /// </summary>
    internal struct FenlanixEventKey
    {
        public const string AckActiveDeviceChanged  = "AckActiveDeviceChanged";
        public const string EvtSocketConnected      = "EvtSocketConnected";
        public const string AckEstablishConnection  = "AckEstablishConnection";
        public const string AckSFLoggedIn           = "AckSFLoggedIn";
        public const string AckHeldCallResumed      = "AckHeldCallResumed";
        public const string AckOutgoingCall         = "AckOutgoingCall";
        public const string AckIncomingCall         = "AckIncomingCall";
        public const string AckOutCallAccepted      = "AckOutCallAccepted";
        public const string AckInCallAccepted       = "AckInCallAccepted";
        public const string AckCallEnded            = "AckCallEnded";
        /// <summary>
        /// The constant names spell HeadSet, but the string values spell Headset, which matches the
        /// XmlRoot of AckMuteHeadSet and AckUnmuteHeadSet; comparisons must use the value, not the
        /// constant name.
        /// </summary>
        public const string AckMuteHeadSet          = "AckMuteHeadset";
        public const string AckUnmuteHeadSet        = "AckUnmuteHeadset";
        public const string EvtHeadsetConnected     = "EvtHeadsetConnected";
        public const string EvtHeadsetDisconnected  = "EvtHeadsetDisconnected";
        public const string EvtOnHook               = "EvtOnHook";
        public const string EvtOffHook              = "EvtOffHook";
        public const string EvtInCallAccepted       = "EvtInCallAccepted";
        public const string EvtCallEnded            = "EvtCallEnded";
        public const string EvtMuteSoftphone        = "EvtMuteSoftphone";
        public const string EvtUnmuteSoftphone      = "EvtUnmuteSoftphone";
    }

    /// <summary>
    /// Response error code
    /// </summary>
    internal enum ErrorCode
    {
        /// <summary>
        /// The codes are explicit and run from 1000 to 1005, so their numbers stay fixed if members
        /// are reordered or inserted.
        /// </summary>
        FenlanixInitializingSdkError = 1000,

        FenlanixCreatingSockError = 1001,

        FenlanixSendError = 1002,

        FenlanixTimeoutError = 1003,

        FenlanixAckError = 1004,

        CausedSystemError = 1005
    };
}
