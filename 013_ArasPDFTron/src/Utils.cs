/*
 * Reads text as nullable numbers and flags, giving null instead of throwing when the text can't be
 * read.
 */
namespace Aras.PDFTron
{
    public static class Utils
    {
        #region Functions

        [System.CLSCompliant(false)]
        public static uint? TryParseInt(string value)
        {
            uint? res = null;
            uint tempVal;
            // Null, negative, non-numeric or overflowing text such as "-5" leaves null; "42"
            // yields 42.
            if(uint.TryParse(value, out tempVal)) {
                res = tempVal;
            }

            return res;
        }

        public static bool? TryParseBool(string value)
        {
            bool? res = null;
            if (!string.IsNullOrEmpty(value)) {
                // Only exactly "1" or "0" count; "true" or " 1" give null.
                if (value == "1") {
                    res = true;
                }
                else if(value == "0") {
                    res = false;
                }
            }
            return res;
        }

        #endregion
    }
}
