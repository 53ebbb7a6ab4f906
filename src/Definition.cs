using HeadSet;
using System.Xml.Serialization;

namespace HeadSets.Fenlanix
{
    #region Request

    /// <summary>
    /// SeCom Softphone SDK
    /// </summary>
    [XmlRoot("SeComSFSDK")]
    public class SEComSFSdk : IXml
    {
        /// <summary>
        /// Port number
        /// </summary>
        [XmlElement("PortNumber")]
        public int PortNumber { get; set; }
    }

    /// <summary>
    /// ReqActiveDeviceChanged
    /// </summary>
    [XmlRoot("ReqActiveDeviceChanged")]
    public class ReqActiveDeviceChanged : IXml
    {
        /// <summary>
        /// Req Id
        /// </summary>
        [XmlElement("ReqID")]
        public int ReqId { get; set; }

        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// HD Status
        /// </summary>
        [XmlElement("HSSTATUS")]
        public int HDStatus { get; set; }

        /// <summary>
        /// Headset Path
        /// </summary>
        [XmlElement("HeadsetPath")]
        public string HeadsetPath { get; set; }
    }

    /// <summary>
    /// ReqOutgoingCall
    /// </summary>
    [XmlRoot("ReqOutgoingCall")]
    public class ReqOutgoingCall : IXml
    {
        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// Call Id
        /// </summary>
        [XmlElement("CallID")]
        public int CallId { get; set; }

        /// <summary>
        /// Caller name
        /// </summary>
        [XmlElement("CallerName")]
        public string CallerName { get; set; }

        /// <summary>
        /// Req Id
        /// </summary>
        [XmlElement("ReqID")]
        public int ReqId { get; set; }
    }

    /// <summary>
    /// ReqIncomingCall
    /// </summary>
    [XmlRoot("ReqIncomingCall")]
    public class ReqIncomingCall : IXml
    {
        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// Call Id
        /// </summary>
        [XmlElement("CallID")]
        public int CallId { get; set; }

        /// <summary>
        /// Caller name
        /// </summary>
        [XmlElement("CallerName")]
        public string CallerName { get; set; }

        /// <summary>
        /// Req Id
        /// </summary>
        [XmlElement("ReqID")]
        public int ReqId { get; set; }
    }

    /// <summary>
    /// ReqOutCallAccepted
    /// </summary>
    [XmlRoot("ReqOutCallAccepted")]
    public class ReqOutCallAccepted : IXml
    {
        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// Call Id
        /// </summary>
        [XmlElement("CallID")]
        public int CallId { get; set; }

        /// <summary>
        /// Req Id
        /// </summary>
        [XmlElement("ReqID")]
        public int ReqId { get; set; }
    }

    /// <summary>
    /// ReqInCallAccepted
    /// </summary>
    [XmlRoot("ReqInCallAccepted")]
    public class ReqInCallAccepted : IXml
    {
        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// Call Id
        /// </summary>
        [XmlElement("CallID")]
        public int CallId { get; set; }

        /// <summary>
        /// Req Id
        /// </summary>
        [XmlElement("ReqID")]
        public int ReqId { get; set; }
    }

    /// <summary>
    /// ReqCallEnded
    /// </summary>
    [XmlRoot("ReqCallEnded")]
    public class ReqCallEnded : IXml
    {
        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// Call Id
        /// </summary>
        [XmlElement("CallID")]
        public int CallId { get; set; }

        /// <summary>
        /// Req Id
        /// </summary>
        [XmlElement("ReqID")]
        public int ReqId { get; set; }
    }

    /// <summary>
    /// ReqMuteHeadset
    /// </summary>
    [XmlRoot("ReqMuteHeadset")]
    public class ReqMuteHeadset : IXml
    {
        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// Req Id
        /// </summary>
        [XmlElement("ReqID")]
        public int ReqId { get; set; }
    }

    /// <summary>
    /// ReqUnmuteHeadset
    /// </summary>
    [XmlRoot("ReqUnmuteHeadset")]
    public class ReqUnmuteHeadset : IXml
    {
        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// Req Id
        /// </summary>
        [XmlElement("ReqID")]
        public int ReqId { get; set; }
    }

    /// <summary>
    /// ReqSFLoggedIn
    /// </summary>
    [XmlRoot("ReqSFLoggedIn")]
    public class ReqSFLoggedIn : IXml
    {
        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// Req Id
        /// </summary>
        [XmlElement("ReqID")]
        public int ReqId { get; set; }
    }

    /// <summary>
    /// ReqEstablishConnection
    /// </summary>
    [XmlRoot("ReqEstablishConnection")]
    public class ReqEstablishConnection : IXml
    {
        /// <summary>
        /// SF Name
        /// </summary>
        [XmlElement("SFName")]
        public string SFName { get; set; }

        /// <summary>
        /// SF Icon Image
        /// </summary>
        [XmlElement("SFIconImage")]
        public string SFIconImage { get; set; }

        /// <summary>
        /// Mute Support
        /// </summary>
        [XmlElement("MuteSupport")]
        public string MuteSupport { get; set; }

        /// <summary>
        /// Redial Support
        /// </summary>
        [XmlElement("RedialSupport")]
        public string RedialSupport { get; set; }

        /// <summary>
        /// Off Hook Support
        /// </summary>
        [XmlElement("OffHookSupport")]
        public string OffHookSupport { get; set; }
    }

    /// <summary>
    /// ReqHeldCallResumed
    /// </summary>
    [XmlRoot("ReqHeldCallResumed")]
    public class ReqHeldCallResumed : IXml
    {
        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// Req Id
        /// </summary>
        [XmlElement("ReqID")]
        public int ReqId { get; set; }

        /// <summary>
        /// Call Id
        /// </summary>
        [XmlElement("CallID")]
        public int CallId { get; set; }
    }

    /// <summary>
    /// RespOffHook
    /// </summary>
    [XmlRoot("RespOffHook")]
    public class RespOffHook : IXml, IAckXml
    {
        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// Id For Response
        /// </summary>
        [XmlElement("IDForResponse")]
        public string IdForResponse { get; set; }

        /// <summary>
        /// Return Code
        /// </summary>
        [XmlElement("ReturnCode")]
        public int ReturnCode { get; set; }
    }

    #endregion
    #region Responses

    /// <summary>
    /// AckActiveDeviceChanged
    /// </summary>
    [XmlRoot("AckActiveDeviceChanged")]
    public class AckActiveDeviceChanged : IXml, IAckXml
    {
        /// <summary>
        /// Req Id
        /// </summary>
        [XmlElement("ReqID")]
        public int ReqId { get; set; }

        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// HS Status
        /// </summary>
        [XmlElement("HSSTATUS")]
        public int HSStatus { get; set; }

        /// <summary>
        /// Headset Path
        /// </summary>
        [XmlElement("HeadsetPath")]
        public string HeadsetPath { get; set; }

        /// <summary>
        /// Return Code
        /// </summary>
        [XmlElement("ReturnCode")]
        public int ReturnCode { get; set; }
    }

    /// <summary>
    /// EvtSocketConnected
    /// </summary>
    [XmlRoot("EvtSocketConnected")]
    public class EvtSocketConnected : IXml, IAckXml
    {
        /// <summary>
        /// Return Code
        /// </summary>
        [XmlElement("ReturnCode")]
        public int ReturnCode { get; set; }
    }

    /// <summary>
    /// AckEstablishConnection
    /// </summary>
    [XmlRoot("AckEstablishConnection")]
    public class AckEstablishConnection : IXml, IAckXml
    {
        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// Req Id
        /// </summary>
        [XmlElement("ReqID")]
        public int ReqId { get; set; }

        /// <summary>
        /// Return Code
        /// </summary>
        [XmlElement("ReturnCode")]
        public int ReturnCode { get; set; }
    }

    /// <summary>
    /// AckSFLoggedIn
    /// </summary>
    [XmlRoot("AckSFLoggedIn")]
    public class AckSFLoggedIn : IXml, IAckXml
    {
        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// Req Id
        /// </summary>
        [XmlElement("ReqID")]
        public int ReqId { get; set; }

        /// <summary>
        /// Return Code
        /// </summary>
        [XmlElement("ReturnCode")]
        public int ReturnCode { get; set; }
    }

    /// <summary>
    /// AckHeldCallResumed
    /// </summary>
    [XmlRoot("AckHeldCallResumed")]
    public class AckHeldCallResumed : IXml, IAckXml
    {
        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// Req Id
        /// </summary>
        [XmlElement("ReqID")]
        public int ReqId { get; set; }

        /// <summary>
        /// Call Id
        /// </summary>
        [XmlElement("CallID")]
        public int CallId { get; set; }

        /// <summary>
        /// Return Code
        /// </summary>
        [XmlElement("ReturnCode")]
        public int ReturnCode { get; set; }
    }

    /// <summary>
    /// AckOutgoingCall
    /// </summary>
    [XmlRoot("AckOutgoingCall")]
    public class AckOutgoingCall : IXml, IAckXml
    {
        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// Req Id
        /// </summary>
        [XmlElement("ReqID")]
        public int ReqId { get; set; }

        /// <summary>
        /// Call Id
        /// </summary>
        [XmlElement("CallID")]
        public int CallId { get; set; }

        /// <summary>
        /// Return Code
        /// </summary>
        [XmlElement("ReturnCode")]
        public int ReturnCode { get; set; }
    }

    /// <summary>
    /// AckIncomingCall
    /// </summary>
    [XmlRoot("AckIncomingCall")]
    public class AckIncomingCall : IXml, IAckXml
    {
        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// Req Id
        /// </summary>
        [XmlElement("ReqID")]
        public int ReqId { get; set; }

        /// <summary>
        /// Call Id
        /// </summary>
        [XmlElement("CallID")]
        public int CallId { get; set; }

        /// <summary>
        /// Return Code
        /// </summary>
        [XmlElement("ReturnCode")]
        public int ReturnCode { get; set; }
    }

    /// <summary>
    /// AckOutCallAccepted
    /// </summary>
    [XmlRoot("AckOutCallAccepted")]
    public class AckOutCallAccepted : IXml, IAckXml
    {
        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// Req Id
        /// </summary>
        [XmlElement("ReqID")]
        public int ReqId { get; set; }

        /// <summary>
        /// Call Id
        /// </summary>
        [XmlElement("CallID")]
        public int CallId { get; set; }

        /// <summary>
        /// Return Code
        /// </summary>
        [XmlElement("ReturnCode")]
        public int ReturnCode { get; set; }
    }

    /// <summary>
    /// AckInCallAccepted
    /// </summary>
    [XmlRoot("AckInCallAccepted")]
    public class AckInCallAccepted : IXml, IAckXml
    {
        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// Req Id
        /// </summary>
        [XmlElement("ReqID")]
        public int ReqId { get; set; }

        /// <summary>
        /// Call Id
        /// </summary>
        [XmlElement("CallID")]
        public int CallId { get; set; }

        /// <summary>
        /// Return Code
        /// </summary>
        [XmlElement("ReturnCode")]
        public int ReturnCode { get; set; }
    }

    /// <summary>
    /// AckCallEnded
    /// </summary>
    [XmlRoot("AckCallEnded")]
    public class AckCallEnded : IXml, IAckXml
    {
        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// Req Id
        /// </summary>
        [XmlElement("ReqID")]
        public int ReqId { get; set; }

        /// <summary>
        /// Call Id
        /// </summary>
        [XmlElement("CallID")]
        public int CallId { get; set; }

        /// <summary>
        /// Return Code
        /// </summary>
        [XmlElement("ReturnCode")]
        public int ReturnCode { get; set; }
    }

    /// <summary>
    /// AckMuteHeadSet
    /// </summary>
    [XmlRoot("AckMuteHeadset")]
    public class AckMuteHeadSet : IXml, IAckXml
    {
        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// Req Id
        /// </summary>
        [XmlElement("ReqID")]
        public int ReqId { get; set; }

        /// <summary>
        /// Return Code
        /// </summary>
        [XmlElement("ReturnCode")]
        public int ReturnCode { get; set; }

    }

    /// <summary>
    /// AckUnmuteHeadSet
    /// </summary>
    [XmlRoot("AckUnmuteHeadset")]
    public class AckUnmuteHeadSet : IXml, IAckXml
    {
        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// Req Id
        /// </summary>
        [XmlElement("ReqID")]
        public int ReqId { get; set; }

        /// <summary>
        /// Return Code
        /// </summary>
        [XmlElement("ReturnCode")]
        public int ReturnCode { get; set; }
    }

    /// <summary>
    /// EvtHeadsetConnected
    /// </summary>
    [XmlRoot("EvtHeadsetConnected")]
    public class EvtHeadsetConnected : IXml
    {
        /// <summary>
        /// Headset Name
        /// </summary>
        [XmlElement("HeadsetName")]
        public string HeadsetName { get; set; }

        /// <summary>
        /// HeadsetType
        /// </summary>
        [XmlElement("HeadsetType")]
        public string HeadsetType { get; set; }

        /// <summary>
        /// Headset Path
        /// </summary>
        [XmlElement("HeadsetPath")]
        public string HeadsetPath { get; set; }
    }

    /// <summary>
    /// EvtHeadsetDisconnected
    /// </summary>
    [XmlRoot("EvtHeadsetDisconnected")]
    public class EvtHeadsetDisconnected : IXml
    {
        /// <summary>
        /// Headset Name
        /// </summary>
        [XmlElement("HeadsetName")]
        public string HeadsetName { get; set; }

        /// <summary>
        /// HeadsetType
        /// </summary>
        [XmlElement("HeadsetType")]
        public string HeadsetType { get; set; }

        /// <summary>
        /// Headset Path
        /// </summary>
        [XmlElement("HeadsetPath")]
        public string HeadsetPath { get; set; }
    }

    /// <summary>
    /// EvtOnHook
    /// </summary>
    [XmlRoot("EvtOnHook")]
    public class EvtOnHook : IXml
    {
        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// Id For Response
        /// </summary>
        [XmlElement("IDForResponse")]
        public string IdForResponse { get; set; }

        /// <summary>
        /// Headset Path
        /// </summary>
        [XmlElement("HeadsetPath")]
        public string HeadsetPath { get; set; }
    }

    /// <summary>
    /// EvtOffHook
    /// </summary>
    [XmlRoot("EvtOffHook")]
    public class EvtOffHook : IXml
    {
        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// Id For Response
        /// </summary>
        [XmlElement("IDForResponse")]
        public string IdForResponse { get; set; }

        /// <summary>
        /// Headset Path
        /// </summary>
        [XmlElement("HeadsetPath")]
        public string HeadsetPath { get; set; }
    }

    /// <summary>
    /// EvtInCallAccepted
    /// </summary>
    [XmlRoot("EvtInCallAccepted")]
    public class EvtInCallAccepted : IXml
    {
        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// Call Id
        /// </summary>
        [XmlElement("CallID")]
        public int CallId { get; set; }

        /// <summary>
        /// Headset Path
        /// </summary>
        [XmlElement("HeadsetPath")]
        public string HeadsetPath { get; set; }
    }

    /// <summary>
    /// EvtCallEnded
    /// </summary>
    [XmlRoot("EvtCallEnded")]
    public class EvtCallEnded : IXml
    {
        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// Call Id
        /// </summary>
        [XmlElement("CallID")]
        public int CallId { get; set; }

        /// <summary>
        /// Headset Path
        /// </summary>
        [XmlElement("HeadsetPath")]
        public string HeadsetPath { get; set; }
    }

    /// <summary>
    /// EvtMuteSoftphone
    /// </summary>
    [XmlRoot("EvtMuteSoftphone")]
    public class EvtMuteSoftphone : IXml
    {
        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// Headset Path
        /// </summary>
        [XmlElement("HeadsetPath")]
        public string HeadsetPath { get; set; }
    }

    /// <summary>
    /// EvtUnmuteSoftphone
    /// </summary>
    [XmlRoot("EvtUnmuteSoftphone")]
    public class EvtUnmuteSoftphone : IXml
    {
        /// <summary>
        /// SF Id
        /// </summary>
        [XmlElement("SFID")]
        public int SFId { get; set; }

        /// <summary>
        /// Headset Path
        /// </summary>
        [XmlElement("HeadsetPath")]
        public string HeadsetPath { get; set; }
    }
    #endregion
}
