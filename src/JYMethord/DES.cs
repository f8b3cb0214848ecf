/*
 * Encrypts and decrypts strings with DES; both directions build their transform from the key
 * string in the same way.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace JYMethord
{
    /// <summary>
    /// 配置文件加解密：DES-CBC，密钥和IV取自密钥串的前8字节，密文为Base64
    /// </summary>
    public static class DES
    {
        private static ICryptoTransform Transform(string key, bool encrypt)
        {
            // A short key is padded with spaces to 8 characters; first 8 characters that are not
            // all ASCII encode to more than 8 bytes, which DES does not accept.
            byte[] k = Encoding.UTF8.GetBytes(key.PadRight(8).Substring(0, 8));
            var des = new DESCryptoServiceProvider();
            return encrypt ? des.CreateEncryptor(k, k) : des.CreateDecryptor(k, k);
        }

        public static string DESEncrypt(string text, string key)
        {
            byte[] src = Encoding.UTF8.GetBytes(text);
            using (ICryptoTransform t = Transform(key, true))
            {
                return Convert.ToBase64String(t.TransformFinalBlock(src, 0, src.Length));
            }
        }

        public static string DESDecrypt(string text, string key)
        {
            // Input that is not Base64 throws FormatException before any decryption.
            byte[] src = Convert.FromBase64String(text);
            using (ICryptoTransform t = Transform(key, false))
            {
                return Encoding.UTF8.GetString(t.TransformFinalBlock(src, 0, src.Length));
            }
        }
    }
}
