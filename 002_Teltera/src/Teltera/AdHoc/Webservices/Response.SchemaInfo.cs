using System;
using System.Collections;
using System.Text.RegularExpressions;
using Teltera.AdHoc.Toolkits;
using Database = Teltera.AdHoc.Database;

namespace Teltera.AdHoc.Webservices
{
    public class SchemaInfoNode
    {
        internal object MemberwiseCloneNode()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Short field names keep the serialized schema tree small.
        /// </summary>
        public string Id;                      // Node Id
        public string Na;                      // Node Name
        public bool Hc;        // HasChildren
        public string In;           // Icon;
        public string Ty;// Object Type: ds = datasource, db = database, fi = field
        public string TyS;                       // Sql Datatype
        public bool Cf;       // isCalculatedField
    }

    public static class SchemaInfoNodeExtensions
    {
        /// <summary>
        /// A copy of the node for the lazily loaded tree: its children are left to a later call.
        /// </summary>
        public static T CloneWithChildrenStub<T>(this T node) where T : SchemaInfoNode
        {
            T clone = (T)node.MemberwiseCloneNode();
            DataBaseInfo db = clone as DataBaseInfo;
            if (db != null)
                db.Ds = new DataSourceInfo[0];
            DataSourceInfo ds = clone as DataSourceInfo;
            if (ds != null)
                ds.Fs = null;
            return clone;
        }
    }

    public class FieldInfo : SchemaInfoNode
    {
        public bool Vi = true;
        public int Stg;                  // Sql Datatype Group Key
        public bool isSpParam;

        public FieldInfo()
        {
            Ty = "fi";
            In = "fi.gif";
            Hc = false;
            Cf = false;
        }

        public void CheckVisibility()
        {
            CheckVisibility(AdHocSettings.HiddenColumnsLower);
        }

        public void CheckVisibility(Hashtable hiddenColumnsLower)
        {
            // Id is matched both against the lowercase hidden set and against FieldsRegex ignoring
            // case; either match hides the field.
            if (Utility.HashtableContainsColumnKey(hiddenColumnsLower, Id) ||
                (!string.IsNullOrEmpty(AdHocSettings.FieldsRegex) &&
                 Regex.IsMatch(Id, AdHocSettings.FieldsRegex, RegexOptions.IgnoreCase)))
            {
                Vi = false;
            }
        }
    }

    public class DataSourceInfo : SchemaInfoNode
    {
        public bool Vi = true;
        public FieldInfo[] Fs;

        public DataSourceInfo()
        {
            In = "ds.gif";
            Ty = "ds";
            Hc = true;
        }

        /// <summary>
        /// A data source is hidden when a visible list is set and does not hold it, or when its
        /// name matches TableFilterRegex.
        /// </summary>
        public void CheckVisibility()
        {
            string[] visible = AdHocSettings.VisibleDataSources;
            string id = (Id ?? "").Replace("[", "").Replace("]", "").Replace("\"", "").Replace("`", "").ToLower();
            if ((visible.Length > 0 && Array.IndexOf(visible, id) < 0) ||
                (!string.IsNullOrEmpty(AdHocSettings.TableFilterRegex) &&
                 Regex.IsMatch(Na ?? "", AdHocSettings.TableFilterRegex, RegexOptions.IgnoreCase)))
            {
                Vi = false;
            }
        }
    }

    public class DataBaseInfo : SchemaInfoNode
    {
        public DataSourceInfo[] Ds;

        public DataBaseInfo()
        {
            In = "db.gif";
            Ty = "db";
            Hc = true;
        }

    }
}
