/*
 * Parses a WHERE text into a binary tree: its leaves are plain statements, and its inner nodes
 * join two subtrees with AND or OR. The constructor recurses through RecConstr, cutting the text
 * at the earliest " AND ", " OR " or "(" and stripping a parenthesis pair that wraps the whole
 * text. ExcludeParam then prunes leaves that mention given parameters, and ToString writes the
 * remaining tree back with each operand in parentheses.
 */
using System;
using System.Linq;

namespace Teltera.AdHoc.Database
{
	public class WhereParser
	{
        /// <summary>
        /// Operators are matched with their surrounding spaces and by case, so "a and b" stays a
        /// single leaf.
        /// </summary>
        readonly string[] separator = new[] { "(", " AND ", " OR " };
        string statment;
        WhereParser leftPart;
        WhereParser rightPart;
        string oper;

        /// <summary>
        /// Returns the smallest start index of any of the strings, or -1 when none of them occurs.
        /// </summary>
        private static int IndexOfAny(string s, string[] anyOf)
        {
            int minIndex = -1;
            foreach (string item in anyOf)
            {
                int index = s.IndexOf(item, StringComparison.Ordinal);
                if (index > -1)
                {
                    if (minIndex == -1)
                        minIndex = index;
                    else if (index < minIndex)
                        minIndex = index;
                }
            }

            return minIndex;
        }

        /// <summary>
        /// Counts the nesting depth from the '(' at startIndex and returns the index of the
        /// matching ')', or -1 if the text ends first; "(a(b)c)" from 0 gives 6.
        /// </summary>
        private static int GetStopIndex(string s, int startIndex)
        {
            int stopIndex = -1;
            int length = s.Length;
            int balance = 1;
            int j = startIndex + 1;
            while (balance != 0 && j < length)
            {
                if (s[j] == '(') balance++;
                if (s[j] == ')') balance--;
                j++;
            }

            if (balance == 0)
                stopIndex = j - 1;

            return stopIndex;
        }

        /// <summary>
        /// Because the text is split at its first operator, there is no precedence: "a AND b OR c"
        /// becomes a AND (b OR c).
        /// </summary>
        private void RecConstr(string s)
        {
            if (s == null) return;
            s = s.Trim();
            int separatorIndex = IndexOfAny(s, separator);
            if (separatorIndex > -1)
            {
                if (s[separatorIndex] == '(')
                {
                    int stopIndex = GetStopIndex(s, separatorIndex);
                    // Only -1 is below separatorIndex, which means the parenthesis is never
                    // closed.
                    if (stopIndex < separatorIndex)
                        throw new Exception(String.Format("cannot parse \"{0}\"", s));

                    int length = s.Length;
                    if (stopIndex + 1 < length)
                    {
                        //find "(aa) ..." part
                        string statment1 = s.Substring(0, stopIndex + 1);
                        string rest = s.Substring(stopIndex + 1);
                        int restIndex = IndexOfAny(rest, separator);
                        if (restIndex > -1)
                        {
                            // A second group before any operator, as in "(a)x(b)", can't be split
                            // and is rejected.
                            if (rest[restIndex] == '(')
                                throw new Exception(String.Format("cannot parse \"{0}\"", s));

                            int ln;
                            // restIndex points at the leading space, so the operator letter is one
                            // position further. ln is the operator's length.
                            if (rest[restIndex + 1] == 'O')
                            {
                                ln = 2;
                                oper = "OR";
                            }
                            else 
                            {
                                ln = 3;
                                oper = "AND";
                            }

                            // Any text before the operator is appended to the left text; the
                            // operator itself belongs to neither leaf.
                            leftPart = new WhereParser(statment1 + rest.Substring(0, restIndex));
                            rightPart = new WhereParser(rest.Substring(restIndex + ln + 1));
                        }
                        else
                        {
                            // Text follows the group but contains no operator, as in "(a) b", so
                            // the whole string is kept as one leaf.
                            statment = s;
                        }
                    }
                    else
                    {
                        // The group ends the string: "f(x)" stays a leaf, while "(a AND b)" loses
                        // its outer parentheses and is parsed again.
                        if (separatorIndex != 0)
                        {
                            statment = s;
                        }
                        else
                        {
                            string newString = s.Substring(separatorIndex + 1, stopIndex - separatorIndex - 1);
                            RecConstr(newString);
                        }
                    }
                }
                else
                {
                    // separatorIndex points at the operator's leading space, and skipping ln + 1
                    // characters passes the operator and its trailing space, so "a OR b" splits
                    // into "a" and "b".
                    int ln;
                    if (s[separatorIndex + 1] == 'O')
                    {
                        ln = 2;
                        oper = "OR";
                    }
                    else
                    {
                        ln = 3;
                        oper = "AND";
                    }

                    string statment1 = s.Substring(0, separatorIndex);
                    string statment2 = s.Substring(separatorIndex + ln + 1);
                    leftPart = new WhereParser(statment1);
                    rightPart = new WhereParser(statment2);
                }
            }
            else
            {
                statment = s;
            }
        }

        public WhereParser(string s)
        {
            RecConstr(s);
        }

        /// <summary>
        /// Returns null when the subtree must be dropped; otherwise it returns this node, with its
        /// children replaced in place. A leaf is dropped when it ordinally contains any parameter
        /// in upper case, so a lower-case mention in the statement is not matched.
        /// </summary>
        public WhereParser ExcludeParam(ParamCollection paramCollection)
        {
            if (statment != null)
            {
                foreach (string param in paramCollection)
                {
                    if (statment.Contains(param.ToUpperInvariant()))
                        return null;
                }
            }
            else if (oper != null && leftPart != null && rightPart != null)
            {
                WhereParser leftPart1 = leftPart.ExcludeParam(paramCollection);
                WhereParser rightPart1 = rightPart.ExcludeParam(paramCollection);
                if (leftPart1 == null || rightPart1 == null)
                {
                    // Losing either side of an OR drops the whole node, while an AND keeps the
                    // surviving side: excluding "@ID" from "X = @ID AND Y = 1" leaves "Y = 1".
                    if (oper == "OR")
                        return null;
                    return leftPart1 ?? rightPart1;
                }

                leftPart = leftPart1;
                rightPart = rightPart1;
            }

            return this;
        }

        /// <summary>
        /// "a AND b" prints as "((a) AND (b))".
        /// </summary>
        public override string ToString()
        {
            if (statment != null)
                return statment;
            if (oper != null && leftPart != null && rightPart != null)
                return String.Format("(({0}) {2} ({1}))", leftPart, rightPart, oper);
            return "";
        }
	}
}
