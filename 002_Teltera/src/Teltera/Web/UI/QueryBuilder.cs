using System;
using System.Web;
using System.Web.UI;
using Teltera.AdHoc;
using System.ComponentModel;

namespace Teltera.Web.UI
{
	/// <summary>
	/// Displays Ad Hoc Query Designer.
	/// </summary>
    [Obsolete("Please use ReportDesigner instead.")]
	public class QueryBuilder : ReportDesigner
	{
		/// <summary>
		/// Initializes a new instance of the QueryBuilder class.
		/// </summary>
		public QueryBuilder()
		{ }
	}
}
