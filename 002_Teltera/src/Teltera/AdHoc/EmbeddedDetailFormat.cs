/*
 * Describes the embedded drill-down format. It is visible when link formats are enabled, is not
 * available for binary columns, and creates a fresh EmbeddedDetailFormatter on each request.
 */
using System;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;
using Teltera.Controls;


namespace Teltera.AdHoc
{
	/// <summary>
	/// Summary description for EmbeddedDetailFormat.
    /// Drilldown 
	/// </summary>
	[Serializable]
	internal class EmbeddedDetailFormat : BaseFormat
	{
		#region Public Properties

        private string name = ManagedResources.Instance["Embedded"];

		public override string Name
		{
			get
			{
				return this.name;
			}
		}

		public override bool Visible
		{
			get
			{
				return AdHocSettings.ShowLinkFormats;
			}
		}
		#endregion
		
		
		#region Public Methods
		public override IFormatter[] CreateFormatters()
		{
			return new IFormatter[] { new EmbeddedDetailFormatter() };
		}

		#endregion
		
		public EmbeddedDetailFormat()
		{
			this._disallowedTypeGroups = new SqlTypeGroupCollection();
			this._disallowedTypeGroups.Add(SqlTypeGroup.Binary);
		}
		
	}
}
