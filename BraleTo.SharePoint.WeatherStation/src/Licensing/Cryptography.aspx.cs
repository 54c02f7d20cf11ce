/*
 * Turns a string into Base64 text and back using Rijndael (AES) with a key and IV that are
 * generated on every Encrypt call. The key, ciphertext and IV are packed together in one buffer,
 * so Decrypt needs only that string. Decrypt splits the buffer with Utilities.ExtractBytes, using
 * the fixed 32-byte key and 16-byte IV sizes, which match RijndaelManaged's default 256-bit key
 * and 128-bit block.
 */
#region Usings

using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using BraleTo.SharePoint.WeatherStation;

#endregion

namespace BraleTo.SharePoint.WeatherStation.Licensing
{    
    internal static class Cryptography
    {
        /// <summary>
        /// Encodes content as UTF-8 and encrypts it with a fresh key and IV, so equal inputs give
        /// different output on each call.
        /// </summary>
        internal static string Encrypt(string content)
        {
            var plainText = Encoding.UTF8.GetBytes(content);

            try
            {
                var key = new byte[32];
                var iv = new byte[16];
            
                using (var aes = new RijndaelManaged())
                {
                    // Generating key and iv
                    aes.GenerateKey();
                    aes.GenerateIV();
                    key = aes.Key;
                    iv = aes.IV;
                    aes.Key = key;
                    aes.IV = iv;

                    using (var encrypt = aes.CreateEncryptor(key, iv))
                    {
                        using (var ms = new MemoryStream())
                        {
                            using (var cs = new CryptoStream(ms, encrypt, CryptoStreamMode.Write))
                            {
                                cs.Write(plainText, 0, plainText.Length);
                                cs.FlushFinalBlock();

                                //Get encrypted array of bytes.
                                var encrypted = ms.ToArray();

                                // Layout is key, then ciphertext, then IV; for example a 5-byte
                                // plaintext pads to one 16-byte block, giving 32 + 16 + 16 = 64
                                // bytes and 88 Base64 characters.
                                var combined = new byte[encrypted.Length + key.Length + iv.Length];
                                key.CopyTo(combined, 0);
                                encrypted.CopyTo(combined, key.Length);
                                iv.CopyTo(combined, key.Length + encrypted.Length);

                                //Return encrypted string.
                                return Convert.ToBase64String(combined);
                            }
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reverses Encrypt: null or empty input returns an empty string, and other input must be
        /// Base64 in the key, ciphertext, IV layout, or decoding or slicing throws.
        /// </summary>
        internal static string Decrypt(string content)
        {
            if (string.IsNullOrEmpty(content))
                return string.Empty;

            var key = new byte[32];
            var iv = new byte[16];
            var combined = Convert.FromBase64String(content);
            var encrypted = new byte[combined.Length - (key.Length + iv.Length)];

            // The first 32 bytes are the key, the last 16 bytes are the IV, and the span between
            // them is the ciphertext, matching the order Encrypt writes.
            key = Utilities.ExtractBytes(combined, 0, key.Length);
            iv = Utilities.ExtractBytes(combined, combined.Length - iv.Length, iv.Length);
            encrypted = Utilities.ExtractBytes(combined, key.Length, combined.Length - iv.Length - key.Length);

            using (var ms = new MemoryStream(encrypted))
            {
                using (var aes = new RijndaelManaged())
                {
                    using (var decrypt = aes.CreateDecryptor(key, iv))
                    {
                        using (var cs = new CryptoStream(ms, decrypt, CryptoStreamMode.Read))
                        {
                            // Padding only adds bytes, so the ciphertext length is at least the
                            // plaintext length and this buffer is large enough; positions past the
                            // plaintext stay zero.
                            var decrypted = new byte[encrypted.Length];
                            cs.Read(decrypted, 0, encrypted.Length);

                            // Strips those trailing zero bytes; a plaintext that itself ends in
                            // U+0000 characters loses them as well.
                            return Encoding.UTF8.GetString(decrypted).TrimEnd('\0');
                        }
                    }
                }
            }
        }
    }
}
