/*
 * Describes the drill-down link format for non-binary columns. Its display name comes from
 * resources and depends on whether links open in a new window. It is visible only when both detail
 * and link formats are enabled, and it passes the same window flag to each DetailFormatter it
 * creates.
 */
using System;
using System.Data;

using Teltera.AdHoc.Database;
using Teltera.AdHoc.Reporting;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Summary description for DetailFormat.
	/// Drilldown 
	/// </summary>
	[Serializable]
	public class DetailFormat : BaseFormat
	{
		
		#region Public Properties

        /// <summary>
        /// Both names are read from resources once per instance, and Name chooses between them on
        /// every read.
        /// </summary>
        private string nameNewWindow = ManagedResources.Instance["DetailLinkNewWindow"];
        private string name = ManagedResources.Instance["DetailLink"];
		
		public override string Name
		{
			get
			{
				if (openInNewWindow)  
				{
					return this.nameNewWindow;
				}
				return this.name;
			}
		}

		public override bool Visible
		{
			get
			{
				// Both settings must be on, so turning off link formats also hides this format.
				return AdHocSettings.ShowDetailFormat && AdHocSettings.ShowLinkFormats;
			}
		}
		#endregion

        #region Public Methods
		public override IFormatter[] CreateFormatters()
		{
			return new IFormatter[] { new DetailFormatter(openInNewWindow) };
		}
		#endregion

		#region Private Data Members
		
		private bool openInNewWindow = false;
		
		#endregion

		public DetailFormat() : this(false) 
		{

		}
		/// <summary>
		/// Initializes a new instance of the DetailFormat class.
		/// </summary>
		public DetailFormat(bool openInNewWindow)
		{
			// The flag is fixed at construction, so Name and the created formatters always agree
			// on it.
			this.openInNewWindow = openInNewWindow;
			// Binary columns cannot take this format.
			this._disallowedTypeGroups = new SqlTypeGroupCollection();
			this._disallowedTypeGroups.Add(SqlTypeGroup.Binary);
		}

		[Obsolete("Decommissioned")]
		public Type GetOutputDataType(DataTable table, int columnNumber, ReportOutputOptions options, Field field)
		{
			// Returns null when link output is off and string otherwise, the same rule
			// DetailFormatter applies.
			if ((options & ReportOutputOptions.Links) == 0)
				return null;
			return typeof (string);
		}
	}
}
