/*
 * Holds the ordered list of joined tables for an ad hoc query, builds their join SQL, and saves
 * them to and loads them from a JoinedTables XML element. SQL snapshots the collection as XML and
 * gives duplicate table names numbered aliases. When every join is inner, it moves each table
 * after the table it refers to. It then asks each JoinedTable for its own text and finally
 * rebuilds the collection from the snapshot. Writing XML also assigns aliases, so saving changes
 * the Alias of the stored items, and reading appends to the list without clearing it.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using Teltera.AdHoc.Toolkits;
using System.Linq;
using System.Text;

namespace Teltera.AdHoc
{
    [System.Serializable]
    public class JoinedTableCollection : List<JoinedTable>, IXmlSerializableEx, IXmlSerializable
    {

        #region NonSerialized
        /// <summary>
        /// Never written to XML and excluded from binary serialization; SQL copies it onto each
        /// JoinedTable right before asking that table for its SQL.
        /// </summary>
        [System.NonSerialized]
        internal bool EnableJoinCollation;
        #endregion

        private bool allowNulls;
        public bool AllowNulls
        {
            get { return allowNulls; }
            set { allowNulls = value; }
        }

        /// <summary>
        /// Passed unchanged to every JoinedTable.GetSQL call and stored as the UseAutoConditions
        /// attribute; a missing attribute reads back as false.
        /// </summary>
        internal bool UseAutoConditions;
        /// <summary>
        /// Kept as raw attribute text and written only when non-empty, so null and empty both read
        /// back as null.
        /// </summary>
        internal string ProblematicTablesB64;

        // Tables that share a name get a numbered alias (name + 2, name + 3, ...)
        // so that they can be told apart in the rest of the sql.
        internal IList<JoinedTable> GetAliasedJoinedTables()
        {
            // intialize to jointables for the value of JoinedTables to avoid unwanted collection modified exception
            var joinedTables = new List<JoinedTable>(this);
            // Tables are grouped by DbTable.Name, so aliases are only checked against tables of
            // the same name.
            foreach(var jtGroup in joinedTables.GroupBy(jt => jt.DbTable.Name))
            {
                var jTableName = jtGroup.Key;
                var jTables = jtGroup.ToList();
                // The first unaliased table in each group keeps the bare name; every later
                // unaliased one is queued for a numbered alias, and the queue is rebuilt after
                // each assignment.
                var problematicJTables = jTables.Where(jt => string.IsNullOrEmpty(jt.Alias)).Skip(1).ToList();
                while (problematicJTables.Count > 0)
                {
                    var problematicJTable = problematicJTables[0];
                    int aliasInt = 2;
                    // Picks the lowest number from 2 upward not yet used as an alias in the group.
                    // Example: four Orders tables, one aliased Orders2 and three without alias;
                    // the second unaliased gets Orders3, the third Orders4, the first stays
                    // unaliased.
                    while(jTables.Where(jt => !string.IsNullOrEmpty(jt.Alias)).Select(jt => jt.Alias).Contains(jTableName + aliasInt))
                        aliasInt++;

                    problematicJTable.Alias = jTableName + aliasInt;

                    problematicJTables = jTables.Where(jt => string.IsNullOrEmpty(jt.Alias)).Skip(1).ToList();
                }
            }
            // The list is a copy but holds the same JoinedTable objects, so the aliases set above
            // stay on this collection's items.
            return joinedTables;
        }

        /// <summary>
        /// Returns the join SQL, one table per line. It sets aliases and EnableJoinCollation on the
        /// items while working and then rebuilds the collection from an XML snapshot, so afterwards
        /// the list holds new JoinedTable instances and references kept to the old ones are no
        /// longer in it.
        /// </summary>
        public string SQL(ICollection<Filter> joinedTablesFilters, FilterCollection allFilters, bool reportSetHasFilterLogic)
        {
            // WriteXml aliases the tables before writing, so the snapshot already carries those
            // aliases; it is read back at the end to undo other changes made during generation.
            var scroll = WriteXml();

            var sb = new StringBuilder();
            var joinedTables = GetAliasedJoinedTables();

            bool needPrefix = true;

            foreach (var joinedTable in joinedTables)
            {
                if (joinedTable.JoinType != JoinType.INNER)
                {
                    needPrefix = false;
                    break;
                }
            }

            // Reordering only happens when every join is an inner join; any other join type keeps
            // the stored order.
            if (needPrefix)
            {
                // For each slot, a table whose RightConditionTable is empty or names a table
                // earlier in the list stays; otherwise it is moved to the end and the slot
                // retried, at most Count - loop times. Example: [A, C→B, B→A] with A having no
                // right table becomes [A, B, C]. If no table fits, the slot keeps whatever is
                // there when tries run out.
                for (int loop = 0; loop < joinedTables.Count; loop++)
                {
                    bool moveOn = false;
                    int count = joinedTables.Count - loop;
                    while (!moveOn && count > 0)
                    {
                        string tableName = joinedTables[loop].RightConditionTable;
                        moveOn = string.IsNullOrEmpty(tableName);

                        for (int loopIndex = 0; loopIndex < loop && !moveOn; loopIndex++)
                            if (tableName == joinedTables[loopIndex].TableName)
                                moveOn = true;

                        if (!moveOn)
                        {
                            JoinedTable jt = joinedTables[loop];
                            joinedTables.RemoveAt(loop);
                            joinedTables.Add(jt);
                            count -= 1;
                        }
                    }
                }
            }

            JoinedTable prev = null;
            var joinedTableNames = new List<string>();
            foreach(var joinedTable in joinedTables)
            {
                if (prev != null)
                    sb.AppendFormat("{0}", System.Environment.NewLine);

                joinedTable.EnableJoinCollation = this.EnableJoinCollation;
                // The second argument is true only the first time a DbTable.FullName appears, and
                // the list passed holds the names already emitted, so a table joined twice is told
                // it was seen before.
                sb.Append(joinedTable.GetSQL(prev, !joinedTableNames.Contains(joinedTable.DbTable.FullName), joinedTableNames, joinedTablesFilters, allFilters, reportSetHasFilterLogic, this.UseAutoConditions));
                joinedTableNames.Add(joinedTable.DbTable.FullName);

                prev = joinedTable;
            }

            string retVal = sb.ToString();
            // ReadXml appends, so the list must be emptied before reloading the snapshot or every
            // table would appear twice.
            this.Clear();
            ReadXml(scroll);

            return retVal;
        }

        #region IXmlSerializable Members
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Does nothing when the reader is not on a JoinedTables start element. Missing or empty
        /// UseAutoConditions and AllowNulls attributes give false; any other text goes through
        /// bool.Parse, which throws unless it is True or False in any letter case.
        /// </summary>
        internal void ReadXml(XmlReader reader, Teltera.AdHoc.ReportListAuxData auxData)
        {
            if (!reader.IsStartElement("JoinedTables"))
                return;

            var useAutoConds = reader.GetAttribute("UseAutoConditions");
            this.UseAutoConditions = !string.IsNullOrEmpty(useAutoConds) && bool.Parse(useAutoConds);

            var allowNulls = reader.GetAttribute("AllowNulls");
            this.AllowNulls = !string.IsNullOrEmpty(allowNulls) && bool.Parse(allowNulls);

            this.ProblematicTablesB64 = reader.GetAttribute("ProblematicTablesB64");

            // A self-closed element has no children and no end tag, so it is consumed here and the
            // loop below is skipped.
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                return;
            }

            reader.ReadStartElement();
            Utility.ReadWhitespaceXmlElement(reader);

            while (reader.IsStartElement("JoinedTable"))
            {
                JoinedTable jt = new JoinedTable();
                // Each table is added before its own ReadXml runs; reading stops at the first
                // element that is not a JoinedTable, after which the end tag is expected.
                this.Add(jt);
                jt.ReadXml(reader, auxData);
                Utility.ReadWhitespaceXmlElement(reader);
            }
            reader.ReadEndElement();
        }
        public void ReadXml(XmlReader reader)
        {
            ReadXml(reader, new ReportListAuxData());
        }

        internal void ReadXml(string xml, Teltera.AdHoc.ReportListAuxData auxData)
        {
            ReadXml(System.Xml.XmlReader.Create(new System.IO.StringReader(xml), Teltera.AdHoc.Toolkits.XmlToolkit.GetSecuredXmlReaderSettings), auxData);
        }

        public void ReadXml(string xml)
        {
            ReadXml(xml, new ReportListAuxData());
        }

        public string WriteXml()
        {
            System.IO.StringWriter tw = new System.IO.StringWriter();
            // Output is indented with one tab per level.
            System.Xml.XmlTextWriter xtw = new System.Xml.XmlTextWriter(tw);
            xtw.Formatting = System.Xml.Formatting.Indented;
            xtw.Indentation = 1;
            xtw.IndentChar = '\t';

            WriteXml(xtw);

            xtw.Close();
            return tw.ToString();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("JoinedTables");

            writer.WriteAttributeString("UseAutoConditions", UseAutoConditions.ToString());
            writer.WriteAttributeString("AllowNulls", this.AllowNulls.ToString());

            if (!string.IsNullOrEmpty(this.ProblematicTablesB64))
            {
                writer.WriteAttributeString("ProblematicTablesB64", this.ProblematicTablesB64);
            }

            // Writing goes through GetAliasedJoinedTables, so saving assigns aliases to same-named
            // tables in this collection as a side effect.
            foreach (JoinedTable jt in this.GetAliasedJoinedTables())
                jt.WriteXml(writer);
            writer.WriteEndElement();
        }
        #endregion
    }
}
