/*
 * Turns a filter logic expression such as "1 AND (2 OR 3)" into a composite format string, then
 * fills it with caller-supplied filter clauses. The constructor validates the expression, rewrites
 * each 1-based number n as placeholder {n-1} and records the distinct numbers. GetSQLString checks
 * the supplied value count against them and substitutes.
 */
using System;
using System.Collections;

namespace Teltera.AdHoc
{
	public class FilterParser
	{
		private string formatString;
		private string originalExpression;
		/// <summary>
		/// Distinct filter numbers seen, sorted ascending once construction ends.
		/// </summary>
		internal ArrayList allNumbers;
		private static bool IsNumber(char ch)
		{
			return ch >= '0' && ch <= '9';
		}

		public string GetSQLString(object[] values )
		{
			// With numbers 1, 2 and 3 in the expression, exactly three values are accepted.
			if (allNumbers.Count > values.Length)
				throw new Exception(string.Format("The filter expression contained a {0}, but there is no filter with that number", allNumbers.Count));	
			if (allNumbers.Count < values.Length)
				throw new Exception(string.Format("There are {0} filters, but only {1} were specified in your filter expression", values.Length, allNumbers.Count));	
			return string.Format(formatString, values);
		}

		private void AddNumber(int n)
		{
			if (!allNumbers.Contains(n))
				allNumbers.Add(n);
		}

		/// <summary>
		/// Validates that numbering runs from 1 without gaps.
		/// </summary>
		public FilterParser(string s): this(s, true)
		{}

		public FilterParser(string s, bool test)
		{
			allNumbers = new ArrayList();
			originalExpression = s;
			string res = "";
			if (s != null)
			{
				s = s.ToUpperInvariant();
				// Only digits, parentheses and spaces may remain once keywords are removed, so no
				// brace can reach the format string.
				string chStr = s.Replace("AND", "").Replace("OR", "").Replace("NOT", "");
				bool isok = true;
				int len = chStr.Length;
				for (int j = 0; j < len && isok; j++)
					isok = FilterParser.IsNumber(chStr[j]) || chStr[j] == '(' || chStr[j] == ')' || chStr[j] == ' ';
				if (!isok)
					throw new Exception(string.Format("Wrong Filter Logic: \"{0}\"", this.originalExpression));
				len = s.Length;
				bool IsPrevCharNumber = false;
				string digits = "";
				// Digits build up into one number until a non-digit arrives, so "12)" becomes
				// "{11})".
				for (int i = 0; i < len; i++)
				{
					if (FilterParser.IsNumber(s[i]))
					{
						digits += s[i].ToString();
						IsPrevCharNumber = true;
					}
					else
					{
						if (IsPrevCharNumber)
						{
							int filterNumber = Int32.Parse(digits);
							res += string.Format("{{{0}}}", filterNumber-1);
							AddNumber(filterNumber);
							digits = "";
							IsPrevCharNumber = false;
						}
						res += s[i].ToString();
					}
				}
				// Flushes a number that ends the expression.
				if (IsPrevCharNumber)
				{
					int filterNumber = Int32.Parse(digits);
					res += string.Format("{{{0}}}", filterNumber-1);
					AddNumber(filterNumber);
				}

			}
			allNumbers.Sort();
			// Sorted distinct numbers have a largest value equal to their count only when they are
			// exactly 1..n. Otherwise the scan reports the first gap, so {1,3} gives "Filter
			// number 2 missing".
			if (test && allNumbers.Count > 0 && (int)allNumbers[allNumbers.Count - 1] != allNumbers.Count)
			{
				int i = 0;
				for (; i < allNumbers.Count && (int)allNumbers[i] == i + 1; i++)
				{}
				if (i < allNumbers.Count)
					throw new Exception(string.Format("Filter number {0} missing in filter expression", i + 1));
			}
			formatString = res;
		}
	}
}
