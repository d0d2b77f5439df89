/*
 * Reads disk drive details from WMI and joins rows from separate WMI classes only by their
 * enumeration order, so the nth row of each query is treated as the same drive and stored under
 * dictionary key n. Main returns SimpleCheck's result as the process exit code, which depends only
 * on the failure-prediction flag of drive 0. DoMain builds the same dictionary and then decodes
 * the VendorSpecific byte blobs of the failure-predict data and threshold classes into
 * per-attribute values. It prints a table for each drive and then waits for input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace smart_status_windows
{
    internal static class SmartMetric
    {
        /// <summary>
        /// DoMain is not called from here, so the process only produces the exit code.
        /// </summary>
        private static int Main()
        {
            return SimpleCheck();
        }

        /// <summary>
        /// Returns 0 when drive 0 has no predicted failure, 1 when it does, and 3 when a WMI call
        /// throws ManagementException. Other exceptions are not caught here and propagate out.
        /// </summary>
        private static int SimpleCheck()
        {
            try
            {
                var dicDrives = new Dictionary<int, Hdd>();

                var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");

                // The single-element array serves as a shared row counter. It is reset to 0 before
                // each query so that every query's rows line up with keys 0, 1, 2 and so on.
                int[] iDriveIndex = {0};
                foreach (Hdd drive in searcher.Get().Cast<ManagementObject>().Select(drive => new Hdd
                {
                    Model = drive["Model"].ToString().Trim(),
                    Type = drive["InterfaceType"].ToString().Trim()
                }))
                {
                    dicDrives.Add(iDriveIndex[0], drive);
                    iDriveIndex[0]++;
                }

                var searcher2 = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");

                iDriveIndex[0] = 0;
                // TakeWhile stops after one row per drive, so any extra Win32_PhysicalMedia rows
                // are ignored. If there are fewer rows than drives, the later drives keep their
                // default Serial.
                foreach (ManagementObject drive in searcher2.Get().Cast<ManagementObject>()
                    .TakeWhile(drive => iDriveIndex[0] < dicDrives.Count))
                {
                    // A missing (null) SerialNumber is stored as "None".
                    dicDrives[iDriveIndex[0]].Serial = drive["SerialNumber"]?.ToString().Trim() ?? "None";
                    iDriveIndex[0]++;
                }

                // The Query set in the initializer replaces the Win32_DiskDrive text. The search
                // therefore reads MSStorageDriver_FailurePredictStatus from the root\wmi
                // namespace.
                var searcher3 = new ManagementObjectSearcher("Select * from Win32_DiskDrive")
                {
                    Scope = new ManagementScope(@"\root\wmi"),
                    Query = new ObjectQuery("Select * from MSStorageDriver_FailurePredictStatus")
                };

                iDriveIndex[0] = 0;
                foreach (var drive in searcher3.Get().Cast<ManagementObject>())
                {
                    // IsOk is the inverse of PredictFailure. If this query returns more rows than
                    // there are drives, the dictionary lookup throws.
                    dicDrives[iDriveIndex[0]].IsOk = !(bool) drive.Properties["PredictFailure"].Value;
                    iDriveIndex[0]++;
                }

                // With no drives in the dictionary, looking up key 0 throws KeyNotFoundException
                // rather than returning a status code.
                return Status(dicDrives[0]);
            }
            catch (ManagementException)
            {
                return 3;
            }
        }

        public static void DoMain()
        {
            try
            {
                var dicDrives = new Dictionary<int, Hdd>();

                var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");

                int[] iDriveIndex = {0};
                foreach (ManagementObject drive in searcher.Get())
                {
                    var hdd = new Hdd
                    {
                        Model = drive["Model"].ToString().Trim(),
                        Type = drive["InterfaceType"].ToString().Trim()
                    };
                    dicDrives.Add(iDriveIndex[0], hdd);
                    iDriveIndex[0]++;
                }

                var searcher2 = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");

                iDriveIndex[0] = 0;
                foreach (ManagementObject drive in searcher2.Get().Cast<ManagementObject>()
                    .TakeWhile(drive => iDriveIndex[0] < dicDrives.Count))
                {
                    dicDrives[iDriveIndex[0]].Serial = drive["SerialNumber"]?.ToString().Trim() ?? "None";
                    iDriveIndex[0]++;
                }

                // This one searcher is reused for three root\wmi classes by swapping Query. Each
                // of those passes relies on the same row order as Win32_DiskDrive.
                var searcher3 = new ManagementObjectSearcher("Select * from Win32_DiskDrive");
                searcher3.Scope = new ManagementScope(@"\root\wmi");
                searcher3.Query = new ObjectQuery("Select * from MSStorageDriver_FailurePredictStatus");

                iDriveIndex[0] = 0;
                foreach (ManagementObject drive in searcher3.Get())
                {
                    dicDrives[iDriveIndex[0]].IsOk = !(bool) drive.Properties["PredictFailure"].Value;
                    iDriveIndex[0]++;
                }

                searcher3.Query = new ObjectQuery("Select * from MSStorageDriver_FailurePredictData");

                iDriveIndex[0] = 0;
                foreach (byte[] data in searcher3.Get().Cast<ManagementObject>()
                    .Select(data => (byte[]) data.Properties["VendorSpecific"].Value))
                {
                    // The blob holds up to 30 entries of 12 bytes each, starting at offset 2.
                    // Within an entry, byte 0 is the attribute id, bit 0 of byte 2 is the failure
                    // flag, byte 3 is current, byte 4 is worst, and bytes 5 to 8 are the raw Int32
                    // in machine byte order. For example, entry i=1 has its id at byte 14, current
                    // at 17, and raw bytes at 19 to 22.
                    for (int i = 0; i < 30; i++)
                    {
                        // Any exception while handling one entry, such as an index past the end of
                        // a short blob, skips that entry and moves on to the next slot.
                        try
                        {
                            var attribute = (int) data[i*12 + 2];
                            bool predictFailure = (data[i*12 + 4] & 1) == 1;
                            var current = (int) data[i*12 + 5];
                            var worst = (int) data[i*12 + 6];
                            int rawData = BitConverter.ToInt32(data, i*12 + 7);
                            // An id of 0 marks an empty slot. It is checked only after the other
                            // bytes have been read.
                            if (attribute == 0)
                            {
                                continue;
                            }
                            // The entry is looked up by attribute id, not by slot position, so
                            // slot order in the blob does not matter.
                            Smart currentAttribute = dicDrives[iDriveIndex[0]].Attributes[attribute];
                            currentAttribute.Current = current;
                            currentAttribute.Worst = worst;
                            currentAttribute.Data = rawData;
                            currentAttribute.IsOk = !predictFailure;
                        }
                        catch
                        {
                        }
                    }
                    iDriveIndex[0]++;
                }

                searcher3.Query = new ObjectQuery("Select * from MSStorageDriver_FailurePredictThresholds");

                iDriveIndex[0] = 0;
                foreach (byte[] data in searcher3.Get().Cast<ManagementObject>()
                    .Select(data => (byte[]) data.Properties["VendorSpecific"].Value))
                {
                    for (int i = 0; i < 30; i++)
                    {
                        try
                        {
                            // The threshold blob uses the same 12-byte stride. For entry i, the id
                            // is at i*12+2 and the threshold at i*12+3; for i=0 these are bytes 2
                            // and 3.
                            var attribute = (int) data[i*12 + 2];
                            var threshold = (int) data[i*12 + 3];
                            if (attribute == 0)
                            {
                                continue;
                            }
                            dicDrives[iDriveIndex[0]].Attributes[attribute].Threshold = threshold;
                        }
                        catch
                        {
                        }
                    }
                    iDriveIndex[0]++;
                }

                foreach (KeyValuePair<int, Hdd> drive in dicDrives)
                {
                    Console.WriteLine("-----------------------------------------------------");
                    // Placeholder {0} receives OK or BAD for the drive, while serial, model and
                    // type are concatenated directly into the format string.
                    Console.WriteLine(" DRIVE ({0}): " + drive.Value.Serial + " - " + drive.Value.Model + " - " +
                                      drive.Value.Type, drive.Value.IsOk ? "OK" : "BAD");
                    Console.WriteLine("-----------------------------------------------------");
                    Console.WriteLine("");
                    Console.WriteLine("ID                   Current  Worst  Threshold  Data  Status");

                    foreach (KeyValuePair<int, Smart> attribute in drive.Value.Attributes)
                    {
                        // Only attributes reporting HasData are printed. The Status column shows
                        // OK or is left blank.
                        if (attribute.Value.HasData)
                        {
                            Console.WriteLine("{0}\t {1}\t {2}\t {3}\t " + attribute.Value.Data + " " +
                                              (attribute.Value.IsOk ? "OK" : ""), attribute.Value.Attribute,
                                attribute.Value.Current,
                                attribute.Value.Worst, attribute.Value.Threshold);
                        }
                    }
                }

                // Blocks until a line is read from standard input.
                Console.ReadLine();
            }
            catch (ManagementException)
            {
            }
        }

        /// <summary>
        /// Maps the drive's prediction flag to an exit code: 1 when a failure is predicted,
        /// otherwise 0.
        /// </summary>
        private static int Status(Hdd drive)
        {
            if (!drive.IsOk)
                return 1;
            return 0;
        }
    }
}
