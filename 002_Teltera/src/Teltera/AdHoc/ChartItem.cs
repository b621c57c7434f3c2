/*
 * Describes one field that a chart can use: its name, display label, an optional filter string or
 * a numeric-only restriction, and display defaults such as aggregate function, sorting, ordering,
 * formatting and value ranges. Callers pick a constructor by the restriction they need. They
 * adjust the rest through settable properties, whose backing fields hold the defaults below.
 */
namespace Teltera.AdHoc
{
    using System;
    using Teltera.AdHoc.Database;
    using Teltera.AdHoc.Toolkits;

	[Serializable]
	public class ChartItem
	{
        public string OnClientChange { get; set; }

        /// <summary>
        /// Backing store shared with the obsolete DefaultAggregateFunction property, so both
        /// properties read and write the same field.
        /// </summary>
        internal StandardAggregateFunctionKey DefaultAggregateFunctionKey
        {
            get { return defaultAggregateFunctionKey; }
            set { defaultAggregateFunctionKey = value; }
        }

        /// <summary>
        /// Converts between the enum and the key. The getter casts the key to its string form and
        /// parses an enum member of that name, falling back to None. The setter parses the enum
        /// name into a key, falling back to NONE.
        /// </summary>
        [Obsolete]
        public StandardAggregateFunctionType DefaultAggregateFunction
        {
            get
            {
                return TypeToolkit.ParseEnum((string)defaultAggregateFunctionKey, StandardAggregateFunctionType.None);
            }
            set
            {
                defaultAggregateFunctionKey = StandardAggregateFunctionKey.Parse(value.ToString(), StandardAggregateFunctionKey.NONE);
            }
        }

        public SqlTypeGroup DefaultAdvancedTypeGroup
        {
            get { return defaultAdvancedTypeGroup; }
            set { defaultAdvancedTypeGroup = value; }
        }

        public string Label { get; set; }

        public string Filter { get; private set; }

        public bool NumericOnly { get; private set; }

        public string FieldName { get; private set; }

        public bool FunctionVisible
        {
            get { return functionVisible; }
            set { functionVisible = value; }
        }

        public bool ShouldBeSetted
        {
            get { return shouldBeSetted; }
            set { shouldBeSetted = value; }
        }

        public bool ForbidAutoSelect { get; set; }

        public bool CanBeSorted
        {
            get { return canBeSorted; }
            set { canBeSorted = value; }
        }

        public OrderType OrderType
        {
            get { return orderType; }
            set { orderType = value; }
        }

        public bool Advanced { get; set; }

        public bool ShouldBeFormatted { get { return shouldBeFormatted; } set { shouldBeFormatted = value; } }

        public string ValueRanges { get { return valueRanges; } set { valueRanges = value; } }

        /// <summary>
        /// The flags start as true and valueRanges as an empty string rather than null. An item
        /// built by either constructor is therefore visible, settable, sortable and formatted until
        /// changed.
        /// </summary>
        private StandardAggregateFunctionKey defaultAggregateFunctionKey = StandardAggregateFunctionKey.NONE;
        private SqlTypeGroup defaultAdvancedTypeGroup = SqlTypeGroup.None;
        private bool functionVisible = true;
        private bool shouldBeSetted = true;
        private bool canBeSorted = true;
        private OrderType orderType = OrderType.NONE;
        private bool shouldBeFormatted = true;
        private string valueRanges = "";

		public ChartItem (string fieldName, string label, string filter)
		{
			FieldName = fieldName;
			Label = label;
			Filter = filter;
		}

		/// <summary>
		/// This constructor leaves Filter null, while the filter constructor leaves NumericOnly
		/// false; both setters are private, so these values are fixed once constructed.
		/// </summary>
		public ChartItem (string fieldName, string label, bool numericOnly)
		{
			FieldName = fieldName;
			Label = label;
            NumericOnly = numericOnly;
		}
	}
}
