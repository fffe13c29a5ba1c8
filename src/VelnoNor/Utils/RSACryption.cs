/*
 * Decrypts Base64 RSA ciphertext with a private key given as .NET XML key text and decodes the
 * plaintext as UTF-8. Input longer than one key length is handled as a run of key-sized blocks.
 * Any failure is logged at Info level and turned into an empty string.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace VelnoNor.Utils
{
    public static class RSACryption
    {
        static readonly Common.Logging.ILog LOG = Common.Logging.LogManager.GetLogger("RSACryption");
        public static string RSADecrypt(string xmlPrivateKey, string m_strDecryptString)
        {
            try
            {
                byte[] m_strDecrypt = Convert.FromBase64String(m_strDecryptString);
                RSACryptoServiceProvider rSA = new RSACryptoServiceProvider();
                rSA.FromXmlString(xmlPrivateKey);
                // Block size in bytes, e.g. 128 for a 1024-bit key; longer ciphertext is read in
                // chunks of this size, each decrypted with PKCS#1 v1.5 padding (fOAEP false), and
                // the plaintexts are concatenated before decoding.
                int keySize = rSA.KeySize / 8;
                if (m_strDecrypt.Length > keySize)
                {
                    using (MemoryStream msInput = new MemoryStream(m_strDecrypt))
                    using (MemoryStream msOutput = new MemoryStream())
                    {
                        byte[] block = new byte[keySize];
                        int bytesRead = msInput.Read(block, 0, keySize);
                        while (bytesRead > 0)
                        {
                            // A short last read is copied into an array of exact length, so
                            // Decrypt sees only the bytes actually read.
                            byte[] temp = new byte[bytesRead];
                            Array.Copy(block, 0, temp, 0, bytesRead);
                            byte[] plainbytes = rSA.Decrypt(temp, false);
                            msOutput.Write(plainbytes, 0, plainbytes.Length);
                            bytesRead = msInput.Read(block, 0, keySize);
                        }
                        return Encoding.UTF8.GetString(msOutput.ToArray());
                    }
                }
                else
                {
                    byte[] _bCryptograph = rSA.Decrypt(m_strDecrypt, false);
                    return Encoding.UTF8.GetString(_bCryptograph);
                }
            }
            catch (Exception e)
            {
                // Callers get "" both on failure and for an empty plaintext, and cannot tell the
                // two apart.
                LOG.Info("PrivateKey:" + e.Message);
                return "";
            }
        }
    }
}
