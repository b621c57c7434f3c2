/*
 * Makes and checks self-consistent tokens. A new GUID is XORed with the 8 bytes of the current UTC
 * time, and the 40-byte token is the XORed block, then the plain GUID, then the time bytes,
 * URL-token encoded. CheckToken recomputes the XOR from the last two blocks and compares it with
 * the first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Web;

namespace Aras.Utils
{
    internal static class VaultServerTokenGenerator
    {
        public static string GenerateToken()
        {
            var ticksPart = BitConverter.GetBytes(DateTime.UtcNow.ToBinary());
            var guidPart = Guid.NewGuid().ToByteArray();
            var result = XorEncryptDecrypt(guidPart, ticksPart).Concat(guidPart).Concat(ticksPart).ToArray();

            return HttpServerUtility.UrlTokenEncode(result);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static bool CheckToken(string token)
        {
            try
            {
                byte[] decoded = HttpServerUtility.UrlTokenDecode(token);
                // Bytes 32 onward are the time bytes; the first 16 bytes are the XORed GUID and
                // bytes 16 to 31 the plain one.
                var etickscrypted = decoded.Skip(32).ToArray();
                var guid = new Guid(decoded.Take(16).ToArray());
                var guidDecrypted = new Guid(XorEncryptDecrypt((decoded.Skip(16).Take(16)).ToArray(), etickscrypted).ToArray());

                return guid == guidDecrypted;
            }
            catch
            {
                // Any decoding or length error, such as a block shorter than the 16 bytes the Guid
                // constructor needs, gives false.
                return false;
            }
        }

        private static IEnumerable<byte> XorEncryptDecrypt(IEnumerable<byte> input, IList<byte> pattern)
        {
            // The pattern repeats cyclically, byte i using pattern[i % pattern.Count]; XORing
            // twice with the same pattern restores the input.
            return input.Select((b, i) => (byte)(b ^ pattern[i % pattern.Count]));
        }
    }
}
