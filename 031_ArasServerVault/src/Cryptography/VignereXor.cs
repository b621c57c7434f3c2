/*
 * Reversibly encodes a string by XORing each character code with the next character of pass,
 * cycling through pass. Encoding emits the results as decimal numbers joined by ":". Decoding
 * splits on ":" and XORs each number back. For example, "A" (65) with pass "a" (97) encodes to
 * "32".
 */
using Aras.Server.Core;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace Aras.Server.Vault.Cryptography
{
    internal static class VignereXor
    {
		   internal static string Crypt(string str, string pass, bool encode)
        {
            string cipher = string.Empty;
            int passPos = 0;
            if (encode)
            {
                for (int pos = 1; pos <= Strings.Len(str); pos++)
                {
                    if (!string.IsNullOrEmpty(cipher))
                    {
                        cipher += ":";
                    }
                    cipher += Conversions.ToString(Strings.AscW(Strings.Mid(str, pos, 1)) ^ Strings.AscW(Strings.Mid(pass, passPos + 1, 1)));
                    // pass must be non-empty, because a zero length makes this modulo throw
                    // DivideByZeroException.
                    passPos = (passPos + 1) % Strings.Len(pass);
                }
            }
            else
            {
                string[] codes = Strings.Split(str, ":", -1, CompareMethod.Binary);
                for (int codeInd = 0; codeInd <= Information.UBound(codes, 1); codeInd++)
                {
                    cipher += Strings.ChrW(Conversions.ToInteger(codes[codeInd]) ^ Strings.AscW(Strings.Mid(pass, passPos + 1, 1))).ToString();
                    passPos = (passPos + 1) % Strings.Len(pass);
                }
            }
            return cipher;
        }
    }
}
