using System.Security.Cryptography;
using System.Text;

namespace Autodesk.SmartMonkey.Utility
{
    /// <summary>AES transforms whose key and IV are derived from a key text (the user's id), so only that user's name opens the cache.</summary>
    public static class CryptorUtilities
    {
        private static readonly byte[] s_salt = Encoding.UTF8.GetBytes("SmartMonkey.DataCache");

        public static ICryptoTransform CreateEncryptor(string key)
        {
            return CreateAes(key).CreateEncryptor();
        }

        public static ICryptoTransform CreateDecryptor(string key)
        {
            return CreateAes(key).CreateDecryptor();
        }

        private static Aes CreateAes(string key)
        {
            using (var derive = new Rfc2898DeriveBytes(key ?? string.Empty, s_salt, 1000))
            {
                Aes aes = Aes.Create();
                aes.Key = derive.GetBytes(32);
                aes.IV = derive.GetBytes(16);
                return aes;
            }
        }
    }
}
