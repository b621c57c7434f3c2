/*
 * Encrypts and decrypts bytes or strings with RijndaelManaged using a 32-byte key and a 16-byte
 * IV. Each public method takes the key and IV from bytes 107–138 and 141–156 of the calling
 * assembly's public key when it has one, and otherwise from the static Key and Iv fields.
 * Decryption gives back the data only when it selects the same key and IV that encryption did. The
 * string variants wrap the byte routines with UTF-8 and Base64.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Teltera.AdHoc.Toolkits
{
    internal static class Cryptography
    {
        /// <summary>
        /// Fallback key and IV, sized for a 256-bit key and one 128-bit block, used when the caller
        /// has no public key.
        /// </summary>
        private static readonly byte[] Key = new byte[32];
        private static readonly byte[] Iv = new byte[16];

        /// <summary>
        /// Array.Copy throws ArgumentException when start + len runs past the source, so a caller's
        /// public key needs at least 157 bytes.
        /// </summary>
        private static byte[] Slice(this byte[] me, int start, int len)
        {
            var result = new byte[len];
            System.Array.Copy(me, start, result, 0, len);
            return result;
        }

        private static byte[] EncryptBytes(byte[] data, byte[] key, byte[] iv)
        {
            byte[] result;
            // Apart from KeySize, the defaults apply: 128-bit blocks, CBC and PKCS7 padding, so
            // the output is the input rounded up to the next 16-byte multiple; 20 bytes become 32,
            // and 16 become 32.
            using (RijndaelManaged rijndaelManaged = new RijndaelManaged() { KeySize = 256 })
            using (ICryptoTransform transform = rijndaelManaged.CreateEncryptor(key, iv))
            using (MemoryStream memoryStream = new MemoryStream())
            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write))
            {
                cryptoStream.Write(data, 0, data.Length);
                // FlushFinalBlock writes the padded last block; reading the stream before this
                // call would miss it.
                cryptoStream.FlushFinalBlock();
                result = memoryStream.ToArray();
            }
            return result;
        }

        private static byte[] DecryptBytes(byte[] data, byte[] key, byte[] iv)
        {
            byte[] result;
            using (RijndaelManaged rijndaelManaged = new RijndaelManaged() { KeySize = 256 })
            using (ICryptoTransform transform = rijndaelManaged.CreateDecryptor(key, iv))
            using (MemoryStream memoryStream = new MemoryStream(data))
            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read))
            {
                List<byte> list = new List<byte>();
                // Reads the plaintext one byte at a time until ReadByte returns -1; a wrong key or
                // IV, or a truncated ciphertext, typically raises CryptographicException at the
                // padding check.
                int filebyte = cryptoStream.ReadByte();
                while (filebyte >= 0)
                {
                    list.Add((byte)filebyte);
                    filebyte = cryptoStream.ReadByte();
                }
                result = list.ToArray();
            }
            return result;
        }

        internal static byte[] EncryptData(byte[] data)
        {
            // this should test for development version. we are using is whether there a public key
            return EncryptBytes(
                data,
                Assembly.GetCallingAssembly().GetName().GetPublicKey() != null && Assembly.GetCallingAssembly().GetName().GetPublicKey().Length > 0
                    ? Assembly.GetCallingAssembly().GetName().GetPublicKey().Slice(107, 32)
                    : Key,
                Assembly.GetCallingAssembly().GetName().GetPublicKey() != null && Assembly.GetCallingAssembly().GetName().GetPublicKey().Length > 0
                    ? Assembly.GetCallingAssembly().GetName().GetPublicKey().Slice(141, 16)
                    : Iv);
        }

        /// <summary>
        /// Must see the same caller public key as the matching EncryptData call, or the fallback in
        /// both.
        /// </summary>
        internal static byte[] DecryptData(byte[] data)
        {
            // this should test for development version. we are using is whether there a public key
            return DecryptBytes(
                data,
                Assembly.GetCallingAssembly().GetName().GetPublicKey() != null && Assembly.GetCallingAssembly().GetName().GetPublicKey().Length > 0
                    ? Assembly.GetCallingAssembly().GetName().GetPublicKey().Slice(107, 32)
                    : Key,
                Assembly.GetCallingAssembly().GetName().GetPublicKey() != null && Assembly.GetCallingAssembly().GetName().GetPublicKey().Length > 0
                    ? Assembly.GetCallingAssembly().GetName().GetPublicKey().Slice(141, 16)
                    : Iv);
        }

        /// <summary>
        /// For example, a 5-character ASCII string gives 16 cipher bytes and 24 Base64 characters.
        /// </summary>
        internal static string EncryptData(string data)
        {
            // this should test for development version. we are using is whether there a public key
            return System.Convert.ToBase64String(
                EncryptBytes(
                    Encoding.UTF8.GetBytes(data),
                    Assembly.GetCallingAssembly().GetName().GetPublicKey() != null && Assembly.GetCallingAssembly().GetName().GetPublicKey().Length > 0
                        ? Assembly.GetCallingAssembly().GetName().GetPublicKey().Slice(107, 32)
                        : Key,
                    Assembly.GetCallingAssembly().GetName().GetPublicKey() != null && Assembly.GetCallingAssembly().GetName().GetPublicKey().Length > 0
                        ? Assembly.GetCallingAssembly().GetName().GetPublicKey().Slice(141, 16)
                        : Iv));

        }

        /// <summary>
        /// FromBase64String throws FormatException on text that is not Base64.
        /// </summary>
        internal static string DecryptData(string data)
        {
            // this should test for development version. we are using is whether there a public key
            return Encoding.UTF8.GetString(
                DecryptBytes(
                    System.Convert.FromBase64String(data),
                    Assembly.GetCallingAssembly().GetName().GetPublicKey() != null && Assembly.GetCallingAssembly().GetName().GetPublicKey().Length > 0
                        ? Assembly.GetCallingAssembly().GetName().GetPublicKey().Slice(107, 32)
                        : Key,
                    Assembly.GetCallingAssembly().GetName().GetPublicKey() != null && Assembly.GetCallingAssembly().GetName().GetPublicKey().Length > 0
                        ? Assembly.GetCallingAssembly().GetName().GetPublicKey().Slice(141, 16)
                        : Iv));
        }
    }
}
