namespace AlveLix.Encryption
{
    /// <summary>
    /// 对称解密（与 StringDesEncryptDecrypt 相同的 DES 方式，密文为 Base64 字符串）
    /// </summary>
    public class SymmetricMethod
    {
        /// <summary>
        /// Expects Base64 ciphertext, with the key shared with StringDesEncryptDecrypt.
        /// </summary>
        public string Decrypto_NotBinStr(string data)
        {
            return VelnoNor.FileManipuLation.StringDesEncryptDecrypt.DesDecrypt(data);
        }
    }
}
