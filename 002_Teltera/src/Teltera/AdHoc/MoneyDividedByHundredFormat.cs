/*
 * A format for numeric, money and real columns that creates a MoneyDividedByHundredFormatter and
 * is named after the currency symbol.
 */
using System;

using Teltera.AdHoc.Database;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Summary description for MoneyDividedByHundredFormat.
	/// </summary>
	[Serializable]
	public class MoneyDividedByHundredFormat : BaseFormat
	{
		#region Public Properties

        /// <summary>
        /// Built once per instance from AdHocSettings.Culture, for example "€/100" when the symbol
        /// is "€", so later culture changes do not rename an existing format.
        /// </summary>
        private string name = AdHocSettings.Culture.NumberFormat.CurrencySymbol + "/100";
		
		public override string Name
		{
			get
			{
				return this.name;
			}
		}
		#endregion
		#region Public Methods
		public override IFormatter[] CreateFormatters()
		{
			return new IFormatter[] { new MoneyDividedByHundredFormatter() };
		}
		#endregion
		
		public MoneyDividedByHundredFormat()
		{
			this._allowedTypeGroups = new SqlTypeGroupCollection();
			this._allowedTypeGroups.Add(SqlTypeGroup.Numeric);
			this._allowedTypeGroups.Add(SqlTypeGroup.Money);
			this._allowedTypeGroups.Add(SqlTypeGroup.Real);
		}
	}
}
