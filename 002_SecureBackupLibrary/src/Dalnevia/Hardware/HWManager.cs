/*
 * Reads hardware identifiers through WMI: the volume serial number of a logical drive, the
 * processor ID, the BIOS serial number and the baseboard serial number. Each static method returns
 * the first non-empty value it finds as a string. It returns "" when no value is found or when the
 * query throws. In the second case the exception is kept in the shared LastError field, so callers
 * can see why the result is empty.
 */
using System;
using System.Management;

namespace Dalnevia.Hardware
{
    /// <summary>
    /// Classe dedicate al recupdero delle caratteristiche hardware
    /// </summary>
    public class HWManager
    {
        /// <summary>
        /// Shared by all four methods and written only on failure. A successful call does not clear
        /// it, so it may still hold an exception from an earlier call.
        /// </summary>
        public static Exception LastError = null;

        /// <summary>
        /// Accepts forms such as "C", "C:" or "C:\"; each is reduced to the bare letter before the
        /// query.
        /// </summary>
        public static string GetSerialNumber_HardDisk(string driveLetter)
        {
            try
            {
                //Rimuove eventuali specifiche del drive-letter
                //ad es. [A-Z]: del drive C:\  ---->   [A-Z]
                if (driveLetter.Contains(":"))
                    driveLetter = driveLetter.Substring(0, driveLetter.IndexOf(":"));

                //Utilizza comandi hardware (WMI)
                ManagementObject disk = new ManagementObject(@"win32_logicaldisk.deviceid=""" + driveLetter + ":\"");
                // Get loads the instance's properties from WMI; an unknown drive throws here and
                // falls into the catch.
                disk.Get();
                return disk["VolumeSerialNumber"].ToString();
            }
            catch (Exception ex)
            {
                LastError = ex;
                return "";
            }
        }

        public static string GetSerialNumber_CPU()
        {
            try
            {
                string result = string.Empty;

                ManagementClass mc = new ManagementClass("win32_processor");
                ManagementObjectCollection moc = mc.GetInstances();

                foreach (ManagementObject mo in moc)
                {
                    // A null processorID makes ToString throw, which ends the search through the
                    // catch instead of moving on to the next processor.
                    result = mo.Properties["processorID"].Value.ToString();
                    if (result != "")
                        return result;
                }
                return "";
            }
            catch (Exception ex)
            {
                LastError = ex;
                return "";
            }
        }

        public static string GetSerialNumber_BIOS()
        {
            try
            {
                string result = string.Empty;
                ManagementObjectSearcher searcher

                = new ManagementObjectSearcher(" Select * From Win32_BIOS ");

                foreach (ManagementObject queryObj in searcher.Get())
                {
                    // The null check lets a BIOS entry without a serial number be skipped instead
                    // of throwing.
                    if (queryObj["SerialNumber"] != null)
                    {
                        result = queryObj["SerialNumber"].ToString();
                        if (result != "")
                            return result;
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                LastError = ex;
                return "";
            }
        }

        public static string GetSerialNumber_MotherBoard()
        {
            string result = "";
            try
            {
                ManagementObjectSearcher searcher =
                new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BaseBoard");

                ManagementObjectCollection MOC = searcher.Get();
                foreach (ManagementObject mo in MOC)
                {
                    // No null check here, so a board entry without a serial number ends the search
                    // through the catch.
                    result = mo["SerialNumber"].ToString();
                    if (result != "")
                        return result;
                }
                return "";
            }
            catch (Exception ex)
            {
                LastError = ex;
                return "";
            }


        }
    }

}
