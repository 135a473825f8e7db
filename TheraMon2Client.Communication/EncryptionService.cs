/*
 * Turns strings into Base64 text and back, either by password-based Rijndael encryption or by GZip
 * compression with a length prefix, and adds empty-input guards around asymmetric calls. Both
 * password methods derive a 32-byte key and a 16-byte IV from the password with the same salt, so
 * one password gives the same pair on both sides. They then pass the bytes to private overloads
 * that stream them through the cipher. Each pair must use matching text encodings: UTF-16 for
 * encryption and UTF-8 for compression.
 */
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System;
using System.IO.Compression;

namespace TheraMon2Client.Communication
{
    public class EncryptionService
    {
        public string EncryptString(string clearText, string password)
        {
            byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);
            // The salt bytes here must match those in DecryptString, or the derived key and IV
            // differ and decryption fails.
            Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(password, new byte[] {
    0x00,
    0x01,
    0x02,
    0x03,
    0x04,
    0x05,
    0x06,
    0x07,
    0x08,
    0x09,
    0x0a,
    0x0b,
    0x0c
});
            // The key comes first and the IV second from the same derivation stream. DecryptString
            // draws them in the same order, so swapping the calls would break every round trip.
            byte[] encrypted = EncryptString(clearBytes, pdb.GetBytes(32), pdb.GetBytes(16));
            return Convert.ToBase64String(encrypted);
        }

        public string DecryptString(string cipherText, string password)
        {
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(password, new byte[] {
    0x00,
    0x01,
    0x02,
    0x03,
    0x04,
    0x05,
    0x06,
    0x07,
    0x08,
    0x09,
    0x0a,
    0x0b,
    0x0c
});
            byte[] decryptedData = DecryptString(cipherBytes, pdb.GetBytes(32), pdb.GetBytes(16));
            return Encoding.Unicode.GetString(decryptedData);
        }

        public string CompressString(string text)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(text);
            var ms = new MemoryStream();
            // The stream is left open so that disposing the zip, which writes the GZip footer,
            // does not close ms before it is read.
            using (GZipStream zip = new GZipStream(ms, CompressionMode.Compress, true))
            {
                zip.Write(buffer, 0, buffer.Length);
            }

            ms.Position = 0;

            byte[] compressed = new byte[ms.Length];
            ms.Read(compressed, 0, compressed.Length);

            // The layout is four length bytes, then the GZip data. The length counts UTF-8 bytes,
            // not characters, so "é" gives 2, and BitConverter writes it in machine byte order.
            var gzBuffer = new byte[compressed.Length + 4];
            Buffer.BlockCopy(compressed, 0, gzBuffer, 4, compressed.Length);
            Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, gzBuffer, 0, 4);
            return Convert.ToBase64String(gzBuffer);
        }

        public string DecompressString(string compressedText)
        {
            byte[] gzBuffer = Convert.FromBase64String(compressedText);
            using (MemoryStream ms = new MemoryStream())
            {
                // The prefix sizes the output buffer. If the GZip data yields fewer bytes, the
                // loop below stops on a zero read and the tail stays zero bytes.
                int msgLength = BitConverter.ToInt32(gzBuffer, 0);
                ms.Write(gzBuffer, 4, gzBuffer.Length - 4);

                byte[] buffer = new byte[msgLength];

                ms.Position = 0;
                using (GZipStream zip = new GZipStream(ms, CompressionMode.Decompress))
                {
                    // One read may return only a part of the text, so it reads until all is there.
                    for (int offset = 0, read = 1; offset < buffer.Length && read > 0; offset += read)
                        read = zip.Read(buffer, offset, buffer.Length - offset);
                }

                return Encoding.UTF8.GetString(buffer);
            }
        }

        public string EncryptAsymmetric(string key, string value)
        {
            var result = string.Empty;
            // Null or empty input returns an empty string without calling the asymmetric code.
            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
            {
                result = AsymmetricEncryption.EncryptText(value, 1024, key);
            }

            return result;
        }

        public string DecryptAsymmetric(string key, string value)
        {
            var result = string.Empty;
            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
            {
                result = AsymmetricEncryption.DecryptText(value, 1024, key);
            }

            return result;
        }

        private byte[] EncryptString(byte[] clearText, byte[] key, byte[] iv)
        {
            var ms = new MemoryStream();
            var alg = Rijndael.Create();
            alg.Key = key;
            alg.IV = iv;
            var cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearText, 0, clearText.Length);
            // Close flushes the final padded block into ms; reading ms before it would miss the
            // last block.
            cs.Close();
            return ms.ToArray();
        }

        private static byte[] DecryptString(byte[] cipherData, byte[] key, byte[] iv)
        {
            var ms = new MemoryStream();
            var alg = Rijndael.Create();
            alg.Key = key;
            alg.IV = iv;
            var cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherData, 0, cipherData.Length);
            // Close also checks and strips the padding, so a wrong password usually surfaces here
            // as an exception.
            cs.Close();
            return ms.ToArray();
        }
    }
}
