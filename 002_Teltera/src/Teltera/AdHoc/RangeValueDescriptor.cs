namespace Teltera.AdHoc
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Text.RegularExpressions;

	/// <summary>
	/// Value-range labels of a field: each value is checked against the ranges in order and the
	/// label of the first range that holds it is shown instead of the value.
	/// </summary>
	internal class RangeValueDescriptor
	{
		/// <summary>
		/// A range of values (bounds may be open), one word, or every value, with its label.
		/// </summary>
		public class RangeDescriptor
		{
			private readonly RangeDescriptorType descriptorType;
			private readonly RefDouble minValue;
			private readonly RefDouble maxValue;
			private readonly string wordValue;
			public readonly string Value;

			public RangeDescriptor(RefDouble minValue, RefDouble maxValue, string value)
			{
				descriptorType = RangeDescriptorType.RANGE;
				this.minValue = minValue;
				this.maxValue = maxValue;
				Value = value;
			}

			public RangeDescriptor(string word, string value)
			{
				descriptorType = RangeDescriptorType.WORD;
				wordValue = word.ToUpper(CultureInfo.InvariantCulture);
				Value = value;
			}

			public RangeDescriptor(string value)
			{
				descriptorType = RangeDescriptorType.ALL;
				Value = value;
			}

			/// <summary>
			/// Ranges compare numbers, or date ticks for dates; words compare case-insensitively.
			/// </summary>
			public bool IsInRange(object value)
			{
				if (value == null || value == DBNull.Value)
					return descriptorType == RangeDescriptorType.ALL;
				string stringValue = value is IConvertible ? ((IConvertible)value).ToString(null) : value.ToString();
				switch (descriptorType)
				{
					case RangeDescriptorType.ALL:
						return true;
					case RangeDescriptorType.WORD:
						return stringValue.ToUpper(CultureInfo.InvariantCulture) == wordValue;
					default:
						double number;
						DateTime date;
						if (value is DateTime)
							number = ((DateTime)value).Ticks;
						else if (!double.TryParse(stringValue, NumberStyles.Any, CultureInfo.CurrentCulture, out number))
						{
							if (!DateTime.TryParse(stringValue, out date))
								return false;
							number = date.Ticks;
						}
						return (!minValue.HasValue || minValue.Value <= number) && (!maxValue.HasValue || maxValue.Value >= number);
				}
			}
		}

		private readonly RangeDescriptor[] descriptors;

		public RangeValueDescriptor(RangeDescriptor[] descriptors)
		{
			this.descriptors = descriptors;
		}

		/// <summary>
		/// The label of the first range holding the value, or null when none does.
		/// </summary>
		public string GetValue(object fieldValue)
		{
			foreach (RangeDescriptor descriptor in descriptors)
			{
				if (descriptor != null && descriptor.IsInRange(fieldValue))
					return descriptor.Value;
			}
			return null;
		}
	}

	/// <summary>
	/// Parses a value-range description: parts split by ';' or '|', each "values:label". The
	/// values are "X to Y" or "X-Y" (either bound may be "*"), a single number, or a word; a part
	/// without ':' labels every value. A bound ending in '%' is relative to the field's min and
	/// max (MinMaxDesignator).
	/// </summary>
	internal static class RangeValueDecriptionParser
	{
		public enum DescriptorType
		{
			Range,
			MinMaxDesignator,
			Word,
			All
		}

		public class ParsedRangeDescriptor
		{
			private readonly RefNumber minValue;
			private readonly RefNumber maxValue;
			private readonly string wordValue;
			public readonly DescriptorType DescriptorType;
			public readonly string Value;

			public ParsedRangeDescriptor(RefNumber minValue, RefNumber maxValue, string valuesText, string value)
			{
				this.minValue = minValue;
				this.maxValue = maxValue;
				wordValue = valuesText;
				Value = value;
				DescriptorType = (minValue.HasValue && minValue.Type == NumberType.Relative) || (maxValue.HasValue && maxValue.Type == NumberType.Relative)
					? DescriptorType.MinMaxDesignator : DescriptorType.Range;
			}

			public ParsedRangeDescriptor(string word, string value)
			{
				wordValue = word;
				Value = value;
				DescriptorType = DescriptorType.Word;
			}

			public ParsedRangeDescriptor(string value)
			{
				Value = value;
				DescriptorType = DescriptorType.All;
			}

			/// <summary>
			/// The values part as written, which a word descriptor matches.
			/// </summary>
			public string GetWordValue()
			{
				return wordValue;
			}

			public RangeValueDescriptor.RangeDescriptor ToRangeDescriptor(double min, double max)
			{
				return new RangeValueDescriptor.RangeDescriptor(ToDouble(minValue, min, max), ToDouble(maxValue, min, max), Value);
			}

			public RangeValueDescriptor.RangeDescriptor ToRangeDescriptor()
			{
				switch (DescriptorType)
				{
					case DescriptorType.All:
						return new RangeValueDescriptor.RangeDescriptor(Value);
					case DescriptorType.Word:
						return new RangeValueDescriptor.RangeDescriptor(wordValue, Value);
					default:
						return new RangeValueDescriptor.RangeDescriptor(ToDouble(minValue, 0, 0), ToDouble(maxValue, 0, 0), Value);
				}
			}

			private static RefDouble ToDouble(RefNumber number, double min, double max)
			{
				if (!number.HasValue)
					return new RefDouble();
				if (number.Type == NumberType.Absolute)
					return new RefDouble(number.Value);
				return new RefDouble((max - min) * number.Value + min);
			}
		}

		private static readonly Regex RangeRegex = new Regex(
			@"^\s*(?<min>\*|-?[\d.,]+\s*%?)\s*(?:to|-)\s*(?<max>\*|-?[\d.,]+\s*%?)\s*$", RegexOptions.IgnoreCase);

		public static ParsedRangeDescriptor[] Parse(string description)
		{
			var result = new List<ParsedRangeDescriptor>();
			if (string.IsNullOrEmpty(description) || description.Trim().ToLower().StartsWith("example"))
				return result.ToArray();

			foreach (string part in description.Split(';', '|'))
			{
				if (part.Trim().Length == 0)
					continue;
				int colon = part.IndexOf(':');
				if (colon < 0)
				{
					result.Add(new ParsedRangeDescriptor(part.Trim()));
					continue;
				}
				string values = part.Substring(0, colon).Trim();
				string label = part.Substring(colon + 1).Trim();
				RefNumber single;
				Match match = RangeRegex.Match(values);
				if (match.Success)
				{
					RefNumber min = ParseNumber(match.Groups["min"].Value);
					RefNumber max = ParseNumber(match.Groups["max"].Value);
					if (min.HasValue && max.HasValue && min.Type == max.Type && min.Value > max.Value)
						result.Add(new ParsedRangeDescriptor(max, min, values, label));
					else
						result.Add(new ParsedRangeDescriptor(min, max, values, label));
				}
				else if (TryParseNumber(values, out single))
				{
					result.Add(new ParsedRangeDescriptor(single, single, values, label));
				}
				else
				{
					result.Add(new ParsedRangeDescriptor(values.Trim('"'), label));
				}
			}
			return result.ToArray();
		}

		private static RefNumber ParseNumber(string text)
		{
			RefNumber number;
			TryParseNumber(text, out number);
			return number;
		}

		private static bool TryParseNumber(string text, out RefNumber number)
		{
			number = new RefNumber();
			text = text.Trim();
			if (text == "*")
				return false;
			bool relative = text.EndsWith("%");
			double value;
			if (!double.TryParse(relative ? text.TrimEnd('%').Trim() : text, NumberStyles.Any, CultureInfo.CurrentCulture, out value))
				return false;
			number = relative ? new RefNumber(value * 0.01, NumberType.Relative) : new RefNumber(value, NumberType.Absolute);
			return true;
		}
	}
}
