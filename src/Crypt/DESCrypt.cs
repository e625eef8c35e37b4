/*
 * Encrypts a string with DES in one call. It derives the key bytes, streams the UTF-8 text through
 * a CryptoStream into memory and returns the buffered ciphertext as Base64.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CommonLib.Crypt
{
    public static class DESCrypt
    {
        /// <summary>
        /// DES加密,密钥与向量取自key(不足8字节补空格),返回Base64
        /// </summary>
        public static string EncryptDES(string text, string key)
        {
            byte[] keyBytes = new byte[8];
            // Only the first 8 UTF-8 bytes of the padded key are used, so a longer key is cut
            // short. A null key throws here.
            Array.Copy(Encoding.UTF8.GetBytes(key.PadRight(8)), keyBytes, 8);
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(keyBytes, keyBytes), CryptoStreamMode.Write))
                {
                    byte[] input = Encoding.UTF8.GetBytes(text);
                    cs.Write(input, 0, input.Length);
                }
                // Disposing the CryptoStream writes the final padded block, so reading the
                // MemoryStream only after that block closes yields the whole ciphertext.
                return Convert.ToBase64String(ms.ToArray());
            }
        }
    }
}
