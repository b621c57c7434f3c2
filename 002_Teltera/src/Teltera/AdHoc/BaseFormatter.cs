/*
 * Abstract base for column formatters. Subclasses supply the output type and the per-cell Format.
 * The base lazily caches the culture and the optional HTML-code attribute read from AdHocSettings,
 * and supplies a no-op PrepareFormatter and a pass-through JavaScript formatter. It also keeps
 * obsolete DataTable overloads that wrap each table in an AdHocDataTable and forward to the
 * abstract methods.
 */
using System;
using System.Data;
using System.Globalization;
using Teltera.AdHoc.Database;

namespace Teltera.AdHoc
{
	[Serializable]
	public abstract class BaseFormatter : IAdHocFormatter, IJSFormatter, IFormatter
	{
		/// <summary>
		/// Not serialized, so after deserialization it is null and the getter reloads it from
		/// AdHocSettings.Culture on first use.
		/// </summary>
		[NonSerialized]
		private CultureInfo _currentCulture;
	    private string _htmlCodeAttr;

	    public abstract Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field);

	    public abstract object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field,
	        AdHocDataTable originalTable, Field nameField);

	    protected CultureInfo CurrentCulture
		{
			get { return _currentCulture ?? (_currentCulture = AdHocSettings.Culture); }
		}

	    protected string HtmlCodeAttr
	    {
            // Cached on first read as either the data-htmlcode attribute with a leading space,
            // ready to splice into an opening tag, or an empty string; later changes to
            // ShowHtmlAsCode are not seen by this instance.
            get { return _htmlCodeAttr ?? (_htmlCodeAttr = AdHocSettings.ShowHtmlAsCode ? " data-htmlcode=\"1\"" : ""); }
	    }

	    /// <summary>
	    /// Default does nothing; subclasses override it to compute per-column state before
	    /// formatting.
	    /// </summary>
	    public virtual void PrepareFormatter(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
	    {
	    }

	    public virtual string JSFormatter()
	    {
	        return "function(value){ return value; }";
	    }

        #region Obsolete

        [Obsolete("Use GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field) IAdHocFormatter interface method instead")]
        public Type GetOutputDataType(DataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
        {
            // The interface cast dispatches to the abstract AdHocDataTable overload rather than
            // back to this obsolete one.
            return ((IAdHocFormatter) this).GetOutputDataType(new AdHocDataTable(table), columnNumber, reportOutputOptions,
                field);
        }

        [Obsolete("Use Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field, AdHocDataTable originalTable, Field nameField) IAdHocFormatter interface method instead")]
        public object Format(DataTable table, int rowNumber, int columnNumber, Field field, DataTable originalTable, Field nameField)
        {
            return ((IAdHocFormatter) this).Format(new AdHocDataTable(table), rowNumber, columnNumber, field,
                new AdHocDataTable(originalTable), nameField);
        }

        #endregion Obsolete
	}
}
