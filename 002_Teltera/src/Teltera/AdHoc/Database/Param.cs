/*
 * Holds one stored-procedure parameter's name, out flag, SqlType and database column type, and
 * round-trips them through XML as a single Parameter element with four attributes. Values come
 * from the constructor or ReadXml; only StoredProcedure can be set afterwards.
 */
using System;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace Teltera.AdHoc.Database
{
    /// <summary>
    /// This class represents a stored procedure parameter
    /// </summary>
    [Serializable]
    public class Param : IXmlSerializable
    {
        private string name;
        private string dbColumnType;
        private bool isOut;

        private StoredProcedure storedProcedure;
        private SqlType sqlType;

        public string Name { get { return name; } }
        public string DBColumnType { get { return dbColumnType; } }

        public bool IsOut { get { return isOut; } }

        public StoredProcedure StoredProcedure
        {
            get { return storedProcedure; }
            set { storedProcedure = value; }
        }

        public SqlType SqlType { get { return sqlType; } }
        
        public Param(string name, bool isOut, SqlType sqlType, string dbColumnType)
        {
            this.name = name;
            this.isOut = isOut;
            this.sqlType = sqlType;
            this.dbColumnType = dbColumnType;
        }

        public void ReadXml(XmlReader reader)
        {
            // When the reader is not on a Parameter element, nothing is read and the reader is not
            // advanced, so existing field values stay.
            if (reader.Name != "Parameter") return;
            this.name = reader["Name"];
            // IsOut becomes true only for the exact text "True", the form WriteXml writes; "true"
            // or a missing attribute gives false.
            this.isOut = reader["IsOut"] == true.ToString();
            // A missing SqlType attribute falls back to the name Unknown, while any unrecognised
            // name makes Enum.Parse throw.
            this.sqlType = (SqlType)Enum.Parse(typeof(SqlType), reader["SqlType"] ?? "Unknown");
            this.dbColumnType = reader["Type"];
            // Moves the reader past this element so the caller continues with the next node.
            reader.Read();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Parameter");
            writer.WriteAttributeString("Name", this.name);
            writer.WriteAttributeString("IsOut", this.isOut.ToString());
            writer.WriteAttributeString("SqlType", this.sqlType.ToString());
            writer.WriteAttributeString("Type", this.dbColumnType);
            writer.WriteEndElement();
        }

        public XmlSchema GetSchema()
        {
            return null;
        }
    }
}
