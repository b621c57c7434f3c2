namespace Teltera.AdHoc
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.Globalization;

	/// <summary>
	/// This class represents a value-based color descriptor for a field of a report.
	/// Class contains an array of <see cref="RangeColorDescriptor"/>.
	/// Each row of data passed to this descriptor is checked against all the
	/// descriptors in the array, so it can return the appropriate color for a
	/// value.
	/// </summary>
	class BackgroundColorDescriptor
	{
		#region RangeHighlightDescriptor Class

		/// <summary>
		/// Describes a range of values and an associated color. 
		/// Can describe a field as a whole if min and max values are null.
		/// </summary>
        public class RangeColorDescriptor
		{
		    private readonly RangeDescriptorType descriptorType;
	        /// <summary>
            /// Color of the descriptor.
            /// </summary>
            public Color Color;

            private RefDouble MinValue;
            private RefDouble MaxValue;

			// the word value (if the descriptor type is WORD)
			string WordValue;

			#region Public Methods

			/// <summary>
			/// Checks the value for containing in the descriptor's range.
			/// </summary>
			public bool IsInRange(object value)
			{
				bool result = false;

				switch (this.descriptorType)
				{
					case RangeDescriptorType.ALL:
						result = true;
						break;

					case RangeDescriptorType.RANGE:
						string stringValue;
						// Range rules compare numbers, or date ticks when the value is not
						// numeric; values that are neither never match.
						stringValue = value == null ? null : ((IConvertible)value).ToString(null);

						double doubleValue;
						try
						{
							if (Double.TryParse(stringValue, out doubleValue))
							{
								doubleValue = double.Parse(stringValue, NumberStyles.Any);
							}
							else
							{
								DateTime d;
								if (DateTime.TryParse(stringValue, out d))
								{
									doubleValue = d.Ticks;
								}
								else
								{
									doubleValue = double.NaN;
								}
							}
						}
						catch (Exception)
						{
							doubleValue = double.NaN;
						}

						if(!double.IsNaN(doubleValue))     
						{
							// A missing bound leaves that side of the range open.
							if((!MinValue.HasValue || MinValue.Value<= doubleValue)
								&&(!MaxValue.HasValue || MaxValue.Value >= doubleValue))
							{
								result = true;
							}
						}

						break;

					case RangeDescriptorType.WORD:
                        // Word rules compare case-insensitively, since both sides are upper-cased
                        // with the invariant culture.
                        var val = value == null ? null : ((IConvertible)value).ToString(null);
                        if (val != null)
                            result = val.ToUpper(CultureInfo.InvariantCulture) == WordValue;
						break;
				}

				return result;
			}

			#endregion

			#region Constructors

			public RangeColorDescriptor(RefDouble minValue, RefDouble maxValue, Color color)
			{
			    descriptorType = RangeDescriptorType.RANGE;

				MinValue = minValue;
				MaxValue = maxValue;

                Color = color;
			}


			public RangeColorDescriptor(Color color)
			{
			    descriptorType = RangeDescriptorType.ALL;

                Color = color;
			}


			public RangeColorDescriptor(string word, Color color)
			{
			    descriptorType = RangeDescriptorType.WORD;

				WordValue = word.ToUpper(CultureInfo.InvariantCulture);
                Color = color;
			}

			#endregion
		}
		#endregion

		#region Private Data

		ArrayList valueRangeColorDescriptors = new ArrayList();

		#endregion

		public void ImportRangeColorDescriptor(RangeColorDescriptor rangeColorDescriptor)
		{
			valueRangeColorDescriptors.Add(rangeColorDescriptor);
		}


		/// <summary>
		/// Rules are checked in the order added; Color.Empty means no rule matched.
		/// </summary>
		public Color GetColor(object fieldValue)
		{
			foreach (RangeColorDescriptor rangeDescriptor in valueRangeColorDescriptors)
			{
				if (rangeDescriptor != null && rangeDescriptor.IsInRange(fieldValue))
				{
					return rangeDescriptor.Color;
				}
			}

			return Color.Empty;
		}


		#region Constructor

		public BackgroundColorDescriptor(RangeColorDescriptor[] descriptors)
		{
			valueRangeColorDescriptors.AddRange(descriptors);
		}
		#endregion
	}
}
