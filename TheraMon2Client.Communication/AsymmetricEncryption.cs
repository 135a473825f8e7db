using System;
using System.Security.Cryptography;
using System.Text;

namespace TheraMon2Client.Communication
{
    /// <summary>
    /// RSA with the key given as its XML string (public key to encrypt, private key to decrypt);
    /// OAEP padding, texts as UTF-8, cipher text as Base64.
    /// </summary>
    public static class AsymmetricEncryption
    {
        public static string EncryptText(string text, int keySize, string keyXml)
        {
            using (var rsa = new RSACryptoServiceProvider(keySize))
            {
                rsa.FromXmlString(keyXml);
                return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(text), true));
            }
        }

        public static string DecryptText(string text, int keySize, string keyXml)
        {
            using (var rsa = new RSACryptoServiceProvider(keySize))
            {
                rsa.FromXmlString(keyXml);
                return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(text), true));
            }
        }
    }
}
