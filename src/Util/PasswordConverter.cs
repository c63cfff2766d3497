using System;
using System.Security.Cryptography;
using System.Text;

namespace DotNetAgent.Util
{
    /// <summary>
    /// Decrypts a password kept in the config: base64 of a 16 byte IV followed by the AES-CBC
    /// cipher text, with the SHA-256 hash of licence key and salt as the key. Throws on a value that
    /// is not in that form.
    /// </summary>
    public static class PasswordConverter
    {
        public static string DecryptPasswordAES(string encryptedPassword, string licenseKey, string salt)
        {
            byte[] data = Convert.FromBase64String(encryptedPassword);
            using (Aes aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(licenseKey + salt));
                aes.IV = data.AsSpan(0, 16).ToArray();
                return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), aes.IV));
            }
        }
    }
}
