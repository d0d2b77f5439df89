/*
 * Holds one snapshot of system metrics and turns it into an XML tree with LINQ to XML. Each info
 * class builds its own element in ToXML, and SystemMetricsEventArgs.ToXML nests those elements
 * under a SystemMetrics root, so the whole object graph serializes in one call. Classes that hold
 * lists emit one child element per item.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace DotNetXmppPipe
{
    public class SystemMetricsEventArgs : EventArgs
    {
        public float CpuUsage { get; set; } = 0.0F;

        public UInt64 TotalMemoryMB { get; set; } = 0;

        public UInt64 UsedMemoryMB { get; set; } = 0;

        public SystemDiskInfo SystemDiskInfo { get; set; }

        public HardwareInfo HardwareInfo { get; set; }

        public EndUserInfo EndUserInfo { get; set; }

        public NetworkInfo NetworkInfo { get; set; }

        public WindowsUpdateStatus WindowsUpdateStatus { get; set; }

        public ServiceList ServiceList { get; set; }

        public SystemProcessInfo SystemProcessInfo { get; set; }

        /// <summary>
        /// Null sections are skipped because LINQ to XML ignores null content, so the root then
        /// holds only the three scalar elements. The child order is fixed here and differs from the
        /// property order: hardware, user, network, services, disk, processes, updates.
        /// </summary>
        public XElement ToXML()
        {
            // LINQ to XML writes numeric values culture-invariantly, so a CpuUsage of 12.5 stays
            // "12.5" whatever the machine's locale.
            var xml = new XElement("SystemMetrics",
                    new XElement("CpuUsage", CpuUsage),
                    new XElement("TotalMemoryMB", TotalMemoryMB),
                    new XElement("UsedMemoryMB", UsedMemoryMB),
                    HardwareInfo?.ToXML(), EndUserInfo?.ToXML(),
                    NetworkInfo?.ToXML(), ServiceList?.ToXML(),
                    SystemDiskInfo?.ToXML(), SystemProcessInfo?.ToXML(),
                    WindowsUpdateStatus?.ToXML()
                );
            return xml;
        }
    }

    public class HardwareInfo
    {
        public String Vendor { get; set; }

        public String CpuModel { get; set; }

        public String Model { get; set; }

        public UInt64 MemoryAmount { get; set; } = 0;

        public String SystemDrive { get; set; }

        public String BiosVersion { get; set; }

        public String BiosSerialNumber { get; set; }

        public String OSVersion { get; set; }

        /// <summary>
        /// A null string property still yields its element, just empty, so consumers always see all
        /// eight tags.
        /// </summary>
        public XElement ToXML()
        {
            var xml = new XElement("HardwareInfo",
                new XElement("Vendor", Vendor),
                new XElement("CpuModel", CpuModel),
                new XElement("Model", Model),
                new XElement("MemoryAmount", MemoryAmount),
                new XElement("SystemDrive", SystemDrive),
                new XElement("BiosVersion", BiosVersion),
                new XElement("BiosSerialNumber", BiosSerialNumber),
                new XElement("OSVersion", OSVersion));

            return xml;
        }
    }

    public class ServiceInfo
    {
        public UInt64 Pid { get; set; }
        public String Name { get; set; }
        public String DisplayName { get; set; }
        public String Status { get; set; }

        public String StartMode { get; set; }
        public bool DelayedAutoStart { get; set; }

        /// <summary>
        /// The element is named PID, not Pid, and the bool becomes lowercase "true" or "false". The
        /// element order is Name, PID, DisplayName, StartMode, Status, DelayedAutoStart.
        /// </summary>
        public XElement ToXML()
        {
            var xml = new XElement("ServiceInfo",
                new XElement("Name", Name),
                new XElement("PID", Pid),
                new XElement("DisplayName", DisplayName),
                new XElement("StartMode", StartMode),
                new XElement("Status", Status),
                new XElement("DelayedAutoStart", DelayedAutoStart));
            return xml;
        }
    }

    public class ServiceList
    {
        /// <summary>
        /// With the default empty list this yields an empty ServiceList element. It relies on
        /// Services being non-null.
        /// </summary>
        public XElement ToXML()
        {
            var xml = new XElement("ServiceList",
                Services.Select(svc => svc.ToXML()));
            return xml;
        }

        public System.Collections.Generic.List<ServiceInfo> Services { get; set; } =
            new System.Collections.Generic.List<ServiceInfo>();
    }

    public class EndUserInfo
    {
        public String LastLoggedInUser { get; set; }
        public DateTime LastOnline { get; set; }

        public DateTime LastAccessed { get; set; }

        public DateTime LastBootTime { get; set; }

        /// <summary>
        /// The "o" format writes round-trip ISO 8601 with seven fractional digits, plus a Z or an
        /// offset according to the DateTime's Kind. Unset properties emit DateTime.MinValue rather
        /// than being left out.
        /// </summary>
        public XElement ToXML()
        {
            var xml = new XElement("EndUserInfo",
                new XElement("LastLoggedInUser", LastLoggedInUser),
                new XElement("LastOnline", LastOnline.ToString("o")),
                new XElement("LastAccessed", LastAccessed.ToString("o")),
                new XElement("LastBootTime", LastBootTime.ToString("o")));
            return xml;
        }
    }

    public class NetworkInfo
    {
        public System.Collections.Generic.List<SystemMetrics.NetworkCard> NetworkCards { get; set; } =
            new System.Collections.Generic.List<SystemMetrics.NetworkCard>();

        /// <summary>
        /// Each NetworkCard's own ToXML does the serializing. An empty list gives an empty
        /// NetworkInfo element.
        /// </summary>
        public XElement ToXML()
        {
            var xml = new XElement("NetworkInfo",
                NetworkCards.Select(nc => nc.ToXML()));
            return xml;
        }
    }
}
