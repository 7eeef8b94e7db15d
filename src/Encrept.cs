/*
 * Encrypts and decrypts strings, preferring Windows DPAPI at machine scope and falling back to a
 * fixed-key AES format. DPAPI output is base64 with a v2: prefix, while the older format has no
 * prefix. DecryptString picks the scheme from that prefix, and IsLegacyFormat tells callers which
 * scheme a stored value uses.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace QuateFen
{
    public class Encrept
    {
        private static string _key = "REPLACE_WITH_32_CHAR_LEGACY_KEY!";

        internal const string V2Prefix = "v2:";

        public static string EncryptString(string plainText)
        {
            try
            {
                // Null is treated as an empty string here, but the legacy fallback receives the
                // original value.
                byte[] plainBytes = Encoding.UTF8.GetBytes(plainText ?? "");
                byte[] encrypted = ProtectedData.Protect(
                    plainBytes, null, DataProtectionScope.LocalMachine);
                return V2Prefix + Convert.ToBase64String(encrypted);
            }
            catch (Exception)
            {
                // If DPAPI fails, the result comes back in the unprefixed legacy format.
                return LegacyEncrypt(plainText);
            }
        }

        public static string DecryptString(string cipherText)
        {
            if (cipherText == null) throw new ArgumentNullException(nameof(cipherText));

            if (cipherText.StartsWith(V2Prefix, StringComparison.Ordinal))
            {
                byte[] encrypted = Convert.FromBase64String(
                    cipherText.Substring(V2Prefix.Length));
                // With LocalMachine scope, a value decrypts for any account on the machine that
                // produced it, but not on another machine. Errors here propagate to the caller.
                byte[] plain = ProtectedData.Unprotect(
                    encrypted, null, DataProtectionScope.LocalMachine);
                return Encoding.UTF8.GetString(plain);
            }

            return LegacyDecrypt(cipherText);
        }

        internal static bool IsLegacyFormat(string cipherText)
        {
            return cipherText != null
                   && !cipherText.StartsWith(V2Prefix, StringComparison.Ordinal);
        }

        private static string LegacyEncrypt(string plainText)
        {
            byte[] iv = new byte[16];
            byte[] array;

            using (Aes aes = Aes.Create())
            {
                // The UTF-8 bytes of the key must be 16, 24 or 32 long for AES. The key and IV
                // here must match LegacyDecrypt exactly.
                aes.Key = Encoding.UTF8.GetBytes(_key);
                aes.IV = iv;

                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream
                           = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                        {
                            streamWriter.Write(plainText);
                        }

                        // Read only after the StreamWriter is disposed, because disposing it
                        // closes the CryptoStream and writes the final padded block.
                        array = memoryStream.ToArray();
                    }
                }
            }

            return Convert.ToBase64String(array);
        }

        private static string LegacyDecrypt(string cipherText)
        {
            byte[] iv = new byte[16];
            // Throws FormatException on input that is not base64. A wrong key or corrupt data
            // surfaces as a CryptographicException while reading.
            byte[] buffer = Convert.FromBase64String(cipherText);

            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(_key);
                aes.IV = iv;
                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream(buffer))
                {
                    using (CryptoStream cryptoStream
                           = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader streamReader = new StreamReader(cryptoStream))
                        {
                            return streamReader.ReadToEnd();
                        }
                    }
                }
            }
        }
    }
}
