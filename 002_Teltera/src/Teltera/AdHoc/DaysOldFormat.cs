/*
 * Describes the "days old" format, restricted to date and datetime columns, whose name is read
 * from resources per instance and whose visibility can be switched per instance, and which hands
 * out a new DaysOldFormater on each call.
 */
using System;
using Teltera.AdHoc.Database;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Summary description for DaysOldFormat.
	/// </summary>
	[Serializable()]
	public class DaysOldFormat : BaseFormat
	{
        private string name = ManagedResources.Instance["DaysOldFormat"];
        private System.Boolean visible = true;

        public DaysOldFormat()
        {
            // Fills the allowed type groups inherited from BaseFormat with the two date groups
            // only.
            _allowedTypeGroups = new SqlTypeGroupCollection();
            _allowedTypeGroups.Add(SqlTypeGroup.Date);
            _allowedTypeGroups.Add(SqlTypeGroup.DateTime);
        }

        #region Public fields

        public override string Name
        {
            get { return name; }
        }

        public override bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }
        #endregion
        #region Public methods

        public override IFormatter[] CreateFormatters()
        {
            return new IFormatter[] { new DaysOldFormater() };
        }

        #endregion
	}
}
