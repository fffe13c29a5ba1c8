/*
 * DES-encrypts UTF-8 text with the fixed Key and IV and the provider's default mode and padding
 * (CBC and PKCS7), then Base64-encodes the result. DesDecrypt reverses each step with the same Key
 * and IV, so only text produced by DesEncrypt decodes back.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace VelnoNor.FileManipuLation
{
    /// <summary>
    /// 字符串DES加密解密(密码、加密字段)，结果为Base64
    /// </summary>
    public static class StringDesEncryptDecrypt
    {
        /// <summary>
        /// These bytes are internal so other code in the assembly shares them. Changing them leaves
        /// every value stored earlier undecryptable.
        /// </summary>
        internal static readonly byte[] Key = Encoding.ASCII.GetBytes("PanSchem");
        internal static readonly byte[] IV = Encoding.ASCII.GetBytes("VelnoNor");

        public static string DesEncrypt(string text)
        {
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {
                // A null text throws ArgumentNullException here.
                byte[] input = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(des.CreateEncryptor(Key, IV).TransformFinalBlock(input, 0, input.Length));
            }
        }

        public static string DesDecrypt(string text)
        {
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {
                // Input that is not Base64 throws FormatException. Ciphertext made with other key
                // material usually fails on padding with CryptographicException.
                byte[] input = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(des.CreateDecryptor(Key, IV).TransformFinalBlock(input, 0, input.Length));
            }
        }
    }
}
