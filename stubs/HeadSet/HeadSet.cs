// Stands in for the host softphone's headset framework: only what the back end calls, and the
// public methods through which the host drives a back end.
using System;
using System.Collections.Generic;

namespace HeadSet
{
    /// <summary>
    /// Message that travels as XML
    /// </summary>
    public interface IXml
    {
    }

    /// <summary>
    /// Events a back end reports to the host
    /// </summary>
    public enum HeadSetEvent
    {
        InitializedSucceeded,
        InitializeError,
        CompleteSucceeded,
        ActionError,
        ActionOutCallAccepted,
        EventOutCallStart,
        EventInCallStart,
        EventInCallAccepted,
        EventCallEnded,
        EventMuteOn,
        EventMuteOff,
        EventHookSwitch,
        EventMuteSwitch
    }

    /// <summary>
    /// Call state the host last asked for
    /// </summary>
    public enum HeadSetPhoneStatus
    {
        Unknown,
        Idle,
        OutCalling,
        InCalling,
        OutCalled
    }

    /// <summary>
    /// Mute state the host last asked for
    /// </summary>
    public enum HeadSetMuteStatus
    {
        MuteOn,
        MuteOff
    }

    public static class LogExtension
    {
    }

    public static class HeadSetMgr
    {
    }

    /// <summary>
    /// Base of every headset back end: the host calls the public methods, a back end overrides the Act methods.
    /// </summary>
    public abstract class HeadSet
    {
        public event EventHandler<HeadSetEvent> HeadSetEventOccurred;

        public HeadSetPhoneStatus HeadSetPhoneStatus { get; private set; } = HeadSetPhoneStatus.Unknown;

        public HeadSetMuteStatus HeadSetMuteStatus { get; private set; } = HeadSetMuteStatus.MuteOff;

        public abstract IEnumerable<string> HeadSetVids { get; }

        public int Initialize() => ActInitialize();

        public int Complete() => ActComplete();

        public int DeviceChanged(string vid, string pid) => ActDeviceChanged(vid, pid);

        public int OutgoingCall()
        {
            HeadSetPhoneStatus = HeadSetPhoneStatus.OutCalling;
            return ActOutgoingCall();
        }

        public int AcceptOutgoingCall()
        {
            HeadSetPhoneStatus = HeadSetPhoneStatus.OutCalled;
            return ActAcceptOutgoingCall();
        }

        public int IncomingCall()
        {
            HeadSetPhoneStatus = HeadSetPhoneStatus.InCalling;
            return ActIncomingCall();
        }

        public int AcceptIncomingCall() => ActAcceptIncomingCall();

        public int EndCall()
        {
            HeadSetPhoneStatus = HeadSetPhoneStatus.Idle;
            return ActEndCall();
        }

        public int MuteOn()
        {
            HeadSetMuteStatus = HeadSetMuteStatus.MuteOn;
            return ActMuteOn();
        }

        public int MuteOff()
        {
            HeadSetMuteStatus = HeadSetMuteStatus.MuteOff;
            return ActMuteOff();
        }

        protected abstract int ActInitialize();

        protected abstract int ActComplete();

        protected abstract int ActDeviceChanged(string vid, string pid);

        protected abstract int ActOutgoingCall();

        protected abstract int ActAcceptOutgoingCall();

        protected abstract int ActIncomingCall();

        protected abstract int ActAcceptIncomingCall();

        protected abstract int ActEndCall();

        protected abstract int ActMuteOn();

        protected abstract int ActMuteOff();

        protected void OnHeadSetEventOccurred(HeadSetEvent headSetEvent)
        {
            if (headSetEvent == HeadSetEvent.InitializedSucceeded)
            {
                HeadSetPhoneStatus = HeadSetPhoneStatus.Idle;
            }

            HeadSetEventOccurred?.Invoke(this, headSetEvent);
        }
    }
}
