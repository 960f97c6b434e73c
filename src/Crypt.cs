/*
 * Provides static helpers for two jobs. One returns the MD5 digest of a file or a string as 32
 * uppercase hex characters. The other encrypts or decrypts text with AES-256 in CBC mode and
 * passes the ciphertext around as Base64. Encrypt and decrypt derive the key and the IV in the
 * same way, so text encrypted with one key string decrypts only with that same string.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TB_Client
{
    internal class Crypt
    {

        public static string getHashFileMD5(string file) {
            using (var md5 = MD5.Create()) {
                using (var stream = File.OpenRead(file)) {
                    // BitConverter gives pairs such as "9E-10-7D"; dropping the dashes leaves 32
                    // uppercase hex digits for the 16-byte digest.
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "");
                }
            }
        }
        public static string getHashMD5(string str)
        {
            MD5 md5 = MD5.Create();
            // The bytes come from Encoding.Default rather than UTF-8, so for non-ASCII text the
            // digest depends on the platform's default encoding.
            byte[] inputBytes = Encoding.Default.GetBytes(str);
            byte[] hash = md5.ComputeHash(inputBytes);
            return BitConverter.ToString(hash).Replace("-", "");
        }

        public static string encryptRJ256Encrypt(string plainText, string cipherKey)
        {
            //setup key
            byte[] _cipherKeyByte = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(cipherKey));
            // The IV is 16 zero bytes here and in decryptRJ256Encrypt, and the two must match for
            // decryption to recover the text.
            byte[] IV = new byte[16];

            //set up encrpter
            Aes encryptor = Aes.Create();
            encryptor.Mode = CipherMode.CBC;
            // SHA-256 always yields 32 bytes, so Take(32) keeps the whole digest and any key
            // string, even an empty one, becomes a 256-bit AES key.
            encryptor.Key = _cipherKeyByte.Take(32).ToArray();
            encryptor.IV = IV;
            MemoryStream memoryStream = new MemoryStream();
            ICryptoTransform aesEncryptor = encryptor.CreateEncryptor();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, aesEncryptor, CryptoStreamMode.Write);

            //convert to bytes to it's ok to write
            byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
            cryptoStream.Write(plainBytes, 0, plainBytes.Length);
            // FlushFinalBlock pads and writes the last block; without it memoryStream would be
            // missing the final ciphertext block.
            cryptoStream.FlushFinalBlock();
            byte[] cipherTextBytes = memoryStream.ToArray();
            memoryStream.Close();
            cryptoStream.Close();
            return Convert.ToBase64String(cipherTextBytes, 0, cipherTextBytes.Length);
        }

        public static string decryptRJ256Encrypt(string cipherText, string cipherKey)
        {
            byte[] _cipherKeyByte = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(cipherKey));
            byte[] IV = new byte[16];

            Aes encryptor = Aes.Create();
            encryptor.Mode = CipherMode.CBC;
            encryptor.Key = _cipherKeyByte.Take(32).ToArray();
            encryptor.IV = IV;
            MemoryStream memoryStream = new MemoryStream();
            ICryptoTransform aesDecryptor = encryptor.CreateDecryptor();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, aesDecryptor, CryptoStreamMode.Write);
            string plainText = String.Empty;
            try
            {
                // Text that is not valid Base64 throws FormatException here, and a wrong key
                // normally fails on padding in FlushFinalBlock. Either exception leaves the method
                // once the finally block has closed the streams.
                byte[] cipherBytes = Convert.FromBase64String(cipherText);
                cryptoStream.Write(cipherBytes, 0, cipherBytes.Length);
                cryptoStream.FlushFinalBlock();
                byte[] plainBytes = memoryStream.ToArray();
                plainText = Encoding.UTF8.GetString(plainBytes, 0, plainBytes.Length);
            }
            finally
            {
                try
                {
                    memoryStream.Close();
                    cryptoStream.Close();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Failed to close streams after decrypt. " + ex.ToString());
                }
            }
            return plainText;
        }
    }
}
