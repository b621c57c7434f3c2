/*
 * Holds the identity and metadata of one stored report: name and category split from a full name,
 * tenant, dates, flags, load options and an optional report ID resolved through an ad hoc
 * configuration. The Predefined fields, when set, take precedence over AdHocSettings for the
 * category separator, for whether IDs are used, and for which config resolves them. When IDs are
 * in use, setting Name or Category, or splitting a full name, refreshes ReportID from the config.
 * Instances sort with uncategorized reports first, then by category and name, and GetReportInfoKey
 * builds a case-insensitive key from the full name and tenant.
 */
using System;
using System.Web.UI;
using System.Dynamic;
using System.ComponentModel;
using System.Security.Authentication;
using Teltera.AdHoc.Thumbnails;

namespace Teltera.AdHoc
{
    [Serializable]
    public class ReportInfo : IComparable
    {
        internal string ReportListKey;
        internal string ReportSetXml;
        internal string Form;
        public string ReportID;
        public string ImgUrl;
        public string Title;
        public string DesignerType;
        public int NativeTop;
        public ReportSetLoadOptions LoadOptions;

        /// <summary>
        /// The Predefined fields are marked NonSerialized, so a deserialized instance falls back to
        /// AdHocSettings.
        /// </summary>
        [NonSerialized]
        internal AdHocConfig PredefinedConfig;

        [NonSerialized]
        internal bool? PredefinedUseReportID;
        [NonSerialized]
        internal char? PredefinedCategoryCharacter;

        public bool OptionActive(ReportSetLoadOptions option)
        {
            // True only when every bit of option is set. Example: with LoadOptions A|B, option A
            // is active but A|C is not. An option of zero always tests true.
            return ((this.LoadOptions & option) == option);
        }

        private AdHocConfig GetCurrentConfig(AdHocConfig defaultValue = null)
        {
            // Lookup order is this instance's PredefinedConfig, then the argument, then
            // AdHocSettings; callers still check the result for null.
            var cfg = this.PredefinedConfig ?? defaultValue;
            if (cfg == null)
            {
                AdHocSettings.TryGetAdHocConfigOrCreateAndSetNewIfFailure(out cfg);
            }

            return cfg;
        }

        private string name;
        private string category;

        public bool UsesHiddenColumns;
        public bool ReadOnly;
        public bool ViewOnly;
        public bool IsLocked;
        public DateTime CreatedDate;
        public DateTime ModifiedDate;
        private string _tenantID;
        public string[] DataSourcesUsed;
        public string[] FilterTables;
        public string[] FieldsUsed;
        public bool Dashboard;
        public string UrlEncodedName;
        public string OwnerName;

        private bool UseReportID
        {
            get
            {
                return this.PredefinedUseReportID ?? AdHocSettings.UseReportID;
            }
        }

        internal char CategoryCharacter
        {
            get
            {
                return this.PredefinedCategoryCharacter ?? AdHocSettings.CategoryCharacter;
            }
        }

        private void UpdateReportID(AdHocConfig config = null)
        {
            var cfg = GetCurrentConfig(config);

            if (cfg != null)
            {
                // The ID is looked up by the current FullName, so it is only accurate once Name
                // and Category both hold their new values.
                this.ReportID = cfg.GetReportIDByName(this.FullName);
            }
        }

        private string GetFullNameByReportId(string fullName, AdHocConfig config = null)
        {
            var cfg = GetCurrentConfig(config);

            if (cfg != null)
            {
                // The argument is treated as an ID. If the config maps it to a name, that name is
                // returned; otherwise the input comes back unchanged as a full name.
                var nameByReportId = cfg.GetReportNameById(fullName);
                return nameByReportId ?? fullName;
            }

            return fullName;
        }

        private void SetName(string newName, bool useReportId, AdHocConfig config = null)
        {
            this.name = newName;
            if (useReportId)
            {
                UpdateReportID(config);
            }
        }

        public string Name
        {
            get { return this.name; }
            // UseReportID is read at call time, so the per-instance override or the global setting
            // decides whether ReportID is refreshed.
            set { SetName(value, this.UseReportID); }
        }

        private void SetCategory(string newCategory, bool useReportId, AdHocConfig config = null)
        {
            this.category = newCategory;
            if (useReportId)
            {
                UpdateReportID(config);
            }
        }

        public string Category
        {
            get { return this.category; }
            set { SetCategory(value, this.UseReportID); }
        }

        private void SetFullName(string newFullName, bool useReportId)
        {
            SetFullName(newFullName, useReportId, this.CategoryCharacter, GetCurrentConfig());
        }

        private void SetFullName(string newFullName, bool useReportId, char categoryCharacter, AdHocConfig config)
        {
            // Splits at the last separator, so earlier separators stay in the category. Example
            // with '/': "Sales/East/Q1" gives index 10, Name "Q1" and Category "Sales/East". With
            // no separator the index is -1, so Name is the whole string and Category is empty.
            int nameSplitIndex = newFullName.LastIndexOf(categoryCharacter);

            SetName(newFullName.Substring(nameSplitIndex + 1, newFullName.Length - nameSplitIndex - 1), useReportId, config);
            // Trailing separators are trimmed, and doubled backslashes in the category are
            // collapsed to single ones.
            SetCategory(newFullName.Substring(0, nameSplitIndex + 1).TrimEnd(new[] { categoryCharacter }).Replace("\\\\", "\\"), useReportId, config);

            // SetName and SetCategory each update the ID while the full name is only half changed;
            // this final update runs with both parts set.
            if (useReportId)
            {
                UpdateReportID(config);
            }
        }

        public string FullName
        {
            get
            {
                // An empty or null category yields just Name, with no leading separator.
                return (!String.IsNullOrEmpty(this.Category)) ? (String.Concat(this.Category, this.CategoryCharacter)) + this.Name : this.Name;
            }
            private set
            {
                SetFullName(value, this.UseReportID);
            }
        }

        #region Tenancy

        public string TenantID
        {
            get { return this._tenantID; }
            private set { _tenantID = value; }
        }

        internal void SetTenantID(string tenantID)
        {
            if (tenantID == null)
            {
                // Null is rejected, but an empty string is stored as given, unlike the
                // constructor, which maps it to "_global_".
                throw new ArgumentNullException();
            }

            this._tenantID = tenantID;
        }

        internal string GetReportInfoKey(bool asGlobalTenant = false)
        {
            // Both parts are upper-cased so lookups ignore case, and a control character keeps the
            // full name and tenant apart. With asGlobalTenant the tenant part is "_GLOBAL_".
            return (this.FullName.ToUpperInvariant() + "\u0007" +
                    (asGlobalTenant ? "_global_" : this.TenantID).ToUpperInvariant());
        }

        #endregion

        public ReportInfo(string fullName) : this(fullName, false) { }
        public ReportInfo(string fullName, bool readOnly) : this(fullName, readOnly, DateTime.Now) { }
        public ReportInfo(string fullName, bool readOnly, DateTime createdDate) : this(fullName, readOnly, createdDate, createdDate) { }
        /// <summary>
        /// Each public overload fills one more default: the current time, the created date as the
        /// modified date, the current user's tenant, then the global ID, separator and config
        /// settings.
        /// </summary>
        public ReportInfo(string fullName, bool readOnly, DateTime createdDate, DateTime modifiedDate) : this(fullName, readOnly, createdDate, modifiedDate, AdHocSettings.CurrentUserTenantId) { }
        public ReportInfo(string fullName, bool readOnly, DateTime createdDate, DateTime modifiedDate, string tenantID) : this(fullName, readOnly, createdDate, modifiedDate, tenantID, AdHocSettings.UseReportID) { }
        public ReportInfo(string fullName, bool readOnly, DateTime createdDate, DateTime modifiedDate, string tenantID, bool useReportId) : this(fullName, readOnly, createdDate, modifiedDate, tenantID, useReportId, AdHocSettings.CategoryCharacter, AdHocSettings.AdHocConfig) { }

        /// <summary>
        /// A new instance starts with a one-element array holding ThumbnailStatus.NotFound.
        /// </summary>
        internal byte[] Thumbnail = { ThumbnailStatus.NotFound };

        internal ReportInfo(string fullName, bool readOnly, DateTime createdDate, DateTime modifiedDate, string tenantID, bool useReportId, char categoryCharacter, AdHocConfig config)
        {
            var nameToSet = fullName;
            if (useReportId)
            {
                // When IDs are in use the argument may be an ID, so it is translated to a full
                // name before splitting.
                nameToSet = GetFullNameByReportId(fullName, config);
            }

            // Uses the passed separator and config, because the Predefined overrides are still
            // unset during construction.
            this.SetFullName(nameToSet, useReportId, categoryCharacter, config);
            this.ReadOnly = readOnly;
            this.CreatedDate = createdDate;
            this.ModifiedDate = modifiedDate;
            // A null or empty tenant becomes "_global_", the same value GetReportInfoKey uses for
            // the global tenant.
            this.TenantID = String.IsNullOrEmpty(tenantID) ? "_global_" : tenantID;
        }

        /// <summary>
        /// An empty full name gives an empty Name and Category.
        /// </summary>
        public ReportInfo()
            : this(String.Empty)
        {
        }

        #region IComparable Members

        public int CompareTo(object obj)
        {
            // The cast throws InvalidCastException for other types. Uncategorized reports come
            // first, then the order is by category and then by name, using culture-sensitive
            // string.CompareTo.
            ReportInfo o = (ReportInfo)obj;
            if (this.Category == String.Empty)
            {
                if (o.Category != String.Empty) return (-1);
                else return (this.Name.CompareTo(o.Name));
            }
            else
            {
                if (o.Category == String.Empty) return (1);
                else
                {
                    if (this.Category != o.Category) return (this.Category.CompareTo(o.Category));
                    else return (this.Name.CompareTo(o.Name));
                }
            }
        }
        #endregion

    }
}
