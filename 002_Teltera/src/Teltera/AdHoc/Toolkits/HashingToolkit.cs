/*
 * Produces 64-bit hashes of byte arrays, strings and bitmap pixels, and short base-36 digests of
 * strings. The private GetBinaryHash consumes the input in 32-byte stripes across four
 * accumulators. It then hands the leftover bytes to PostProcess for lane merging, tail mixing and
 * the final rounds, and returns the 8 bytes of the result; StringifyHash turns those into 16
 * uppercase hex characters. GetShortHash works separately from an MD5 digest of the string's
 * UTF-16 bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Teltera.AdHoc.Toolkits
{
    internal static class HashingToolkit
    {
        //Implementation of xxHash64 algorithm.
        
        #region Private
        private const int BitsInLong = 64;

        /// <summary>
        /// Five multipliers indexed 0 to 4 by the mixing steps; index 4 also seeds the result for
        /// inputs shorter than 32 bytes.
        /// </summary>
        private static readonly IList<ulong> Primes64 = new[] {
            11400714785074694791ul,
            14029467366897019727ul,
            1609587929392839161ul,
            9650029242287828579ul,
            2870177450012600261ul,
        };
        
        private const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ"; 

        private static ulong RotateLeft(ulong operand, int shiftCount)
        {
            // Masking keeps the count in 0..63; for a count of 0 the right shift by 64 is itself
            // masked to 0 by C#, so the value comes back unchanged.
            shiftCount &= BitsInLong - 1;
            return (operand << shiftCount) | (operand >> (BitsInLong - shiftCount));
        }

        private static byte[] GetBinaryHash(byte[] data)
        {
            #region InitialOps
            byte[] remainder = null;
            ulong dataCount = 0;
            int dataLength = data.Length;
            // Example: 77 bytes give remainderLength 13 and dataSegment 64, so two full stripes
            // are mixed and 13 bytes go to PostProcess.
            int remainderLength = dataLength % 32;
            int dataSegment = dataLength - remainderLength;
            ulong h = Primes64[4];

            ulong[] initValues = {
                Primes64[0] + Primes64[1],
                Primes64[1],
                0ul,
                unchecked(0ul - Primes64[0])
            };
            #endregion InitialOps
            
            if (dataSegment > 0)
            {
                for (int offset = 0; offset < dataSegment; offset += 32)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        initValues[i] = initValues[i] + BitConverter.ToUInt64(data, offset + (i * 8)) * Primes64[1];
                        initValues[i] = RotateLeft(initValues[i], 31);
                        initValues[i] = initValues[i] * Primes64[0];
                    }
                }
                // dataCount ends equal to data.Length; PostProcess uses it both to decide whether
                // the accumulators were filled and as an added term.
                dataCount += (ulong)dataSegment;
            }

            if (remainderLength > 0)
            {
                remainder = new byte[remainderLength];
                Array.Copy(data, dataSegment, remainder, 0, remainderLength);
                dataCount += (ulong)remainderLength;
            }

            PostProcess(ref h, initValues, dataCount, remainder);

            // The byte order of the returned 8 bytes follows BitConverter, so the hex text depends
            // on the machine's endianness.
            return BitConverter.GetBytes(h);
        }

        private static void PostProcess(
            ref ulong h,
            ulong[] initValues,
            ulong dataCount,
            byte[] remainder)
        {
            // Only inputs of at least 32 bytes replace the seed with the merged accumulators;
            // shorter ones keep Primes64[4] from the caller.
            if (dataCount >= 32)
            {
                h =
                    RotateLeft(initValues[0], 1) +
                    RotateLeft(initValues[1], 7) +
                    RotateLeft(initValues[2], 12) +
                    RotateLeft(initValues[3], 18);

                for (int i = 0; i < initValues.Length; i++)
                {
                    initValues[i] = initValues[i] * Primes64[1];
                    initValues[i] = RotateLeft(initValues[i], 31);
                    initValues[i] = initValues[i] * Primes64[0];
                    h = h ^ initValues[i];
                    h = (h * Primes64[0]) + Primes64[3];
                }
            }

            h = h + dataCount;

            if (remainder != null)
            {
                // Tail bytes are consumed 8, then 4, then 1 at a time. For 13 leftover bytes: one
                // 8-byte lane covers bytes 0-7, then since 13 % 8 = 5 one 4-byte word covers bytes
                // 8-11, and the byte loop starting at 13 - 13 % 4 = 12 handles byte 12.
                for (int i = 0; i < remainder.Length / 8; i++)
                {
                    h = h ^ RotateLeft(BitConverter.ToUInt64(remainder, i * 8) * Primes64[1], 31) * Primes64[0];
                    h = (RotateLeft(h, 27) * Primes64[0]) + Primes64[3];
                }

                if (remainder.Length % 8 >= 4)
                {
                    h = h ^ (BitConverter.ToUInt32(remainder, remainder.Length - (remainder.Length % 8)) *
                              Primes64[0]);
                    h = (RotateLeft(h, 23) * Primes64[1]) + Primes64[2];
                }

                for (int i = remainder.Length - (remainder.Length % 4); i < remainder.Length; i++)
                {
                    h = h ^ remainder[i] * Primes64[4];
                    h = RotateLeft(h, 11) * Primes64[0];
                }
            }

            // Final shift-xor and multiply rounds fold the high bits into the low ones; an empty
            // input reaches this point with h equal to Primes64[4].
            h = h ^ (h >> 33);
            h = h * Primes64[1];
            h = h ^ (h >> 29);
            h = h * Primes64[2];
            h = h ^ (h >> 32);
        }

        private static string StringifyHash(byte[] hash)
        {
            StringBuilder hashStr = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                hashStr.Append(hash[i].ToString("X2"));
            }
            return hashStr.ToString();
        }
        #endregion Private

        #region Internal
        internal static byte[] GetBinaryHash(string data)
        {
            return GetBinaryHash(Encoding.UTF8.GetBytes(data));
        }

        internal static string GetImageHash(Image image, byte[] additionalData = null)
        {
            bool hasAdditionalData = additionalData != null && additionalData.Length > 0;

            string hash;

            using (Bitmap bmp = new Bitmap(image))
            {
                Rectangle rec = new Rectangle(0, 0, bmp.Width, bmp.Height);
                BitmapData bmd = bmp.LockBits(rec, ImageLockMode.ReadOnly, bmp.PixelFormat);

                IntPtr ptr = bmd.Scan0;

                // Stride includes row padding, so length counts the padding bytes of every row;
                // Abs keeps the length positive when the stride is negative.
                int length = Math.Abs(bmd.Stride) * bmp.Height;

                byte[] result = hasAdditionalData ? new byte[length + additionalData.Length] : new byte[length];

                Marshal.Copy(ptr, result, 0, length);

                bmp.UnlockBits(bmd);

                // Extra bytes go after the pixel data, so the same image with different
                // additionalData hashes different input bytes.
                if (hasAdditionalData)
                {
                    for (int i = 0; i < additionalData.Length; i++)
                    {
                        result[i + length] = additionalData[i];
                    }
                }

                hash = GetLiteralHash(result);
            }
            return hash;
        }

        internal static string GetLiteralHash(byte[] data)
        {
            return StringifyHash(GetBinaryHash(data));
        }

        internal static string GetLiteralHash(string data)
        {
            return StringifyHash(GetBinaryHash(data));
        }

        internal static string GetShortHash(string str)
        {
            // Encoding.Unicode writes exactly two bytes per UTF-16 char, so this buffer fits str
            // exactly.
            byte[] bytes = new byte[str.Length * 2];
            Encoding.Unicode.GetBytes(str, 0, str.Length, bytes, 0);

            // The MD5 provider is reused through RequestToolkit.PickOrCreate under the "MD5CSP"
            // key rather than built on every call.
            var md5Hasher = RequestToolkit.PickOrCreate("MD5CSP", () => new System.Security.Cryptography.MD5CryptoServiceProvider());
            var hashed = md5Hasher.ComputeHash(bytes);

            // The 16-byte digest is read as two signed longs, so each half may carry a leading '-'
            // and the total length varies.
            string resultFirst = DecimalToArbitrarySystem(BitConverter.ToInt64(hashed, 0), 36);

            string resultSecond = DecimalToArbitrarySystem(BitConverter.ToInt64(hashed, 8), 36);

            return resultFirst + resultSecond;
        }

        private static string DecimalToArbitrarySystem(long decimalNumber, int radix)
        {
            //Check if we can convert to another base
            if (radix < 2 || radix > Digits.Length)
                throw new ArgumentException("The radix must be >= 2 and <= " + Digits.Length.ToString());

            //Check for the trivial case
            if (decimalNumber == 0)
                return "0";

            // Digits are filled from the end of a 64-char buffer, which is enough for the up to 63
            // binary digits of a positive long. Example with radix 36 and the value 36: remainder
            // 0 writes '0', then 36 / 36 = 1 writes '1', giving "10".
            int index = BitsInLong - 1;
            long currentNumber = Math.Abs(decimalNumber);
            char[] charArray = new char[BitsInLong];

            while (currentNumber != 0)
            {
                int remainder = (int)(currentNumber % radix);
                charArray[index--] = Digits[remainder];
                currentNumber = currentNumber / radix;
            }

            string result = new String(charArray, index + 1, BitsInLong - index - 1);

            return decimalNumber < 0 ? "-" + result : result;
        }
        #endregion Internal
    }
}
