using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace QuateFen.Security
{
    /// <summary>
    /// The strong device fingerprint that the licence server keeps as DeviceId_New. It is built
    /// from the hardware IDs the program already reads through WMI (board maker and serial, CPU ID,
    /// C: volume serial) and hashed with SHA-256.
    /// </summary>
    public static class FingerPrint
    {
        /// <summary>
        /// Returns 64 upper-case hex digits. An ID that cannot be read is left empty in the hashed
        /// text, so the others still count. When none can be read the result is the empty
        /// string: it never equals a stored fingerprint and is not hardware evidence.
        /// </summary>
        public static string Value()
        {
            string board = ReadBoard();
            string cpu = ReadCpu();
            string volume = ReadVolume();

            if (board.Length == 0 && cpu.Length == 0 && volume.Length == 0) return "";

            // Each part is labelled so that a value moving from one part to another cannot give
            // the same text.
            string raw = "BOARD=" + board + "|CPU=" + cpu + "|VOL=" + volume;
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(raw));
                return BitConverter.ToString(hash).Replace("-", "");
            }
        }

        /// <summary>
        /// Manufacturer and serial number of the first board WMI lists.
        /// </summary>
        private static string ReadBoard()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Manufacturer,SerialNumber FROM Win32_BaseBoard"))
                {
                    foreach (ManagementBaseObject obj in searcher.Get())
                    {
                        string maker = (obj["Manufacturer"]?.ToString() ?? "").Trim();
                        string serial = (obj["SerialNumber"]?.ToString() ?? "").Trim();
                        if (maker.Length == 0 && serial.Length == 0) return "";
                        return maker + "," + serial;
                    }
                }
            }
            catch { }
            return "";
        }

        /// <summary>
        /// ProcessorId of the first processor WMI lists.
        /// </summary>
        private static string ReadCpu()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor"))
                {
                    foreach (ManagementBaseObject obj in searcher.Get())
                    {
                        return (obj["ProcessorId"]?.ToString() ?? "").Trim();
                    }
                }
            }
            catch { }
            return "";
        }

        /// <summary>
        /// Volume serial number of drive C:.
        /// </summary>
        private static string ReadVolume()
        {
            try
            {
                using (ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"C:\""))
                {
                    disk.Get();
                    return (disk["VolumeSerialNumber"]?.ToString() ?? "").Trim();
                }
            }
            catch { }
            return "";
        }
    }
}
