/*
 * Holds an ordered list of Field objects and converts it to and from a "Selections" XML element
 * with one child per field. Reading clears the list, then builds each field from a "Selection"
 * element together with auxiliary report data, and skipped elements set the error flag. Writing
 * emits the same root and lets each field write itself, with or without GUIDs. The other members
 * look up fields by column name, count or strip fields against the hidden-column table, and make
 * descriptions unique.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Teltera.Web.UI;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc
{
    #region FieldCollection
    [Serializable]
    public class FieldCollection : List<Field>, IXmlSerializableEx
    {
        /// <summary>
        /// Set when a Selection element throws ElementNotAllowedException during reading; ReadXml
        /// does not reset it.
        /// </summary>
        private bool hasErrors = false;

        #region Properties
        /// <summary>
        /// The getter returns the first field whose ColumnName matches, or null. The setter
        /// replaces only that first match and does nothing when no field matches.
        /// </summary>
        public new Field this[string columnName]
        {
            get
            {
                return this.Where(f => f.ColumnName == columnName).FirstOrDefault();
            }

            set
            {
                int index = FindIndex(f => f.ColumnName == columnName);
                if (index >= 0)
                {
                    this[index] = value;
                }
            }
        }
        #endregion

        #region Methods

        public int CountVisible()
        {
            // Counts only fields that are visible, have Operator 0 and are not master fields.
            return this.Where(f => f.Visible == true && f.Operator == 0 && !f.Master).Count();
        }

        #region IXmlSerializable Methods

        public XmlSchema GetSchema()
        {
            return null;
        }

        #endregion

        internal bool HasErrors
        {
            get { return hasErrors; }
        }

        internal void ReadXml(XmlReader reader, ReportListAuxData auxData)
        {
            this.Clear();

            // Accepts the root either at the current node or one Read further on, such as after an
            // XML declaration; anything else throws.
            if (!reader.IsStartElement("Selections"))
            {
                reader.Read();

                if (!reader.IsStartElement("Selections"))
                {
                    throw new Exception(ManagedResources.Instance["InvalidXMLStructure"]);
                }
            }

            // An empty Selections element is consumed and leaves the list empty.
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                return;
            }
            else
            {
                reader.ReadStartElement();

                Utility.ReadWhitespaceXmlElement(reader);

                while (reader.IsStartElement("Selection"))
                {
                    try
                    {
                        // A Selection that throws ElementNotAllowedException is not added; reading
                        // continues with the next element.
                        Field field = new Field(reader, auxData);
                        this.Add(field);
                    }
                    catch (ElementNotAllowedException)
                    {
                        hasErrors = true;
                    }

                    Utility.ReadWhitespaceXmlElement(reader);
                }

                reader.ReadEndElement();
            }
        }

        internal bool HiddenFieldsPresent
        {
            get
            {
                Hashtable hiddenColumns = AdHocSettings.HiddenColumnsLower;
                // Null entries are ignored, and fields are matched on ColumnName against the
                // lower-cased hidden-column table.
                return this.Any(f => f != null && Utility.HashtableContainsColumnKey(hiddenColumns, f.ColumnName));
            }
        }

        internal bool VisibleFieldsPresent
        {
            get
            {
                Hashtable hiddenColumns = AdHocSettings.HiddenColumnsLower;
                return this.Any(f => f != null && !Utility.HashtableContainsColumnKey(hiddenColumns, f.ColumnName));
            }
        }

        /// <summary>
        /// Unlike the two properties above, removal matches on DbColumn.
        /// </summary>
        internal void RemoveHiddenFields()
        {
            Hashtable hiddenColumns = AdHocSettings.HiddenColumnsLower;
            int i = 0;
            while (i < this.Count)
            {
                if (this[i] != null && Utility.HashtableContainsColumnKey(hiddenColumns, this[i].DbColumn))
                {
                    // RemoveAt shifts later items down, so the index is only advanced when nothing
                    // was removed.
                    this.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        public void ReadXml(XmlReader reader)
        {
            // Uses a new, empty ReportListAuxData.
            ReadXml(reader, new ReportListAuxData());
        }

        internal void ReadXml(string xml, ReportListAuxData auxData)
        {
            // The reader is built with the settings from XmlToolkit.GetSecuredXmlReaderSettings.
            ReadXml(XmlReader.Create(new StringReader(xml), XmlToolkit.GetSecuredXmlReaderSettings), auxData);
        }

        public void ReadXml(string xml)
        {
            ReadXml(xml, new ReportListAuxData());
        }

        public string WriteXml()
        {
            return WriteXml(true);
        }

        internal string WriteXml(bool writeGUIDs)
        {
            string xml = "";
            using (StringWriter sw = new StringWriter())
            {
                using (XmlTextWriter writer = new XmlTextWriter(sw))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.Indentation = 1;
                    writer.IndentChar = '\t';
                    WriteXml(writer, writeGUIDs);
                }

                // The text is read only after the writer is disposed, so all output has been
                // flushed into the StringWriter.
                xml = sw.ToString();
            }
            return xml;
        }

        public void WriteXml(XmlWriter writer)
        {
            WriteXml(writer, true);
        }

        public void WriteXml(XmlWriter writer, bool writeGUIDs)
        {
            writer.WriteStartElement("Selections");

            foreach (Field item in this)
            {
                item.WriteXml(writer, writeGUIDs);
            }

            writer.WriteEndElement();
        }

        #endregion

        #region Methods
        /// <summary>
        /// Makes non-empty descriptions unique against each other and against the predefined
        /// values. A description equal to a predefined value first gets a trailing space. If the
        /// result is already taken, a counter starting at 2 is appended. For example, with
        /// predefined {"Total"} and descriptions "Total", "Total", "Name", "Name", the results are
        /// "Total ", "Total 2", "Name" and "Name2". Null or empty descriptions are left unchanged
        /// and reserve nothing.
        /// </summary>
        internal void NormalizeFieldDescriptions(string[] predefinedValues)
        {
            var valuesHashSet = new HashSet<string>(predefinedValues);
            var usedValuesHashSet = new HashSet<string>(predefinedValues);
            for (int i = 0; i < this.Count; i++)
            {
                Field checkField = this[i];
                if (checkField != null && !string.IsNullOrEmpty(checkField.Description))
                {   
                    string currentValue = checkField.Description;
                    if(valuesHashSet.Contains(currentValue))
                    {
                        currentValue += " ";
                    }
                    if (usedValuesHashSet.Contains(currentValue))
                    {
                        int counter = 2;
                        string newFieldValue = string.Format("{0}{1}", currentValue, counter);
                        while (usedValuesHashSet.Contains(newFieldValue))
                        {
                            counter++;
                            newFieldValue = string.Format("{0}{1}", currentValue, counter);
                        }
                        currentValue = newFieldValue;
                    }
                    checkField.Description = currentValue;
                    // Records the final value, so later fields cannot reuse it.
                    usedValuesHashSet.Add(currentValue);
                }
            }
        }
        #endregion
    }
    #endregion
}
