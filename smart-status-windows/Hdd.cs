using System.Collections.Generic;

namespace smart_status_windows
{
    public class Hdd
    {
        public string Model { get; set; }
        public string Type { get; set; }
        public string Serial { get; set; }
        public bool IsOk { get; set; }

        // One entry for each standard SMART attribute id.
        public Dictionary<int, Smart> Attributes { get; } = new Dictionary<int, Smart>
        {
            {0x01, new Smart("Read Error Rate")},
            {0x02, new Smart("Throughput Performance")},
            {0x03, new Smart("Spin-Up Time")},
            {0x04, new Smart("Start/Stop Count")},
            {0x05, new Smart("Reallocated Sectors Count")},
            {0x06, new Smart("Read Channel Margin")},
            {0x07, new Smart("Seek Error Rate")},
            {0x08, new Smart("Seek Time Performance")},
            {0x09, new Smart("Power-On Hours")},
            {0x0A, new Smart("Spin Retry Count")},
            {0x0B, new Smart("Recalibration Retries")},
            {0x0C, new Smart("Power Cycle Count")},
            {0x0D, new Smart("Soft Read Error Rate")},
            {0xB7, new Smart("SATA Downshift Error Count")},
            {0xB8, new Smart("End-to-End Error")},
            {0xB9, new Smart("Head Stability")},
            {0xBA, new Smart("Induced Op-Vibration Detection")},
            {0xBB, new Smart("Reported Uncorrectable Errors")},
            {0xBC, new Smart("Command Timeout")},
            {0xBD, new Smart("High Fly Writes")},
            {0xBE, new Smart("Airflow Temperature")},
            {0xBF, new Smart("G-Sense Error Rate")},
            {0xC0, new Smart("Power-off Retract Count")},
            {0xC1, new Smart("Load Cycle Count")},
            {0xC2, new Smart("Temperature")},
            {0xC3, new Smart("Hardware ECC Recovered")},
            {0xC4, new Smart("Reallocation Event Count")},
            {0xC5, new Smart("Current Pending Sector Count")},
            {0xC6, new Smart("Uncorrectable Sector Count")},
            {0xC7, new Smart("UltraDMA CRC Error Count")},
            {0xC8, new Smart("Multi-Zone Error Rate")},
            {0xC9, new Smart("Soft Read Error Rate")},
            {0xCA, new Smart("Data Address Mark Errors")},
            {0xCB, new Smart("Run Out Cancel")},
            {0xCC, new Smart("Soft ECC Correction")},
            {0xCD, new Smart("Thermal Asperity Rate")},
            {0xCE, new Smart("Flying Height")},
            {0xCF, new Smart("Spin High Current")},
            {0xD0, new Smart("Spin Buzz")},
            {0xD1, new Smart("Offline Seek Performance")},
            {0xDC, new Smart("Disk Shift")},
            {0xDD, new Smart("G-Sense Error Rate")},
            {0xDE, new Smart("Loaded Hours")},
            {0xDF, new Smart("Load/Unload Retry Count")},
            {0xE0, new Smart("Load Friction")},
            {0xE1, new Smart("Load/Unload Cycle Count")},
            {0xE2, new Smart("Load 'In'-time")},
            {0xE3, new Smart("Torque Amplification Count")},
            {0xE4, new Smart("Power-Off Retract Cycle")},
            {0xE6, new Smart("GMR Head Amplitude")},
            {0xE7, new Smart("Temperature / Life Left")},
            {0xF0, new Smart("Head Flying Hours")},
            {0xF1, new Smart("Total LBAs Written")},
            {0xF2, new Smart("Total LBAs Read")},
            {0xFA, new Smart("Read Error Retry Rate")},
            {0xFE, new Smart("Free Fall Protection")}
        };
    }
}
