namespace Teltera.AdHoc
{
	using System;
	using System.Drawing;
	using Teltera.AdHoc.Database;
	using System.Linq;

	/// <summary>
	/// This class contains meta-information about a field in the report table. 
	/// Works as a collection of formatters for a field and some metadata about that field.
	/// </summary>
	internal class FieldFormatDescriptor
	{
	    private readonly FormatContext formatContext;
        private string fieldSqlName;
        private string fieldAggregateFunctionKey;
        private IFormatter currentLevelFormatter;
        private IFormat format;
        private string formatString;

        internal void CacheProperties(Driver driver, int currentLevel, FormatCollection formats)
        {
            fieldSqlName = Field.SqlName;
            fieldAggregateFunctionKey = Field.AggregateFunctionKey;

            // A level beyond the formatter list falls back to a formatter that does nothing.
            currentLevelFormatter = Formatters.Count > currentLevel ? Formatters[currentLevel] : new DoNothingFormatter();

            format = null;
            formatString = null;
            // Only simple formatters supply a format string and a matching format from the
            // collection; otherwise both stay null.
            if (currentLevelFormatter is SimpleFormatter)
            {
                formatString = ((SimpleFormatter)currentLevelFormatter).FormatString;
                format = formats.AllValues.Cast<IFormat>().FirstOrDefault(iformat =>
                {
                    var formatter = iformat as SimpleFormat;
                    return formatter != null && formatter.FormatString.Equals(formatString);
                });
            }
        }

        /// <summary>
        /// A short writer only alternative to <see cref="Field.SqlName"/> property.
        /// </summary>
        internal string FieldSqlName
        {
            get { return fieldSqlName; }
        }

        /// <summary>
        /// A short writer only alternative to <see cref="AggregateFunction.Key"/> property.
        /// </summary>
        internal string FieldAggregateFunctionKey
        {
            get { return fieldAggregateFunctionKey; }
        }

        /// <summary>
        /// A short writer only alternative to <see cref="FieldFormatDescriptor.Formatters"/>[level].
        /// </summary>
        internal IFormatter CurrentLevelFormatter
        {
            get { return currentLevelFormatter; }
        }

        /// <summary>
        /// A short writer only alternative to <see cref="SimpleFormatter.Format"/> property.
        /// </summary>
        internal IFormat FormatterFormat
        {
            get { return format; }
        }

        /// <summary>
        /// A short writeronly alternative to <see cref="SimpleFormatter.FormatString"/> property.
        /// </summary>
        internal string FormatterFormatString
        {
            get { return formatString; }
        }

        /// <summary>
        /// A short writer only alternative to <see cref="FormatContext"/> constructor parameter.
        /// </summary>
        internal FormatContext FormatContext
        {
            get { return formatContext; }
        }

        /// <summary>
        /// Creates a new field format descriptor.
        /// </summary>
        /// <param name="sourceDataColumn">Source data column.</param>
        /// <param name="formatters">Collection of formatters to use.</param>
        /// <param name="field">A corresponding field.</param>
        internal FieldFormatDescriptor(FormatContext formatContext, AdHocDataColumn sourceDataColumn, FormatterCollection formatters, Field field)
        {
            UserVisible = true;

            this.formatContext = formatContext;
            SourceDataColumn = sourceDataColumn;
            TargetDataColumn = sourceDataColumn;

            Formatters = formatters;
            Field = field;
        }

        // color descriptors
        public BackgroundColorDescriptor BackgroundColorDescriptor { get; set; }
        public BackgroundColorDescriptor TextColorDescriptor { get; set; }
        public RangeValueDescriptor RangeValueDescriptor { get; set; }

        // property is responsible for adding or skipping a field from the output
        public bool UserVisible { get; set; }

        // properties are responsible for column mapping from source table to target (output) table
        public AdHocDataColumn SourceDataColumn { get; set; }
        public AdHocDataColumn TargetDataColumn { get; set; }
        public FormatterCollection Formatters { get; private set; }
        public Field Field { get; set; }

        /// <summary>
        /// With additional fields, dates are compared as whole days since 1 Jan 1900, e.g. 2 Jan
        /// 1900 gives 1.
        /// </summary>
        readonly DateTime originDate = new DateTime(1900, 1, 1);
        private object GetRowValue(int rowIndex)
        {
            var result = this.formatContext.SourceData.Rows[rowIndex][this.SourceDataColumn];

            if (result is DateTime && Field.AdditionalFields.Length != 0)
            {
                result = (((DateTime)result) - originDate).Days;
            }

            return result;
        }
		/// <summary>
		/// Calculates a background color according to the descriptor.
		/// </summary>
		/// <param name="rowIndex">Row to work with.</param>
		/// <returns>The color corresponding to a row data and background color descriptor.</returns>
		public Color GetBackgroundColor(int rowIndex)
		{
			// Values that are not IConvertible, including nulls, get no colour.
			object value = this.GetRowValue(rowIndex);
		    var typedValue = value as IConvertible;
		    if (typedValue == null)
                return Color.Empty;
            return BackgroundColorDescriptor.GetColor(typedValue);
		}

		/// <summary>
		/// Calculates a text color according to the descriptor.
		/// </summary>
		/// <param name="rowIndex">Row to work with.</param>
		/// <returns>The color corresponding to a row data and background color descriptor.</returns>
		public Color GetTextColor(int rowIndex)
		{
			object value = this.GetRowValue(rowIndex);

		    var typedValue = value as IConvertible;
            if (typedValue == null)
                return Color.Empty;
		    return TextColorDescriptor.GetColor(typedValue);
		}

		/// <summary>
		/// Calculates a range value according to the descriptor.
		/// </summary>
		/// <param name="rowIndex">Row to work with.</param>
		/// <returns>The value corresponding to a row data and range value descriptor.</returns>
		public string GetRangeValue(int rowIndex)
		{
			object value = this.GetRowValue(rowIndex);

            var typedValue = value as IConvertible;
            if (typedValue == null)
                return string.Empty;
            // Values that are not IConvertible, including nulls, give empty text.
            return RangeValueDescriptor.GetValue(typedValue);
		}
	}
}
