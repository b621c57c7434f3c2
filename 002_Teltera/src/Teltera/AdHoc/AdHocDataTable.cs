using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

using Teltera.AdHoc.Database;
using Teltera.AdHoc.Prerequisites;
using Teltera.AdHoc.Reports.Common;
using desInfo = Teltera.AdHoc.DesignerInfoCustomization;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Ordered list of title parts, compared part by part.
	/// </summary>
	internal class AdHocDataTableTitle : System.Collections.Generic.List<AdHocDataTableTitlePart>
	{
		public AdHocDataTableTitle()
		{
		}

		public AdHocDataTableTitle(AdHocDataTableTitle adHocTableTitle) :
			base(adHocTableTitle)
		{
		}

		/// <summary>
		/// A null on either side gives false, even when both are null; otherwise the lists must
		/// match in count and each part in order.
		/// </summary>
		public static bool Equals(AdHocDataTableTitle t1, AdHocDataTableTitle t2, bool caseSensitive, bool trimTrailingSpaces)
		{
			if ((t1 == null) || (t2 == null)) return false;
			if (t1.Count != t2.Count) return false;
			for (int i = t1.Count - 1; i >= 0; --i)
			{
				if (!t1[i].Equals(t2[i], caseSensitive, trimTrailingSpaces))
					return false;
			}
			return true;
		}
	}

	[System.Serializable()]
	public class AdHocDataTableProperties : System.Collections.Specialized.NameObjectCollectionBase
	{
		public AdHocDataTableProperties() : base() { }

		/// <summary>
		/// Entries are copied key by key, so the new collection holds the same value objects.
		/// </summary>
		public AdHocDataTableProperties(AdHocDataTableProperties properties)
			: base()
		{
			foreach (string key in properties.Keys)
			{
				this[key] = properties[key];
			}
		}

		public object this[string key]
		{
			get { return BaseGet(key); }
			set { BaseSet(key, value); }
		}

		/// <summary>
		/// Checks the keys with an exact, case-sensitive string match.
		/// </summary>
		public bool ContainsKey(string key)
		{
			return this.Keys.Cast<string>().Contains(key);
		}
	}
}
