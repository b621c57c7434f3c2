/*
 * Creates and checks item ids written as 32 uppercase hexadecimal characters, which is a GUID
 * without hyphens or braces. New ids come from NewId, and GenerateNewGuidEx joins several of them
 * with semicolons. IsIdValid checks a single id against IdRegex. IsIdListStandard checks the
 * lengths of a list of ids and trims its entries in place. EqualityComparer compares ids without
 * regard to case.
 */
namespace Aras.Server.Core
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using System.Text.RegularExpressions;

    internal class GuidModuleInternal
    {
        /// <summary>
        /// The pattern is anchored and uppercase-only, so an id with lowercase hex digits fails it
        /// even though EqualityComparer would treat it as equal.
        /// </summary>
        internal static readonly Regex IdRegex = new Regex(@"^[0-9A-F]{32}$", RegexOptions.Compiled);

        internal GuidModuleInternal()
        {
        }

        public string NewId()
        {
            // Format "N" yields 32 hex digits with no separators, and upper-casing them makes the
            // result match IdRegex.
            return Guid.NewGuid().ToString("N").ToUpper(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// If quantity less the 1 - return empty string
        /// </summary>
        /// <returns></returns>
        public string GenerateNewGuidEx(long quantity)
        {
            StringBuilder retvalue = new StringBuilder();
            if (quantity > 0)
            {
                retvalue.Append(NewId());
            }

            // The loop starts at 2 because the first id is appended above without a separator. For
            // example, a quantity of 3 gives "A;B;C" with two semicolons.
            for (long i = 2; i <= quantity; i++)
            {
                retvalue.Append(";");
                retvalue.Append(NewId());
            }

            return retvalue.ToString();
        }
       
        public static bool IsIdValid(string itemId, bool doThrowException)
        {
            bool retValue;

            // The length test rejects null and wrongly sized values before the regex runs.
            if ((itemId == null) || (itemId.Length != 32))
            {
                retValue = false;
            }
            else
            {
                retValue = IdRegex.IsMatch(itemId);
            }

            if (!retValue && doThrowException)
            {
                // For a null id the message shows empty quotes.
                throw new System.ArgumentException("\"" + itemId + "\" is not a valid id");
            }

            return retValue;
        }

        internal static bool IsIdListStandard(IList<string> idsList)
        {
            if (idsList == null || idsList.Count == 0)
            {
                return false;
            }

            // Modifying the idsList to generate valid ID list if the ID from the list is trimmable else return false.
            for (int i = 0; i < idsList.Count; i++)
            {
                string id = idsList[i];

                // The raw length must be 32 to 34. After trimming it must be exactly 32 or 34. For
                // example, a 32-character id with one space on each side (34 characters) passes
                // and is stored trimmed. Characters are not checked for hex here.
                if (string.IsNullOrEmpty(id) || id.Length < 32 || id.Length > 34)
                {
                    return false;
                }

                string Id = id.Trim();

                if (Id.Length != 32 && Id.Length != 34)
                {
                    return false;
                }

                // Entries are written back as the loop goes, so a later failing entry returns
                // false and leaves the earlier entries already trimmed.
                if (Id.Length != id.Length)
                {
                    idsList[i] = Id;
                }
            }

            return true;
        }

        internal static IEqualityComparer<string> EqualityComparer
        {
            get
            {
                // Ordinal and case-insensitive, so "ABC" and "abc" compare as equal ids.
                return StringComparer.OrdinalIgnoreCase;
            }
        }
    }
}
