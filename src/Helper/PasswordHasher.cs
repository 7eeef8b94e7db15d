using System;
using System.Globalization;
using System.Security.Cryptography;

namespace QuateFen.Helper
{
    /// <summary>
    /// Salted PBKDF2 password hashes, stored as "pbkdf2-sha256$iterations$salt$hash" (salt and
    /// hash in Base64). A stored value without that prefix is a password saved before hashing, in
    /// plain text, and is compared exactly.
    /// </summary>
    public static class PasswordHasher
    {
        private const string Prefix = "pbkdf2-sha256$";
        private const int Iterations = 100000;
        private const int SaltBytes = 16;
        private const int HashBytes = 32;

        public static string Hash(string password)
        {
            byte[] salt = new byte[SaltBytes];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);
            byte[] hash = Derive(password ?? "", salt, Iterations, HashBytes);
            return Prefix + Iterations.ToString(CultureInfo.InvariantCulture) + "$"
                + Convert.ToBase64String(salt) + "$" + Convert.ToBase64String(hash);
        }

        public static bool VerifyOrLegacyPlaintext(string typed, string stored)
        {
            if (stored == null || !stored.StartsWith(Prefix, StringComparison.Ordinal))
                return string.Equals(typed, stored, StringComparison.Ordinal);

            // A value with the prefix is a hash: a malformed one matches nothing.
            string[] parts = stored.Substring(Prefix.Length).Split('$');
            if (parts.Length != 3) return false;
            try
            {
                int iterations = int.Parse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture);
                byte[] salt = Convert.FromBase64String(parts[1]);
                byte[] expected = Convert.FromBase64String(parts[2]);
                if (iterations <= 0 || salt.Length == 0 || expected.Length == 0) return false;
                byte[] actual = Derive(typed ?? "", salt, iterations, expected.Length);
                // Every byte is compared, so the time taken does not tell where a mismatch is.
                int diff = 0;
                for (int i = 0; i < expected.Length; i++) diff |= expected[i] ^ actual[i];
                return diff == 0;
            }
            catch (FormatException) { return false; }
            catch (OverflowException) { return false; }
        }

        private static byte[] Derive(string password, byte[] salt, int iterations, int length)
        {
            using (var kdf = new Rfc2898DeriveBytes(password, salt, iterations, HashAlgorithmName.SHA256))
                return kdf.GetBytes(length);
        }
    }
}
