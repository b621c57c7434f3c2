/*
 * A general format built from a name, a format string and optional allowed and disallowed type
 * groups. It creates a SimpleFormatter with that format string.
 */
using System;

using Teltera.AdHoc.Database;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Summary description for SimpleFormat.
	/// </summary>
	[Serializable]
	public class SimpleFormat : BaseFormat
	{
		#region Public Properties

		private string _name = null;
		public override string Name
		{
			get
			{
				// A null name is filled in on first read and then cached. Formats that allow
				// DateTime show the format string applied to the current time in
				// AdHocSettings.Culture, and all others show an empty string.
				if (this._name == null)
				{
					if (this._allowedTypeGroups != null)
					{
						bool hasDateTime = false;
						// The loop stops at the first DateTime group, so hasDateTime ends true
						// exactly when any allowed group is DateTime.
						foreach(SqlTypeGroup typeGroup in this._allowedTypeGroups)
						{
							hasDateTime = typeGroup == SqlTypeGroup.DateTime;
							if (hasDateTime)
								break;
						}
						if (hasDateTime)
							this._name = string.Format(AdHocSettings.Culture, this._formatString, DateTime.Now);
					}
					if (this._name == null)
						this._name = "";
				}
				return this._name;
			}
		}

		#endregion

		#region Public Methods
		public override IFormatter[] CreateFormatters()
		{
			return new IFormatter[] { new SimpleFormatter(this._formatString) };
		}
		#endregion
		#region Constructors
		
		/// <summary>
		/// Constructors that take no defaultFor pass SqlTypeGroup.None.
		/// </summary>
		public SimpleFormat(string name, string formatString, SqlTypeGroup[] allowedTypeGroups, SqlTypeGroup[] disallowedTypeGroups)
			: this(name, formatString, allowedTypeGroups, disallowedTypeGroups, SqlTypeGroup.None)
		{
		}

		public SimpleFormat(string name, string formatString, SqlTypeGroup[] allowedTypeGroups, SqlTypeGroup[] disallowedTypeGroups, SqlTypeGroup defaultFor)
		{
			this._name = name;
			this._formatString = formatString;
			// A null or empty array leaves the collection unassigned instead of creating an empty
			// one.
			if (allowedTypeGroups != null && allowedTypeGroups.Length > 0)
			{
				this._allowedTypeGroups = new SqlTypeGroupCollection();
				foreach(SqlTypeGroup typeGroup in allowedTypeGroups)
					this._allowedTypeGroups.Add(typeGroup);
			}
			if (disallowedTypeGroups != null && disallowedTypeGroups.Length > 0)
			{
				this._disallowedTypeGroups = new SqlTypeGroupCollection();
				foreach(SqlTypeGroup typeGroup in disallowedTypeGroups)
					this._disallowedTypeGroups.Add(typeGroup);
			}
			this._defaultFor = defaultFor;
		}

		public SimpleFormat(string name, string formatString, SqlTypeGroup[] allowedTypeGroups) : this(name, formatString, allowedTypeGroups, null)
		{
		}

		/// <summary>
		/// Passes null for both group arrays, so neither collection is assigned here.
		/// </summary>
		public SimpleFormat(string name, string formatString) : this(name, formatString, null, null)
		{
		}
		#endregion
	}
}
