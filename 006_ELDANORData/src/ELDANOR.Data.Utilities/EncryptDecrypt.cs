// ELDANOR.Data.Utilities: the project's own crypto helpers, written from their callers
// (006 PushNotifications, 001 ParkingBase / ELDANOR.API.Parking, 007 UserManagement.GetImage*).
using System;
using System.Security.Cryptography;
using System.Text;

namespace ELDANOR.Data.Utilities
{
    public static class EncryptDecrypt
    {
        // Values stored encrypted (Encryption = true) are base64 AES-CBC, key and IV derived from the installation's salt.
        public static string GetDecryptedValue(bool Encryption, byte[] SaltBytes, string value)
        {
            if (!Encryption || string.IsNullOrEmpty(value))
                return value;
            // The salt serves as both password and salt, so one salt always gives one key and IV.
            // Bytes 0–31 are the AES-256 key and bytes 32–47 the IV.
            byte[] keyIv = Rfc2898DeriveBytes.Pbkdf2(SaltBytes, SaltBytes, 1000, HashAlgorithmName.SHA256, 48);
            using var aes = Aes.Create();
            aes.Key = keyIv[..32];
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(value), keyIv[32..]));
        }
    }

    public static class PasswordCrypto
    {
        // Encrypts a text with a pass phrase (base64 AES-CBC with the IV in front), as read back by the image web service.
        public static string Encrypt(string clearText, string passPhrase)
        {
            // A null pass phrase or null text is treated as empty.
            byte[] key = Rfc2898DeriveBytes.Pbkdf2(passPhrase ?? "", Encoding.UTF8.GetBytes("ELDANOR.PasswordCrypto"), 1000, HashAlgorithmName.SHA256, 32);
            using var aes = Aes.Create();
            aes.Key = key;
            // A fresh IV per call makes equal inputs encrypt differently. A 5-byte text pads to 16
            // bytes, giving 16 + 16 = 32 bytes, or 44 base64 characters.
            byte[] iv = RandomNumberGenerator.GetBytes(16);
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(clearText ?? ""), iv);
            byte[] all = new byte[iv.Length + cipher.Length];
            iv.CopyTo(all, 0);
            cipher.CopyTo(all, iv.Length);
            return Convert.ToBase64String(all);
        }
    }

    // Named by 007 (using SpecialCharConversion = ELDANOR.Data.Utilities.SpecialCharConversion); no member is called.
    public static class SpecialCharConversion
    {
    }
}

namespace ELDANOR.Data.Utilities.Database { }
namespace ELDANOR.Data.Utilities.Cs { }
