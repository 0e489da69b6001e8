using System;
using System.Security.Cryptography;
using System.Text;

namespace DG.Common.Utils.Encryption
{
    /// <summary>
    /// Rijndael (AES-256, CBC, PKCS7) with the key and IV derived from a key string (PBKDF2, the salt below,
    /// 1000 iterations). Text is UTF-8; ciphertext is base64.
    /// </summary>
    public class RijndaelHelper
    {
        static readonly byte[] Salt = Encoding.ASCII.GetBytes("DG.Common.Utils.Encryption.RijndaelHelper");
        readonly byte[] _key;
        readonly byte[] _iv;

        public RijndaelHelper(string key)
        {
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(key, Salt, 1000))
            {
                _key = derive.GetBytes(32);
                _iv = derive.GetBytes(16);
            }
        }

        public string Decrypt(string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (RijndaelManaged rijndael = new RijndaelManaged())
            using (ICryptoTransform decryptor = rijndael.CreateDecryptor(_key, _iv))
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
        }
    }
}
