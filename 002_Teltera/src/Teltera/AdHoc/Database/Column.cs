/*
 * Models one column of a table or stored procedure: its name, SqlType, native type text, owning
 * Table and index flag. FullName, SqlName and NameForSqlQuery render the name for different uses,
 * only Name, SqlType and native type survive the XML form, and InstancesEqual compares columns by
 * value.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Teltera.AdHoc.Database
{
	[Serializable]
	public class Column : IXmlSerializable
	{
		private SqlType sqlType;
		[NonSerialized]
		internal string NameLower;
        private string name;
        private string nativeType;
        private Table table;
        private bool indexed;

		public SqlType SqlType { get { return sqlType; } set { sqlType = value; } }
		public Type Type { get { return Utility.GetType(SqlType); } }
		public bool IsSpParameter { get; set; }
	    public string Name { get { return name; } set { name = value; } }
        /// <summary>
        /// Virtual tables use a short hash of the column name in queries; without a Table, or with
        /// a non-virtual one, the plain name is kept.
        /// </summary>
        internal string NameForSqlQuery
	    {
	        get
	        {
	            string name = Name;
                if (Table != null && Table.Virtual)
                    name = Toolkits.HashingToolkit.GetShortHash(name);
	            return name;
	        }
	    }

		public string NativeType { get { return nativeType; } set { nativeType = value; } }
		public Table Table { get { return table; } set { table = value; } }
		public bool Indexed { get { return indexed; } set { indexed = value; } }

		/// <summary>
		/// Needs Table set; schema dbo, table Orders and column Id give [dbo].[Orders].[Id].
		/// </summary>
		public string FullName
		{
			get { return String.Format("[{0}].[{1}].[{2}]", Table.Schema, Table.Name, Name); }
		}

		public string SqlName
		{
			get
			{
				return AdHocContext.Driver.GetSqlName(this);
			}
		}

		public Column(string name, SqlType type)
		{
			Name = name;
			SqlType = type;
			NativeType = Utility.GetType(SqlType).Name;
		}

		public Column(string name, SqlType type, string columnNativeType)
		{
			Name = name;
			SqlType = type;
			NativeType = columnNativeType;
		}

		#region IXmlSerializable Members

		/// <summary>
		/// Ignores anything but a Column element. A missing SqlType becomes Unknown, an unknown
		/// name makes Enum.Parse throw, and Table and Indexed are left unset.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			if (reader.Name != "Column")
				return;

			name = reader["Name"];
			sqlType = (SqlType)Enum.Parse(typeof(SqlType), reader["SqlType"] ?? "Unknown");
			nativeType = reader["Type"];

			reader.Read();
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("Column");
			writer.WriteAttributeString("Name", name);
			writer.WriteAttributeString("SqlType", sqlType.ToString());
			writer.WriteAttributeString("Type", nativeType);
			writer.WriteEndElement();
		}

		public XmlSchema GetSchema() { return null; }

		#endregion

        /// <summary>
        /// Null pairs and identical instances are settled first; otherwise SqlName and FullName are
        /// compared too, so both columns need a Table.
        /// </summary>
        public static bool InstancesEqual(Column col1, Column col2)
        {
            if (col1 == null && col2 == null)
                return true;
            if (ReferenceEquals(col1, col2))                
                return true;
            if (col1 == null || col2 == null)
                return false;
            return col1.SqlType == col2.SqlType &&
                col1.Name == col2.Name &&
                col1.NativeType == col2.NativeType &&
                col1.Indexed == col2.Indexed &&
                col1.SqlName == col2.SqlName &&
                col1.FullName == col2.FullName;
        }
	}
}
