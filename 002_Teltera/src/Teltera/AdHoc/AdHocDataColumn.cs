using System;
using System.ComponentModel;

namespace Teltera.AdHoc
{
    #region AdHocDataColumn

    [Serializable]
    public class AdHocDataColumn
    {
        /// <summary>
        /// Name of the column
        /// </summary>
        public string Name
        {
            get;
            set;
        }
        /// <summary>
        /// System type of the column
        /// </summary>
        public Type DataType
        {
            get;
            set;
        }
        /// <summary>
        /// Table this column belongs to
        /// </summary>
        public AdHocDataTable Table
        {
            get;
            set;
        }
        /// <summary>
        /// Ordinal index of this column
        /// </summary>
        public int Ordinal
        {
            get
            {
                // Looks the column up by name, so a column with no Table throws, and the result is
                // whatever the table's IndexOf returns for that name.
                return Table.Columns.IndexOf(Name);
            }
        }
        
        /// <summary>
        /// Internal settings for spreadsheet output, not exposed outside the assembly.
        /// </summary>
        internal string ExcelFormat { get; set; }
        internal string ExcelDataType { get; set; }
        public AdHocDataColumn()
        {
        }
        /// <summary>
        /// Default constructor for <see cref="AdHocDataColumn"/>
        /// </summary>
        /// <param name="name">Name of the column</param>
        /// <param name="type">System type of the column</param>
        public AdHocDataColumn(string name, Type type)
        {
            Name = name;
            DataType = type;
        }
        /// <summary>
        /// Convenient constructor for <see cref="AdHocDataColumn"/>
        /// </summary>
        /// <param name="name">Name of the column</param>
        /// <param name="type">System type of the column</param>
        /// <param name="table">Table this column belongs to</param>
        public AdHocDataColumn(string name, Type type, AdHocDataTable table)
            : this(name, type)
        {
            Table = table;
        }
    }
    
    #endregion

    #region AdHocDataColumnPropertyDescriptor

    /// <summary>
    /// Exposes one column of an AdHocDataRow as a bindable property named after the column.
    /// </summary>
    public class AdHocDataColumnPropertyDescriptor : PropertyDescriptor
    {
        AdHocDataColumn column;

        /// <summary>
        /// The column name is captured at construction, so renaming the column later does not
        /// rename the property.
        /// </summary>
        internal AdHocDataColumnPropertyDescriptor(AdHocDataColumn dataColumn) : base(dataColumn.Name, null)
        {
            this.column = dataColumn;
        }

        public override bool CanResetValue(object component)
        {
            return true;
        }

        public override Type ComponentType
        {
            get
            {
                return typeof(AdHocDataRow);
            }
        }

        public override object GetValue(object component)
        {
            // Reads the row's value through its column indexer; any component that is not an
            // AdHocDataRow throws an invalid cast.
            return ((AdHocDataRow)component)[column];
        }

        /// <summary>
        /// Reported read-only, yet SetValue and ResetValue still write to the row.
        /// </summary>
        public override bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        public override Type PropertyType
        {
            get
            {
                return column.DataType;
            }
        }

        /// <summary>
        /// Resetting stores DBNull.Value, the same filler used for padded rows.
        /// </summary>
        public override void ResetValue(object component)
        {
            ((AdHocDataRow)component)[column] = DBNull.Value;
        }

        public override void SetValue(object component, object value)
        {
            ((AdHocDataRow)component)[column] = value;
        }

        /// <summary>
        /// Column values are never reported for serialization.
        /// </summary>
        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        public override bool IsBrowsable
        {
            get
            {
                return false;
            }
        }
    }

    #endregion
}
