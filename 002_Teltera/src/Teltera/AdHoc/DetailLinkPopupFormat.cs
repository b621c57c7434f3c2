/*
 * Describes the popup drill-down format for non-binary columns, visible whenever link formats are
 * enabled, and creates a DetailLinkPopupFormatter that shows each cell's own text.
 */
using System;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc
{
    /// <summary>
    /// Summary description for DetailLinkPopupFormat.
    /// Drilldown 
    /// </summary>
    [Serializable]
    public class DetailLinkPopupFormat : BaseFormat
    {
        #region Public Properties

        /// <summary>
        /// The display name is read from resources once, when the format is constructed.
        /// </summary>
        private string name = ManagedResources.Instance["Popup"];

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
            // A new formatter is built on every call, with default text turned off.
            return new IFormatter[] { new DetailLinkPopupFormatter(null, false, null) };
        }
        #endregion

        public DetailLinkPopupFormat()
        {
            this._disallowedTypeGroups = new SqlTypeGroupCollection();
            this._disallowedTypeGroups.Add(SqlTypeGroup.Binary);
        }
    }
}
