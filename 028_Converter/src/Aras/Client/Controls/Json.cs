using System.Collections.Generic;
using System.Text;

namespace Aras.Client.Controls
{
    internal class Json
    {
        private Json() { }

        /// <summary>
        /// Only quotes and the listed control characters are escaped. The backslash is not doubled
        /// here, so a backslash already in the input passes through as written. Bell and vertical
        /// tab are written as \u escapes.
        /// </summary>
        private static string Escape(string str)
        {
            char[] symbols = new char[] { '\"', '\n', '\r', '\a', '\b', '\f', '\t', '\v' };
            StringBuilder sb = new StringBuilder(str);
            foreach (char symbol in symbols)
            {
                string newSymbol = symbol.ToString();
                switch (symbol)
                {
                    case '\n':
                        newSymbol = "n";
                        break;
                    case '\r':
                        newSymbol = "r";
                        break;
                    case '\t':
                        newSymbol = "t";
                        break;
                    case '\f':
                        newSymbol = "f";
                        break;
                    case '\b':
                        newSymbol = "b";
                        break;
                    case '\a':
                        newSymbol = "u0007";
                        break;
                    case '\v':
                        newSymbol = "u000b";
                        break;
                }
                sb.Replace(symbol.ToString(), @"\" + newSymbol);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes a JSON array of string arrays, e.g. [["a","b"]] for one row holding a and b. A
        /// null item is written as "" and never as null. An empty row leaves a malformed result,
        /// because the trailing-separator trimming assumes at least one item.
        /// </summary>
        public static string Serialize(List<string[]> list)
        {
            StringBuilder criteriaAsJSON = new StringBuilder();
            criteriaAsJSON.Append("[");
            foreach (string[] criteria in list)
            {
                criteriaAsJSON.Append("[");
                foreach (string criteriaItem in criteria)
                {
                    criteriaAsJSON.Append("\"");
                    if (criteriaItem != null)
                    {
                        criteriaAsJSON.Append(Escape(criteriaItem));
                    }
                    else
                    {
                        criteriaAsJSON.Append(criteriaItem);
                    }
                    criteriaAsJSON.Append("\",");
                }
                // Drops the comma after the last item of the row.
                criteriaAsJSON = criteriaAsJSON.Remove(criteriaAsJSON.Length - 1, 1);
                criteriaAsJSON.Append("], ");
            }
            // Removes the comma of the final ", " and leaves its space, so two rows end as ...] ].
            if (list.Count > 0)
                criteriaAsJSON = criteriaAsJSON.Remove(criteriaAsJSON.Length - 2, 1);
            criteriaAsJSON.Append("]");
            return criteriaAsJSON.ToString();
        }
    }
}
