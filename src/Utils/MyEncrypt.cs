using System;
using System.Security.Cryptography;
using System.Text;

namespace PelroLor.Utils
{
    /// <summary>
    /// 3DES 加解密（CBC，PKCS7，Base64），密钥取 24 字节，向量取 8 字节
    /// </summary>
    public class MyEncrypt
    {
        public static string Encrypt(string text, string key, string iv)
        {
            using (var des = Create(key, iv))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        public static string Decrypt(string text, string key, string iv)
        {
            using (var des = Create(key, iv))
            {
                byte[] bytes = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        private static TripleDES Create(string key, string iv)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            byte[] ivBytes = Encoding.UTF8.GetBytes(iv);
            Array.Resize(ref keyBytes, 24);
            Array.Resize(ref ivBytes, 8);
            var des = TripleDES.Create();
            des.Mode = CipherMode.CBC;
            des.Padding = PaddingMode.PKCS7;
            des.Key = keyBytes;
            des.IV = ivBytes;
            return des;
        }
    }
}
