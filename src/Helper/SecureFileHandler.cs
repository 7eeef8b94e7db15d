using Newtonsoft.Json;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Management;

namespace QuateFen.Helper
{
    public static class SecureFileHandler
    {
        
        // 1. توليد "بصمة" الجهاز (ID المعالج ورقم قرص النظام لضمان التفرد)
        private static string GetMachineFingerprint()
        {
            string cpuId = "";
            string driveSerial = "";

            try
            {
                // محاولة جلب ID المعالج
                ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("Select ProcessorId From Win32_processor");
                foreach (ManagementObject managementObject in managementObjectSearcher.Get())
                {
                    cpuId = managementObject["ProcessorId"]?.ToString() ?? "CPU_UNKNOWN";
                    break;
                }

                // محاولة جلب رقم القرص الصلب (Volume Serial Number) لمحرك النظام (C:)
                ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"C:\"");
                // Get is needed to load the properties of the object before the indexer is read.
                disk.Get();
                driveSerial = disk["VolumeSerialNumber"]?.ToString() ?? "DISK_UNKNOWN";
            }
            catch (Exception)
            {
                // في حالة فشل الوصول إلى WMI (بسبب الصلاحيات أو خطأ), نكمل بالقيم الحالية.
            }

            // دمج القيم الفريدة لتكوين بصمة قوية يصعب تزويرها
            return $"{cpuId}_QuateFen_Secure_{driveSerial}";
        }

        // 2. إنشاء مفتاح التشفير الثابت (Key) بناءً على البصمة
        private static byte[] GetKey()
        {
            // The key is derived from the machine, so a file saved on one machine decrypts to
            // garbage or fails on another.
            string uniqueKey = GetMachineFingerprint();

            // نستخدم SHA256 لإنتاج 32 بايت (256 بت) من المفتاح الثابت
            using (var sha = SHA256.Create())
            {
                // الحصول على Hash للمفتاح الثابت لضمان الطول الصحيح (32 بايت)
                return sha.ComputeHash(Encoding.UTF8.GetBytes(uniqueKey));
            }
        }
        // متجه التهيئة (16 بايت)
        private static byte[] GetIV()
        {
            byte[] ivBytes = Encoding.UTF8.GetBytes("QuateFen_2026");
            // The fixed text is cut or padded with zeros to exactly 16 bytes, the AES block size;
            // the same IV is used for every file.
            Array.Resize(ref ivBytes, 16);
            return ivBytes;
        }
        // 3. دالة الحفظ
        public static void SaveSerialToFile(object serialData, string filePath)
        {

            byte[] ByteKey = GetKey(); // الطول: 32 بايت
            byte[] ByteIV = GetIV();

            // Serialisation of a null object gives the text "null", which still passes the empty
            // check in the encrypt method.
            string jsonString = JsonConvert.SerializeObject(serialData);
            byte[] encryptedBytes = EncryptStringToBytes_Aes(jsonString, ByteKey, ByteIV);

            // Plain overwrite, not atomic; an interrupted write leaves a corrupt file that loads
            // as default.
            File.WriteAllBytes(filePath, encryptedBytes);
        }

        // 4. دالة التحميل (الأهم: فك التشفير)
        public static T LoadSerialFromFile<T>(string filePath)
        {
            if (!File.Exists(filePath)) return default(T);

            byte[] ByteKey = GetKey(); // الطول: 32 بايت
            byte[] ByteIV = GetIV();

            try
            {
                byte[] encryptedBytes = File.ReadAllBytes(filePath);
                string jsonString = DecryptStringFromBytes_Aes(encryptedBytes, ByteKey, ByteIV);
                // A wrong key usually surfaces as a padding error in the catch; if it does not,
                // the JSON parse is what fails.
                return JsonConvert.DeserializeObject<T>(jsonString);
            }
            catch
            {
                // إذا فشل التحقق (مثلاً المفتاح مختلف أو الملف تلف)، نرجع null
                return default(T);
            }
        }

        // دوال التشفير والفك (AES)
        private static byte[] EncryptStringToBytes_Aes(string plainText, byte[] Key, byte[] IV)
        {
            // Empty text throws even though only null is named in the exception.
            if (plainText == null || plainText.Length <= 0) throw new ArgumentNullException("plainText");
            if (Key == null || Key.Length == 0) throw new ArgumentNullException("Key");
            if (IV == null || IV.Length == 0) throw new ArgumentNullException("IV");
            byte[] encrypted;

            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    // The writer and crypto stream must be disposed before ToArray so the final
                    // padded block is flushed.
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        swEncrypt.Write(plainText);
                    encrypted = msEncrypt.ToArray();
                }
            }
            return encrypted;
        }
        private static string DecryptStringFromBytes_Aes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            if (cipherText == null || cipherText.Length == 0) throw new ArgumentNullException("cipherText");
            if (Key == null || Key.Length == 0) throw new ArgumentNullException("Key");
            if (IV == null || IV.Length == 0) throw new ArgumentNullException("IV");

            string plaintext = null;

            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                    plaintext = srDecrypt.ReadToEnd();
            }
            return plaintext;
        }
    }
}
