/*
 * A percent-of-group format for numeric, real and money columns, with or without rounding. It
 * implements ITotalDifferentFormaters, and both its detail and total methods return a new
 * PercentOfGroupFormatter with the same rounding flag.
 */
using System;

using Teltera.AdHoc.Database;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Summary description for PercentOfGroupFormat.
	/// </summary>
	[Serializable]
	public class PercentOfGroupFormat : BaseFormat, ITotalDifferentFormaters
	{

		
		#region Public Properties
        private string name = ManagedResources.Instance["PercentOfGroup"];
        private string nameRounding = ManagedResources.Instance["PercentOfGroupWithRounding"];
		
		public override string Name
		{
			get
			{
				// The rounding flag chooses which resource name is shown.
				if (withRounding)  
				{
					return this.nameRounding;
				}
				return this.name;
			}
		}
		#endregion
		
		#region Public Methods
		public override IFormatter[] CreateFormatters()
		{
			return new IFormatter[] { new PercentOfGroupFormatter(this.withRounding) };
		}

		public IFormatter[] CreateFormattersForTotal()
		{
			// Totals get their own formatter instance rather than sharing the detail one.
			return new IFormatter[] { new PercentOfGroupFormatter(this.withRounding) };
		}
		#endregion
		#region Private Data Members
		
		private bool withRounding = false;
		
		#endregion

		public PercentOfGroupFormat(bool withRounding)
		{
			this.withRounding = withRounding;
			this._allowedTypeGroups = new SqlTypeGroupCollection();
			this._allowedTypeGroups.Add(SqlTypeGroup.Numeric);
			this._allowedTypeGroups.Add(SqlTypeGroup.Real);
			this._allowedTypeGroups.Add(SqlTypeGroup.Money);
		}

		/// <summary>
		/// The internal parameterless constructor turns rounding on.
		/// </summary>
		internal PercentOfGroupFormat() : this(true)
		{ 
		}
	}
}
