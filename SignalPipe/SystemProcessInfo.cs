/*
 * Collects per-process figures in ProcessInfo records and serializes the list as a
 * SystemProcessInfo element with one Process child per entry. ToXML builds each Process element
 * inline, since the record has no serializer of its own.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Xml.Linq;

namespace DotNetXmppPipe
{
    public class SystemProcessInfo
    {
        public List<ProcessInfo> Processes { get; set; } = new List<ProcessInfo>();

        public XElement ToXML()
        {
            return new XElement("SystemProcessInfo",
                Processes.Select(proc => new XElement("Process",
                    new XElement("PID", proc.PID),
                    new XElement("Name", proc.Name),
                    new XElement("CpuUsage", proc.CpuUsage),
                    new XElement("MemoryUsage", proc.MemoryUsage)
                ))
            );
        }

        public class ProcessInfo
        {
            public int PID { get; set; }
            public string Name { get; set; }
            public double CpuUsage { get; set; }
            public long MemoryUsage { get; set; }
            /// <summary>
            /// ToXML does not emit this value.
            /// </summary>
            public double AltCpuUsage { get; set; }
        }
    }
}
