/*
 * Regular-expression pattern strings for validating text: a character range, base64 with an
 * optional data-URI prefix, letters, digits and underscores, date-time text, an Item XML element
 * and a JSON object. The OrEmpty patterns also accept an empty string.
 */
namespace Models
{
    internal static class RegexpConstants
    {
        internal const string AlphaNumericsGroup = "a-zA-Z0-9";

        /// <summary>
        /// Whole base64 groups of four characters, with padding allowed only at the end.
        /// </summary>
        internal const string Base64Exp = "^(?:data:([a-z]+/[a-z]+(;[a-z-]+=[a-z-]+)?)?(;base64)?,)*(?:[A-Za-z0-9+/]{4})*(?:[A-Za-z0-9+/]{2}==|[A-Za-z0-9+/]{3}=)?$";

        internal const string AlphanumericUnderscoresExp = "^[a-zA-Z0-9_]*$";

        internal const string DateTimeExp = @"^[a-zA-Z0-9](?:[ \.a-zA-Z0-9:/+-]*[a-zA-Z0-9])?$";

        internal const string ItemExp = @"^\s*<Item[\s\S]*</Item>\s*$";

        internal const string ItemOrEmptyExp = @"(^$|^\s*<Item[\s\S]*</Item>\s*$)";

        internal const string JsonOrEmptyExp = @"(^$|^\s*{[\s\S]*}\s*$)";
    }
}
