/*
 * Removes every regex match from a text and records each removed piece with its position in the
 * shortened text, so the pieces can later be put back into that text or into a slice of it.
 * CutText produces the shortened text and an AdInsertValueCollection, and InsertTextAfter sorts
 * that collection and splices the pieces back in.
 */
using System;
using System.Collections;
using System.Data.Odbc;
using System.Data.OracleClient;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using Npgsql;

namespace Teltera.AdHoc.Database
{
    internal static class OdbcCommandPreprocessor
    {
        #region Auxiliary classes

        private class AdInsertValueCollection : ArrayList
        {
            internal void AddInsertValue(AdInsertValue insertValue) { Add(insertValue); }
        }

        private class AdInsertValue : IComparable
        {
            /// <summary>
            /// Position in the cut text, not in the original.
            /// </summary>
            internal readonly int Index;
            internal string Value;
            /// <summary>
            /// Shared by all instances and increased atomically, so each value gets a distinct
            /// creation rank.
            /// </summary>
            private static int _nextOrder;
            private readonly int _order;

            internal AdInsertValue(int index, string value)
            {
                Index = index;
                Value = value;
                _order = System.Threading.Interlocked.Increment(ref _nextOrder);
            }

            /// <summary>
            /// Orders by Index, then by creation rank, so pieces recorded at the same position go
            /// back in the order they were cut.
            /// </summary>
            public int CompareTo(object obj)
            {
                var other = (AdInsertValue)obj;
                int result = Index.CompareTo(other.Index);
                return result != 0 ? result : _order.CompareTo(other._order);
            }
        }

        private class AdCutResult
        {
            internal readonly AdInsertValueCollection InsertValueCollection;
            internal readonly string Text;

            internal static string InsertTextAfter(AdInsertValueCollection insertValueCollection, string text, int textIndex)
            {
                insertValueCollection.Sort();

                string[] textParts = new string[insertValueCollection.Count + 1];
                string[] insertTextParts = new string[insertValueCollection.Count + 1];
                int index = textIndex;
                int insertPartIndex = 0;
                foreach (AdInsertValue insertValue in insertValueCollection)
                {
                    if (insertValue.Index >= textIndex && insertValue.Index <= textIndex + text.Length)
                    {
                        string textPart = text.Substring(index - textIndex, insertValue.Index - index);
                        textParts[insertPartIndex] = textPart;
                        insertTextParts[insertPartIndex] = insertValue.Value;
                        insertPartIndex++;
                        index = insertValue.Index;
                    }
                }
                // Slots left empty by skipped pieces stay null and add nothing when concatenated.
                textParts[insertValueCollection.Count] = text.Substring(index - textIndex);

                for (int i = 0; i < insertValueCollection.Count; ++i)
                {
                    // Prepends each piece to the segment that follows it.
                    textParts[i + 1] = insertTextParts[i] + textParts[i + 1];
                }

                string resultText = "";
                foreach (var textPart in textParts)
                {
                    resultText += textPart;
                }
                return resultText;
            }

            internal static AdCutResult CutText(string text, string regularExpression, RegexOptions regexOptions)
            {
                var insertValueCollection = new AdInsertValueCollection();

                string retText = text;
                MatchCollection matchCollection = Regex.Matches(retText, regularExpression, regexOptions);
                int subtratedLength = 0;
                foreach (Match match in matchCollection)
                {
                    insertValueCollection.AddInsertValue(new AdInsertValue(match.Index - subtratedLength, match.Value));
                    retText = retText.Remove(match.Index - subtratedLength, match.Value.Length);
                    subtratedLength += match.Value.Length;
                }
                return new AdCutResult(insertValueCollection, retText);
            }

            private AdCutResult(AdInsertValueCollection insertValueCollection, string text)
            {
                Text = text;
                InsertValueCollection = insertValueCollection;
            }
        }

        #endregion
    }
}
