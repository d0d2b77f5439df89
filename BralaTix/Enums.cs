/*
 * Defines integer-backed enums for message categories, monitoring events and process lifecycle
 * states; each starts at zero, and the rest take consecutive values in declaration order.
 */
namespace BralaTix
{
    public enum MessageType : int
    {
        Signalling = 0,
        Controller,
        Monitoring,
        Stats
    }

    public enum MonitoringEvent : int
    {
        RemoteDesktopSocketConnected = 0,
        RemoteDesktopSocketClosed,
        XXXRTDevDebug
    }

    public enum ProcessState : int
    {
        Inactive = 0,
        Starting,
        XmppConnecting,
        XmppConnected,
        PipeConnecting,
        PipeConnected,
        PipeClosed,
        XmppClosed,
        Closing,
        Closed,
        Error
    }
}
