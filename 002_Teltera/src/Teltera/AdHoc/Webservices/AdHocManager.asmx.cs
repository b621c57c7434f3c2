/*
 * Holds response objects for a schema-browsing web service and a helper that saves visibility
 * choices. SchemaBranchData loads the schema from AdHocContext.Driver and returns either the
 * top-level databases or the direct children of one node, adding a CheckVisibility call on each
 * child clone. For a stored procedure whose Fs is empty, it first loads the columns from the
 * driver. VisibilityUpdater turns posted Id and Vi pairs into the AdHocSettings lists of visible
 * data sources and hidden columns. UsersRolesData fills in a fixed set of three user entries.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Reporting;

namespace Teltera.AdHoc.Webservices
{
    public class SchemaBranchData : ResponseObject
    {
        public string ParentId;
        public SchemaInfoNode[] Branch;

        /// <summary>
        /// Searches by Id in nested order: each database, then its Ds, then each data source's Fs.
        /// The first match wins, so a database whose id equals a data source's id is returned
        /// first. The result is null when nothing matches.
        /// </summary>
        private static SchemaInfoNode FindNode(string parentId, DataBaseInfo[] schema)
        {
            foreach (DataBaseInfo db in schema)
            {
                if (db.Id == parentId)
                {
                    return db;
                }
                foreach (DataSourceInfo ds in db.Ds)
                {
                    if (ds.Id == parentId)
                    {
                        return ds;
                    }
                    foreach (FieldInfo f in ds.Fs)
                    {
                        if (f.Id == parentId)
                        {
                            return f;
                        }
                    }
                }
            }
            return null;
        }

        public void Initialize(string parentId)
        {
            ParentId = parentId;
            DataBaseInfo[] schema = AdHocContext.Driver.GetSchemaInfo(true);
            List<SchemaInfoNode> result = new List<SchemaInfoNode>();
            
            // A null or empty parentId means the root, and the branch gets one stub per database.
            if (string.IsNullOrEmpty(parentId))
            {
                for (int i = 0; i < schema.Length; i++)
                {
                    result.Add(schema[i].CloneWithChildrenStub());
                }
                Branch = result.ToArray();
                return;
            }            

            SchemaInfoNode node = FindNode(parentId, schema);
            // An id that matches no node gives an empty branch rather than an error.
            if (node == null)
            {
                Branch = new SchemaInfoNode[0];
                return;
            }
            
            if (node is DataSourceInfo)
            {
                DataSourceInfo dsi = (DataSourceInfo)node;
                // An "sp" node with no Fs entries gets them from the driver. Brackets, quotes and
                // backticks are stripped from the id and it is split on '.', so
                // "[dbo].[GetOrders]" gives "dbo" and "GetOrders" as the two GetSpFields
                // arguments.
                if (dsi.Ty == "sp" && (dsi.Fs.Length == 0))
                {
                    string[] dsName = dsi.Id.Replace("[", "").Replace("]", "").Replace("\"", "").Replace("`", "").Split('.');
                    Teltera.AdHoc.Database.ColumnCollection dClms = AdHocContext.Driver.GetSpFields(dsName[0], dsName[1]);

                    // Keying by FullName sorts the new fields by full name; two columns with the
                    // same FullName would make Add throw.
                    SortedList<string, Teltera.AdHoc.Database.Column> clms = new SortedList<string, Teltera.AdHoc.Database.Column>();
                    foreach (Teltera.AdHoc.Database.Column dc in dClms.AllValues)
                    {
                        clms.Add(dc.FullName, dc);
                    }                 

                    List<FieldInfo> Fs = new List<FieldInfo>();
                    foreach (Teltera.AdHoc.Database.Column clm in clms.Values)
                    {
                        FieldInfo fi = new FieldInfo();
                        fi.Hc = false;
                        fi.Id = clm.FullName;
                        fi.In = "fi.gif";
                        fi.Na = clm.Name;
                        fi.Ty = "fi";
                        fi.Vi = true;
                        Fs.Add(fi);
                    }
                    // The loaded fields are stored on dsi, so the loop below returns them like any
                    // other data source's fields.
                    dsi.Fs = Fs.ToArray();

                }
                for (int i = 0; i < dsi.Fs.Length; i++)
                {
                    FieldInfo fi = dsi.Fs[i].CloneWithChildrenStub();
                    fi.CheckVisibility();
                    result.Add(fi);
                }
            }
            else if (node is DataBaseInfo)
            {
                DataBaseInfo db = (DataBaseInfo)node;                
                for (int i = 0; i < db.Ds.Length; i++)
                {
                    DataSourceInfo ds = db.Ds[i].CloneWithChildrenStub();
                    ds.CheckVisibility();
                    result.Add(ds);
                }
            }
            Branch = result.ToArray();
        }
    }

    public class FullDatasourcesData : ResponseObject
    {
        public DataBaseInfo[] FullData;
    }

    public class UserData
    {
        public string Name;
        public string Password;
        public string HiddenFilter;
        public string HiddenFilterValues;
        public UserData() { }
    }

    public class UsersRolesData : ResponseObject
    {
        public UserData[] UsersData;

        /// <summary>
        /// Fills UsersData with three fixed entries; the Analyst and User entries carry a
        /// ShipCountry hidden filter with the value USA.
        /// </summary>
        public void Initialize()
        {
            List<UserData> lud = new List<UserData>();
            UserData ud = new UserData();
            ud.Name = "Admin";ud.Password = "<PASSWORD_1>";ud.HiddenFilter = "";ud.HiddenFilterValues ="";
            lud.Add(ud);
            ud = new UserData();
            ud.Name = "Analyst";ud.Password = "<PASSWORD_2>";ud.HiddenFilter = "ShipCountry";ud.HiddenFilterValues = "USA";
            lud.Add(ud);
            ud = new UserData();
            ud.Name = "User";ud.Password = "<PASSWORD_3>";ud.HiddenFilter = "ShipCountry";ud.HiddenFilterValues = "USA";
            lud.Add(ud);

            UsersData = lud.ToArray();
        }
    }

    internal static class VisibilityUpdater
    {
        /// <summary>
        /// Rebuilds VisibleDataSources from scratch using only entries whose Vi is 1. Each entry
        /// must be a Dictionary&lt;string, object&gt; whose "Vi" holds an int, otherwise the casts
        /// throw. Keys are the lowercased FullName of a Table built from the stripped id parts, so
        /// ids differing only in case or quoting are kept once.
        /// </summary>
        internal static void UpdateDataSources(object[] visibilityData)
        {
            Dictionary<string, int> visibleDataSources = new Dictionary<string, int>();
            // This placeholder key is always added first, so the saved array is never empty even
            // when no entry is visible.
            visibleDataSources.Add("$dummy$dummy$dummy$", 0);
            foreach (Dictionary<string, object> obj in visibilityData)
            {
                string id = (string)obj["Id"];
                bool vi = (int)obj["Vi"] == 1;
                if (vi)
                {
                    string[] names = id.Replace("[", "").Replace("]", "").Replace("\"", "").Replace("`", "").Split('.');
                    Table dbCurTable = new Table(names[1], names[0]);
                    if (!visibleDataSources.ContainsKey(dbCurTable.FullName.ToLower()))
                    {
                        visibleDataSources.Add(dbCurTable.FullName.ToLower(), 0);
                    }
                }
            }

            List<string> savedIds = new List<string>();
            foreach (string key in visibleDataSources.Keys)
            {
                savedIds.Add(key);
            }
            AdHocSettings.VisibleDataSources = savedIds.ToArray();
        }

        /// <summary>
        /// Unlike data sources, hidden columns are updated from the current setting rather than
        /// rebuilt. An entry with Vi 1 whose column is hidden removes it, and an entry with Vi 0
        /// whose column is not hidden adds it. Other combinations change nothing.
        /// </summary>
        internal static void UpdateFields(object[] visibilityData)
        {
            Dictionary<string, int> HiddenColumns = new Dictionary<string, int>();

            // A null HiddenColumns setting is treated as an empty list.
            if (AdHocSettings.HiddenColumns == null) AdHocSettings.HiddenColumns = new string[] { };
            foreach (string id in AdHocSettings.HiddenColumns)
            {
                HiddenColumns.Add(id.ToLower(), 0);
            }

            foreach (Dictionary<string, object> obj in visibilityData)
            {
                string id = (string)obj["Id"];
                bool vi = (int)obj["Vi"] == 1;
                Field curField = new Field(id);
                string key = "";
                // Matching uses the lowercased FullName of the Field's DbColumn, which is how the
                // existing hidden ids were keyed above.
                if (HiddenColumns.ContainsKey(curField.DbColumn.FullName.ToLower()))
                {
                    key = curField.DbColumn.FullName.ToLower();
                }
                bool exists = !string.IsNullOrEmpty(key);
                if (vi && exists)
                {
                    HiddenColumns.Remove(key);
                    continue;
                }
                if (!vi && !exists)
                {
                    HiddenColumns.Add(id, 0);
                    continue;
                }
            }
            List<string> savedIds = new List<string>();
            foreach (string key in HiddenColumns.Keys)
            {
                savedIds.Add(key);
            }
            AdHocSettings.HiddenColumns = savedIds.ToArray();
        }
    }
}
