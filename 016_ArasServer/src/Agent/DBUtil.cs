/*
 * Turns colon-separated lists of numbers back into text by XORing each number with successive
 * characters of a repeating key. getpwd is the public entry point: it strips a marker prefix and
 * then decodes with a fixed key. VignereXOR also has an encode direction that produces such lists.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Diagnostics.CodeAnalysis;
using Microsoft.VisualBasic;

namespace Aras.Server.Agent
{
    /// <summary>
    /// Represents the DBUtil class
    /// </summary>
    public static class DBUtil
    {
        /// <summary>
        /// Accepts -32768 to 65535; the 0xFFFF mask maps negatives onto their 16-bit unsigned
        /// value, so -1 becomes U+FFFF.
        /// </summary>
        private static char ChrW(int CharCode)
        {
            if (CharCode < -32768 || CharCode > 65535)
            {
                throw new ArgumentException("Argument_RangeTwoBytes, CharCode");
            }
            return Convert.ToChar(CharCode & '\uffff');
        }

#pragma warning disable CA1062 // Validate arguments of public methods
        /// <summary>
        /// Encoding XORs each character with the current key character; decoding reverses this, so
        /// 'A' (65) with key 'B' (66) encodes to "3", and decoding "3" gives back 65.
        /// </summary>
        private static string VignereXOR(string str, string Pass, bool encode)
        {
            var index = 0;
            var keyIndex = 0;
            var result = string.Empty;
            string[] parts = null;
            keyIndex = 0;
            if (encode)
            {
                // Strings.Mid is 1-based, so the text index starts at 1 and the key is read at
                // keyIndex + 1.
                index = 1;
                while (index <= str.Length)
                {
                    // Every value except the first gets a ":" before it.
                    if (string.Compare(result, string.Empty, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        result += ":";
                    }
                    result += (Strings.AscW(Strings.Mid(str, index, 1)) ^ Strings.AscW(Strings.Mid(Pass, keyIndex + 1, 1))).ToString();
                    // The key index wraps modulo the key length, so the key repeats over longer
                    // input.
                    keyIndex = (keyIndex + 1) % Strings.Len(Pass);
                    index++;
                }
            }
            else
            {
                // An empty input splits into one empty part, which Convert.ToInt32 rejects with a
                // FormatException.
                parts = str.Split(new char[] { ':' });
                index = 0;
                var ubound = Information.UBound(parts, 1);
                while (index <= ubound)
                {
                    // A non-numeric part also throws a FormatException.
                    result += ChrW(Convert.ToInt32(parts[index]) ^ Strings.AscW(Strings.Mid(Pass, keyIndex + 1, 1))).ToString();
                    keyIndex = (keyIndex + 1) % Pass.Length;
                    index++;
                }
            }
            return result;
        }
#pragma warning restore CA1062 // Validate arguments of public methods

        /// <summary> Decodes a password stored with the "###1#" prefix; other values are returned unchanged. </summary>
        public static string getpwd(string pwd)
        {
            if (pwd == null)
            {
                throw new ArgumentNullException("pwd");
            }
            // The prefix must match exactly, character for character.
            if (pwd.StartsWith("###1#", StringComparison.Ordinal))
            {
                pwd = pwd.Substring("###1#".Length);
                var pass = "/Envelope/Body/Result/Item";
                pwd = VignereXOR(pwd, pass, false);
            }
            return pwd;
        }
    }
}
