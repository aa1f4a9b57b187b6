/*
 * Stand-in for the outside DUC.Utilities library, whose CryptoEngine the result page uses to
 * encrypt the gateway's card token before it is logged at the back office. AES-256 with a key
 * derived from the appSetting CryptoKey; the random IV leads the Base64 text.
 */
using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DUC.Utilities.CryptoEngine
{
    public static class CryptoEngine
    {
        public static string Encrypt(string plainText, bool useHashing)
        {
            byte[] keySource = Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["CryptoKey"] ?? "");
            using (Aes aes = Aes.Create())
            {
                aes.Key = useHashing ? SHA256.Create().ComputeHash(keySource) : PadKey(keySource);
                aes.GenerateIV();
                using (MemoryStream output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] data = Encoding.UTF8.GetBytes(plainText);
                        crypto.Write(data, 0, data.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        private static byte[] PadKey(byte[] keySource)
        {
            byte[] key = new byte[32];
            Array.Copy(keySource, key, Math.Min(keySource.Length, key.Length));
            return key;
        }
    }
}
