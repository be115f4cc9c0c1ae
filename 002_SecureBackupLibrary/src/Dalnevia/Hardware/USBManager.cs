using System;
using System.Management;

namespace Dalnevia.Hardware
{
    /// <summary>
    /// Recupero del numero di serie dei dischi USB
    /// </summary>
    public class USBManager
    {
        /// <summary>
        /// Returns the serial number of the USB disk that holds the drive, read through WMI from the
        /// disk's PNPDeviceID (USBSTOR\...\SERIAL&amp;0). Throws when no serial can be read, so that an
        /// empty code is never returned. Example: "E:\" is queried as deviceid="E:".
        /// </summary>
        public static string GetSerialNumber(string driveName)
        {
            string driveLetter = driveName;
            if (driveLetter.Contains(":"))
                driveLetter = driveLetter.Substring(0, driveLetter.IndexOf(":"));

            ManagementObjectSearcher partitions = new ManagementObjectSearcher(
                "ASSOCIATORS OF {Win32_LogicalDisk.DeviceID='" + driveLetter + ":'} WHERE AssocClass = Win32_LogicalDiskToPartition");
            foreach (ManagementObject partition in partitions.Get())
            {
                ManagementObjectSearcher disks = new ManagementObjectSearcher(
                    "ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partition["DeviceID"] + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition");
                foreach (ManagementObject disk in disks.Get())
                {
                    if (Convert.ToString(disk["InterfaceType"]) != "USB") continue;
                    string pnpDeviceID = Convert.ToString(disk["PNPDeviceID"]);
                    string serial = pnpDeviceID.Substring(pnpDeviceID.LastIndexOf('\\') + 1);
                    if (serial.Contains("&"))
                        serial = serial.Substring(0, serial.IndexOf('&'));
                    if (serial != "")
                        return serial;
                }
            }
            throw new Exception("USB serial number of " + driveName + " not found");
        }
    }
}
