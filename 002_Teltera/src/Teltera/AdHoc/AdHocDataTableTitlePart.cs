/*
 * Holds one part of a group title and compares parts by column name and source value. Case
 * sensitivity and trailing-space trimming are chosen per call. The default Equals and GetHashCode
 * use the strict form: case-sensitive and untrimmed.
 */
using System;

namespace Teltera.AdHoc
{
    /// <summary>
    /// One part of a visual group title: the column, its source and formatted values and the
    /// shown title.
    /// </summary>
    [Serializable]
    public class AdHocDataTableTitlePart
    {
        public string ColumnName { get; set; }
        public string SourceValue { get; set; }
        public string FormattedValue { get; set; }
        public string Title { get; set; }
        public bool MergeWithPrevious { get; set; }

        public AdHocDataTableTitlePart(string columnName, string sourceValue, string formattedValue, string title)
        {
            ColumnName = columnName;
            SourceValue = sourceValue;
            FormattedValue = formattedValue;
            Title = title;
        }

        /// <summary>
        /// Parts are equal when they name the same column and hold the same source value.
        /// </summary>
        public bool Equals(AdHocDataTableTitlePart other, bool caseSensitive, bool trimTrailingSpaces)
        {
            if (other == null)
                return false;
            if (ColumnName != other.ColumnName)
                return false;
            string v1 = SourceValue, v2 = other.SourceValue;
            // Two null source values count as equal; a null and a non-null value never do.
            if (v1 == null || v2 == null)
                return v1 == v2;
            if (trimTrailingSpaces)
            {
                // Only trailing space characters are removed, so "A " and "A" match but a trailing
                // tab still differs.
                v1 = v1.TrimEnd(' ');
                v2 = v2.TrimEnd(' ');
            }
            return string.Equals(v1, v2, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        }

        public static bool Equals(AdHocDataTableTitlePart part1, AdHocDataTableTitlePart part2, bool caseSensitive, bool trimTrailingSpaces)
        {
            // Two null parts are equal; one null part is unequal to any instance.
            if (part1 == null || part2 == null)
                return part1 == part2;
            return part1.Equals(part2, caseSensitive, trimTrailingSpaces);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AdHocDataTableTitlePart, true, false);
        }

        public override int GetHashCode()
        {
            // The hash agrees only with the strict default Equals. Parts that are equal only when
            // compared case-insensitively or trimmed can hash differently, so this hash does not
            // suit those comparisons.
            return (ColumnName ?? "").GetHashCode() ^ (SourceValue ?? "").GetHashCode();
        }
    }
}
