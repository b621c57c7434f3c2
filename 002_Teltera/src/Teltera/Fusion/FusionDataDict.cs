/*
 * Defines serializable records for a remote schema: columns, tables that carry their column lists,
 * and constraints that pair a primary and a foreign schema/table/column. Each type has a binary
 * form. Write puts its string fields through BinaryWriter in a fixed order, and the static Read
 * takes them back in that same order, so a type's Write and Read must change together. FusionTable
 * nests its columns by writing a count and then calling each column's own Write, and it reads them
 * back through FusionColumn.Read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;

namespace Teltera.Fusion
{
    [Serializable]
    public class FusionColumn
    {
        public String Name;
        public String DbType;
        public String SqlType;

        /// <summary>
        /// Writes Name, DbType and SqlType as length-prefixed strings. BinaryWriter.Write(string)
        /// throws on null, so all three fields must be set before saving.
        /// </summary>
        public void Write(BinaryWriter bw)
        {
            bw.Write(Name);
            bw.Write(DbType);
            bw.Write(SqlType);
        }

        /// <summary>
        /// Reads the three strings in write order (name, dbType, sqlType), then hands them to the
        /// constructor, whose parameter order is dbType, sqlType, name rather than the stream
        /// order.
        /// </summary>
        public static FusionColumn Read(BinaryReader br)
        {
            String name = br.ReadString();
            String dbType = br.ReadString();
            String sqlType = br.ReadString();

            return new FusionColumn(dbType, sqlType, name);
        }

        public FusionColumn(String dbType, String sqlType, String name)
        {
            DbType = dbType;
            SqlType = sqlType;
            Name = name;
        }
    }

    [Serializable]
    public class FusionTable
    {
        public String Name;
        public String Schema;
        public String Type;
        public String ParentSchema;
        public String ParentName;
        /// <summary>
        /// The constructor always creates an empty list, so Read and other callers can Add to it
        /// directly.
        /// </summary>
        public List<FusionColumn> Columns;

        public void Write(BinaryWriter bw)
        {
            bw.Write(Name);
            bw.Write(Schema);
            bw.Write(Type);
            bw.Write(ParentSchema);
            bw.Write(ParentName);
            // The column count precedes the columns so that Read knows how many FusionColumn
            // records follow. A table without columns writes 0 and nothing after it.
            bw.Write(Columns.Count);

            foreach (FusionColumn col in Columns)
            {
                col.Write(bw);
            }
        }

        public static FusionTable Read(BinaryReader br)
        {
            String name = br.ReadString();
            String schema = br.ReadString();
            String type = br.ReadString();
            String parentSchema = br.ReadString();
            String parentName = br.ReadString();

            FusionTable ft = new FusionTable(schema, type, name, parentSchema, parentName);

            // The count comes after the five header strings, matching the order used in Write.
            int cnt = br.ReadInt32();

            for (int i = 0; i < cnt; i++)
            {
                ft.Columns.Add(FusionColumn.Read(br));
            }

            return ft;
        }

        public FusionTable(String schema, String type, String name, String parentSchema, String parentName)
        {
            Schema = schema;
            Type = type;
            Name = name;
            ParentSchema = parentSchema;
            ParentName = parentName;
            Columns = new List<FusionColumn>();
        }
    }

    [Serializable]
    public class FusionConstraint
    {
        public String PrimarySchema;
        public String PrimaryTable;
        public String PrimaryColumn;
        public String ForeignSchema;
        public String ForeignTable;
        public String ForeignColumn;

        /// <summary>
        /// The field order here is the stream format: three primary-side strings, then three
        /// foreign-side strings. Read expects exactly this order.
        /// </summary>
        public void Write(BinaryWriter bw)
        {
            bw.Write(PrimarySchema);
            bw.Write(PrimaryTable);
            bw.Write(PrimaryColumn);
            bw.Write(ForeignSchema);
            bw.Write(ForeignTable);
            bw.Write(ForeignColumn);
        }

        public static FusionConstraint Read(BinaryReader br)
        {
            String primarySchema = br.ReadString();
            String primaryTable = br.ReadString();
            String primaryColumn = br.ReadString();
            String foreignSchema = br.ReadString();
            String foreignTable = br.ReadString();
            String foreignColumn = br.ReadString();

            return new FusionConstraint(primarySchema, primaryTable, primaryColumn, foreignSchema, foreignTable, foreignColumn);
        }

        public FusionConstraint(String primarySchema, String primaryTable, String primaryColumn,
                                   String foreignSchema, String foreignTable, String foreignColumn)
        {
            PrimarySchema = primarySchema;
            PrimaryTable = primaryTable;
            PrimaryColumn = primaryColumn;
            ForeignSchema = foreignSchema;
            ForeignTable = foreignTable;
            ForeignColumn = foreignColumn;
        }

    }
}
