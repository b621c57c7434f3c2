using System;

using Teltera.AdHoc.Database;

namespace Teltera.AdHoc
{
    /// <summary>
    /// Base class whose child classes represent formats.
    /// </summary>
    [Serializable]
    public abstract class BaseFormat : IFormat
    {
        #region Fields

        /// <summary>
        /// the format string
        /// </summary>
        protected string _formatString;

        /// <summary>
        /// the Sql Type Groups with which this format should be used
        /// </summary>
        protected SqlTypeGroupCollection _allowedTypeGroups;

        /// <summary>
        /// the Sql Type Groups with which this format can not be used
        /// </summary>
        protected SqlTypeGroupCollection _disallowedTypeGroups;

        /// <summary>
        /// Defines for which SqlTypeGroup this format is default
        /// </summary>
        protected SqlTypeGroup _defaultFor = SqlTypeGroup.None;

        #endregion

        #region Properties
        /// <summary>
        /// the name of the format
        /// </summary>
        public abstract string Name
        { get; }

        /// <summary>
        /// Creates the formatters in this module
        /// </summary>
        /// <returns>Array of IFormatter objects</returns>
        public abstract IFormatter[] CreateFormatters();

        /// <summary>
        /// Formats are always visible; the setter ignores any value assigned to it.
        /// </summary>
        public virtual bool Visible
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        /// <summary>
        /// the format string
        /// </summary>
        public virtual string FormatString
        {
            get { return _formatString; }
        }

        /// <summary>
        /// the sql type groups with which this format should be used
        /// </summary>
        public virtual SqlTypeGroupCollection AllowedTypeGroups
        {
            // These fields stay null unless a derived class sets them, so callers may see null
            // collections.
            get { return _allowedTypeGroups; }
        }

        /// <summary>
        /// to specify the sql type groups with which this format should NOT be used
        /// </summary>
        public virtual SqlTypeGroupCollection DisallowedTypeGroups
        {
            // A format can list both allowed and disallowed groups; this base class does not check
            // how they combine.
            get { return _disallowedTypeGroups; }
        }

        /// <summary>
        /// Defines for which SqlTypeGroup this format is default
        /// </summary>
        public virtual SqlTypeGroup DefaultFor
        {
            // The default is SqlTypeGroup.None, so a format is the default for no group unless a
            // derived class says so.
            get { return _defaultFor; }
        }
        #endregion
    }
}
