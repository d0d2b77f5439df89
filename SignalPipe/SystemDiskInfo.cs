/*
 * Models a machine's disks as a list of DiskDevice records and turns them into XML.
 * SystemDiskInfo.ToXML wraps one DiskInfo element per disk, in list order, and each DiskInfo is
 * built by DiskDevice.ToXML from its five properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Xml.Linq;

namespace DotNetXmppPipe
{
    public class SystemDiskInfo
    {
        public List<DiskDevice> Disks { get; set; } = new List<DiskDevice>();

        public XElement ToXML()
        {
            // An empty Disks list yields a bare SystemDiskInfo element with no children.
            return new XElement("SystemDiskInfo",
                Disks.Select(disk => disk.ToXML())
            );
        }

        public class DiskDevice
        {
            public string DriveLetter { get; set; }
            public UInt64 TotalSpaceMB { get; set; }
            public UInt64 FreeSpaceMB { get; set; }
            public string FileSystem { get; set; }
            public string DriveType { get; set; }

            public XElement ToXML()
            {
                // Sizes are written as plain invariant integers. A null string property gives an
                // empty child element, not a missing one.
                return new XElement("DiskInfo",
                    new XElement("DriveLetter", DriveLetter),
                    new XElement("TotalSpaceMB", TotalSpaceMB),
                    new XElement("FreeSpaceMB", FreeSpaceMB),
                    new XElement("FileSystem", FileSystem),
                    new XElement("DriveType", DriveType)
                );
            }
        }
    }
}
