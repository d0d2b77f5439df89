/*
 * Holds the result of a Windows Update check and serializes four of its properties to a
 * WindowsUpdateStatus element. IsInitialized is kept on the object but not written.
 */
using System;
using System.Management;
using System.Xml.Linq;

namespace DotNetXmppPipe
{
    public class WindowsUpdateStatus
    {
        public bool UpdatesAvailable { get; set; } = false;
        public bool RestartRequired { get; set; }
        public string StatusMessage { get; set; }
        public bool IsInitialized { get; set; } = false;
        public DateTime? LastChecked { get; set; } = null;

        public XElement ToXML()
        {
            return new XElement("WindowsUpdateStatus",
                new XElement("UpdatesAvailable", UpdatesAvailable),
                new XElement("RestartRequired", RestartRequired),
                new XElement("StatusMessage", StatusMessage ?? ""),
                new XElement("LastChecked", LastChecked?.ToString("o") ?? "")
            );
        }
    }
}
