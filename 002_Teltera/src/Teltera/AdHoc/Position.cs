/*
 * Stores where an item sits on a grid (X, Y, column and row span) plus a width, height and
 * DbDsgn2Height, copies itself to and from a Position XML element, and can be cloned; RdlConverter
 * turns X and Y into half-inch offsets.
 */
using System.Xml;

namespace Teltera.AdHoc
{
    [System.Serializable]
    public class Position : System.ICloneable
    {
        #region Constructors
        /// <summary>
        /// Defaults to the top-left cell spanning one column and one row; Width and Height start at
        /// 0.
        /// </summary>
        public Position()
            : this(0, 0, 1, 1)
        {
        }

        public Position(int x, int y)
            : this(x, y, 1, 1)
        {
        }

        public Position(int x, int y, int colSpan, int rowSpan)
        {
            this.DbDsgn2Height = 0;
            this.X = x;
            this.Y = y;
            this.ColSpan = colSpan;
            this.RowSpan = rowSpan;
        }
        #endregion

        public int DbDsgn2Height { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int RowSpan { get; set; }
        public int ColSpan { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        #region IXmlSerializable
        public void ReadXml(System.Xml.XmlReader reader)
        {
            if (!reader.IsStartElement("Position"))
                return;

            // The second argument is passed to Utility.GetInt as the default: 0 for X, Y, Width
            // and Height, 1 for both spans, and 1 for DbDsgn2Height although the constructors set
            // it to 0.
            X = Utility.GetInt(reader.GetAttribute("X"), 0);
            Y = Utility.GetInt(reader.GetAttribute("Y"), 0);
            Width = Utility.GetInt(reader.GetAttribute("Width"), 0);
            Height = Utility.GetInt(reader.GetAttribute("Height"), 0);
            ColSpan = Utility.GetInt(reader.GetAttribute("ColSpan"), 1);
            RowSpan = Utility.GetInt(reader.GetAttribute("RowSpan"), 1);
            DbDsgn2Height = Utility.GetInt(reader.GetAttribute("DbDsgn2Height"), 1);

            // Skip moves past the whole element, including any children, leaving the reader on the
            // next node.
            reader.Skip();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("Position");
            writer.WriteAttributeString("X", X.ToString());
            writer.WriteAttributeString("Y", Y.ToString());
            writer.WriteAttributeString("Width", Width.ToString());
            writer.WriteAttributeString("Height", Height.ToString());
            writer.WriteAttributeString("ColSpan", ColSpan.ToString());
            writer.WriteAttributeString("RowSpan", RowSpan.ToString());
            writer.WriteAttributeString("DbDsgn2Height", DbDsgn2Height.ToString());

            writer.WriteEndElement();
        }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// Returns a separate copy with all seven values; the spans go through the constructor and
        /// the rest through the initializer.
        /// </summary>
        public object Clone()
        {
            return new Position(X, Y, ColSpan, RowSpan)
            {
                Height = Height,
                Width = Width,
                DbDsgn2Height = DbDsgn2Height
            };
        }

        #endregion
    }
}
