/*
 * Converts database metadata between three shapes (extracted tables and constraints, the
 * intermediate Fusion types, and the AdHoc Database model) and reads and writes columns,
 * parameters and stored procedures with BinaryWriter and BinaryReader. Table conversion runs in
 * two passes: it first builds every Table plus a lookup keyed by schema and unaliased name, then
 * resolves synonym parents through that lookup. Constraint conversion needs the aliased tables
 * already present in the DatabaseSchema, because it finds columns by bracketed path and drops any
 * constraint whose columns are not found. Each Serialize method writes fields in exactly the order
 * its Deserialize counterpart reads them.
 */
using System;
using System.Collections.Generic;
using Teltera.AdHoc.Database;
using System.IO;
using Teltera.AdHoc;
using System.Linq;
using Teltera.AdHoc.Toolkits;

namespace Teltera.Fusion
{
    internal static class FusionUtility
    {
        internal const string FusionSqlCommandHeader = "BUILDREPORT";

        /// <summary>
        /// Appends to the destination without clearing it; null parent schema or name becomes an
        /// empty string, and columns keep their source order.
        /// </summary>
        internal static void ExtractedToFusionTables(List<ExtractedTable> sourceCollection, List<FusionTable> destinationCollection)
        {
            foreach (var table in sourceCollection)
            {
                string parentSchema = table.ParentSchema ?? "";
                string parentName = table.ParentName ?? "";
                var fTable = new FusionTable(table.Schema, table.Type, table.Name, parentSchema, parentName);
                foreach (var c in table.Columns)
                {
                    fTable.Columns.Add(new FusionColumn(c.DbType, c.SqlType, c.Name));
                }
                destinationCollection.Add(fTable);
            }
        }

        internal static void FusionToNormalTables(List<FusionTable> sourceCollection, List<Table> destinationCollection, string alias, bool allowVolatileCache)
        {
            var destinationMapper = new Dictionary<string, Table>();
            var unreferencedSynonims = new Dictionary<Table, FusionTable>();
            foreach (var fTable in sourceCollection)
            {
                var schema = fTable.Schema;
                var name = fTable.Name;
                var nameWithAlias = name;

                var normalTable = new Table(AppendAlias(alias, nameWithAlias), schema);

                // Lowercased copies are filled only when the volatile cache is allowed; otherwise
                // they are left untouched here.
                if (allowVolatileCache)
                {
                    normalTable.NameWithoutAliasLower = name.ToLower();
                    normalTable.SchemaLower = normalTable.Schema.ToLower();
                }

                // When two source tables share schema and name, the first one stays in the lookup.
                if (!destinationMapper.ContainsKey(schema + "\u0007" + name)) destinationMapper.Add(schema + "\u0007" + name, normalTable);

                // Type matching ignores case; any type other than view, synonym or sp leaves the
                // Table's default Type in place.
                if (fTable.Type.ToLower() == "view")
                {
                    normalTable.Type = TableType.View;
                }
                else if (fTable.Type.ToLower() == "synonym")
                {
                    normalTable.Type = TableType.Synonym;
                    // Synonyms are resolved in a second pass because a parent may appear later in
                    // the source list than the synonym.
                    if (!unreferencedSynonims.ContainsKey(normalTable)) unreferencedSynonims.Add(normalTable, fTable);
                }
                else if (fTable.Type.ToLower() == "sp")
                {
                    normalTable.Type = TableType.StoredProcedure;
                }

                destinationCollection.Add(normalTable);
            }
            // Clean up the references in serialized synonyms
            foreach (var pair in unreferencedSynonims)
            {
                Table parentTable;
                // Only parents present in the same source collection are resolved; others keep
                // whatever ParentSchema and ParentName the Table already had. Because the parent
                // Table's name is copied, an alias "a" with parent dbo.T yields ParentName "a/T".
                if (destinationMapper.TryGetValue(pair.Value.ParentSchema + "\u0007" + pair.Value.ParentName, out parentTable))
                {
                    pair.Key.ParentSchema = parentTable.Schema;
                    pair.Key.ParentName = parentTable.Name;
                }
            }
        }

        internal static void ExtractedToFusionConstraints(List<ExtractedConstraint> sourceCollection, List<FusionConstraint> destinationCollection)
        {
            foreach (var constraint in sourceCollection)
            {
                destinationCollection.Add(new FusionConstraint(constraint.PrimarySchema, constraint.PrimaryTable, constraint.PrimaryColumn, constraint.ForeignSchema, constraint.ForeignTable, constraint.ForeignColumn));
            }
        }

        /// <summary>
        /// Both ends are looked up as "[schema].[aliased table].[column]" using the connection's
        /// own AppendAlias; a constraint is kept only if both columns exist in the schema.
        /// </summary>
        internal static void FusionToNormalConstraints(List<FusionConstraint> sourceCollection, List<Constraint> destinationCollection, FusionConnection forAlias, DatabaseSchema schema)
        {
            foreach (var fConstraint in sourceCollection)
            {
                var primary = "[" + fConstraint.PrimarySchema + "].[" + forAlias.AppendAlias(fConstraint.PrimaryTable) + "].[" + fConstraint.PrimaryColumn + "]";
                var foreign = "[" + fConstraint.ForeignSchema + "].[" + forAlias.AppendAlias(fConstraint.ForeignTable) + "].[" + fConstraint.ForeignColumn + "]";
                var primaryColumn = schema.FindColumn(primary);
                var foreignColumn = schema.FindColumn(foreign);
                if (primaryColumn != null && foreignColumn != null)
                {
                    destinationCollection.Add(new Constraint(primaryColumn, foreignColumn));
                }
            }
        }

        /// <summary>
        /// ("src", "Orders") gives "src/Orders"; a null or empty alias returns the name unchanged.
        /// </summary>
        internal static string AppendAlias(string aliasToAppend, string s)
        {
            if (string.IsNullOrEmpty(aliasToAppend)) return s;
            return aliasToAppend + "/" + s;
        }

        /// <summary>
        /// Field order Name, IsOut, SqlType as Int32, DBColumnType must match DeserializeSpParam.
        /// </summary>
        internal static void SerializeSpParam(BinaryWriter writer, Teltera.AdHoc.Database.Param p)
        {
            writer.Write(p.Name);
            writer.Write(p.IsOut);
            writer.Write((int)(p.SqlType));
            writer.Write(p.DBColumnType);
        }

        internal static Teltera.AdHoc.Database.Param DeserializeSpParam(BinaryReader reader)
        {
                var name = reader.ReadString();
                var isOut = reader.ReadBoolean();
                var sqlType = (SqlType)reader.ReadInt32();
                var nativeType = reader.ReadString();
                return new Teltera.AdHoc.Database.Param(name, isOut, sqlType, nativeType);
        }

        /// <summary>
        /// Writes Name, SqlType as Int32 and NativeType, the order DeserializeColumn reads back.
        /// </summary>
        internal static void SerializeColumn(BinaryWriter writer, Teltera.AdHoc.Database.Column c)
        {
            writer.Write(c.Name);
            writer.Write((int) (c.SqlType));
            writer.Write(c.NativeType);
        }

        internal static Teltera.AdHoc.Database.Column DeserializeColumn(BinaryReader reader)
        {
            var name = reader.ReadString();
            var sqlType = (SqlType)reader.ReadInt32();
            var nativeType = reader.ReadString();
            var column = new Teltera.AdHoc.Database.Column(name, sqlType, nativeType);
            return column;
        }

        /// <summary>
        /// The name is passed through nameCorrector before writing, whereas reading prepends an
        /// alias instead.
        /// </summary>
        internal static void SerializeStoredProcedure(BinaryWriter writer, StoredProcedure sp, Func<string, string> nameCorrector)
        {
            writer.Write(nameCorrector(sp.Name));
            writer.Write(sp.Schema);
            // BinaryWriter rejects null strings, so a missing package is written as "" and read
            // back as null; an empty package therefore also comes back as null.
            writer.Write((sp.Package == null)? "" : sp.Package);
            // ToBinary packs the DateTime and its Kind into one Int64, which FromBinary restores
            // on read.
            writer.Write(sp.CreatedDate.ToBinary());
        }

        internal static StoredProcedure DeserializeStoredProcedure(BinaryReader reader, string aliasToAppend)
        {
            var name = AppendAlias(aliasToAppend, reader.ReadString());
            var schema = reader.ReadString();
            var package = reader.ReadString();
            var createdDate = DateTime.FromBinary(reader.ReadInt64());
            return new StoredProcedure(name, schema, (package == "") ? null : package,createdDate);
        }

        /// <summary>
        /// Returns two lists of spellings: the first keeps up to three name parts, the second up to
        /// two, each in bracketed and unbracketed form. A null input gives two empty arrays.
        /// </summary>
        internal static Tuple<string[], string[]> NormalizeDatasources(IDirectFusionDriver driver, string[] fusionDatasources)
        {
            var normalized = new List<string>();
            var corresponding = new List<string>();

            if (fusionDatasources != null)
            {
                foreach (var ds in fusionDatasources)
                {
                    var ds1 = driver.StripAliases(ds);
                    // An unqualified name adds "[name]" and "name" to both lists.
                    if (!ds1.Contains("."))
                    {
                        var name = StringToolkit.RemoveSubstrings(ds1, new string[] { "[", "]" });
                        var entry = "[" + name + "]";
                        normalized.Add(entry);
                        normalized.Add(name);
                        corresponding.Add(entry);
                        corresponding.Add(name);
                    }
                    else
                    {
                        // If the split yields db, dbo and T, the second list gets "[dbo].[T]" and
                        // "dbo.T", and the first list gets "[db].[dbo].[T]" and "db.dbo.T".
                        var two = DatabaseToolkit.SplitEntityName(ds1, new string[] { "].[" });
                        var entry = "[" + StringToolkit.RemoveSubstrings(two[two.Length - 2], new string[] { "[", "]" }) + "].[" + StringToolkit.RemoveSubstrings(two.Last(), new string[] { "[", "]" }) + "]";
                        corresponding.Add(entry);
                        corresponding.Add(StringToolkit.RemoveSubstrings(entry, new string[] { "[", "]" }));

                        if (two.Length > 2)
                        {
                            entry = "[" + StringToolkit.RemoveSubstrings(two[two.Length - 3], new string[] { "[", "]" }) + "]." + entry;
                        }
                        normalized.Add(entry);
                        normalized.Add(StringToolkit.RemoveSubstrings(entry, new string[] { "[", "]" }));
                    }
                }
            }

            return new Tuple<string[], string[]>(normalized.ToArray(), corresponding.ToArray());
        }

        /// <summary>
        /// True only if every connection reports the same instance and either they share one
        /// database or every connection uses four-node notation; an empty list gives false because
        /// no instance is counted.
        /// </summary>
        internal static bool CanBeUsedInOneQuery(List<FusionConnection> connections)
        {
            var instances = new HashSet<string>();
            var databases = new HashSet<string>();
            var univInstanceAndDb = true;

            foreach (var c in connections)
            {
                instances.Add(c.GetInstance());
                databases.Add(c.GetDatabase());
                univInstanceAndDb &= c.UseFourNodesNotation;
            }
            return instances.Count == 1 && (databases.Count == 1 | univInstanceAndDb);
        }
    }
}
