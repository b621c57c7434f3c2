using System;

namespace Teltera.AdHoc.Database
{
    /// <summary>
    /// Positional values. Null is 0, so default(SqlType) is Null, not Unknown. Add new members only
    /// at the end so stored numbers keep their meaning.
    /// </summary>
    public enum SqlType
    {
        /// <summary>
        /// The null value of .Net
        /// </summary>
        Null,
        /// <summary>
        /// Unknown type
        /// </summary>
        Unknown,
        /// <summary>
        /// Boolien type
        /// </summary>
        Boolean,
        /// <summary>
        /// Signed byte - sbyte type
        /// </summary>
        SByte,
        /// <summary>
        /// Byte - byte type
        /// </summary>
        Byte,
        /// <summary>
        /// Short - short type
        /// </summary>
        Int16,
        /// <summary>
        /// Unsigned short - ushort type
        /// </summary>
        UInt16,
        /// <summary>
        /// Int - int type
        /// </summary>
        Int32,
        /// <summary>
        /// unsigned int - uint type
        /// </summary>
        UInt32,
        /// <summary>
        /// Long - long type
        /// </summary>
        Int64,
        /// <summary>
        /// Unsigned long - ulong type
        /// </summary>
        UInt64,
        /// <summary>
        /// Float - float type
        /// </summary>
        Float,
        /// <summary>
        /// Double - double type
        /// </summary>
        Double,
        /// <summary>
        /// Decimal type
        /// </summary>
        Decimal,
        /// <summary>
        /// SmallMoney type
        /// </summary>
        SmallMoney,
        /// <summary>
        /// Money type
        /// </summary> 
        Money,
        /// <summary>
        /// The type to store date in format:<br />
        /// From:         January 1, 1900<br />
        /// To:             June 6, 2079<br />
        /// Accuracy:     to the minute.<br />
        /// Example:     '11/07/2001 15:13:00'
        /// </summary>
        SmallDateTime,
        /// <summary>
        /// The type to store date in format:<br />
        /// From:         January 1, 1753<br />
        /// To:             December 31, 9999<br />
        /// Accuracy:     to 3,33 millisec.<br />
        /// Example:     '11/07/2001 15:13:12.345'
        /// </summary>
        DateTime,
        /// <summary>
        /// Ansi Char type
        /// </summary>
        AnsiChar,
        /// <summary>
        /// Ansi characters of fixed length
        /// </summary>
        AnsiVarChar,
        /// <summary>
        /// Multi Ansi character objects of variable length
        /// </summary>
        AnsiText,
        /// <summary>
        /// Maximum ansi varied character
        /// </summary>
        AnsiVarCharMax,
        /// <summary>
        /// Character of fixed length
        /// </summary>
        Char,
        /// <summary>
        /// Characters of fixed length
        /// </summary>
        VarChar,
        /// <summary>
        /// Multi character object of variable length
        /// </summary>
        Text,
        /// <summary>
        /// Maximum varied character
        /// </summary>
        VarCharMax,
        /// <summary>
        /// Binary data of fixed length								binary
        /// </summary>
        Binary,
        /// <summary>
        /// Binary data of variable length								binary
        /// </summary>
        VarBinary,
        /// <summary>
        /// Binary data of fixed length up to 2 gigibytes					image
        /// </summary>
        Image,
        /// <summary>
        /// Maximum of the image
        /// </summary>
        VarBinaryMax,
        /// <summary>
        /// Positional like the rest; the value follows VarBinaryMax.
        /// </summary>
        Variant,
        /// <summary>
        /// Binary
        /// </summary>
        TimeStamp,
        /// <summary>
        /// Guid
        /// </summary>
        GUID,
        /// <summary>
        /// Date
        /// </summary>
        Date,
        /// <summary>
        /// Time
        /// </summary>
        Time,
        /// <summary>
        /// Structured
        /// </summary>
        Structured
    }

    /// <summary>
    /// Usign this enumeration we may select all totals
    /// for all columns with type group <b>Numeric</b>
    /// </summary>
    public enum SqlTypeGroup
    {
        /// <summary>
        /// Numeric is 0, so an unset group reads as Numeric, not None.
        /// </summary>
        Numeric,
        Real,
        Money,
        DateTime,
        Date,
        Time,
        String,
        Binary,
        Other,
        None,
		/// <summary>
		/// Boolean was added after None, so it has the highest value.
		/// </summary>
		Boolean
    }
}
