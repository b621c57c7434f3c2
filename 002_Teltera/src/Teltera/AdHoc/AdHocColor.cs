/*
 * Holds a color setting that remembers its default and whether it has been changed. The named
 * subclass also reads and writes itself as an XML attribute and can be set from an HTTP request
 * parameter. Setting Color marks the value modified and ResetToDefault clears the flag. Write
 * skips unmodified values unless writeNotModified is true, so by default only changed colors are
 * written out.
 */
using System;
using System.Drawing;
using System.Web;
using System.Xml;

namespace Teltera.AdHoc
{
    [Serializable]
    public class ColorRef
    {
        private readonly Color _defaultValue;
        private Color _color;
        private bool _modified;

        public Color DefaultValue
        {
            get { return _defaultValue; }
        }

        public Color Color
        {
            get { return _color; }
            // Any assignment sets the modified flag, even one that repeats the default value.
            set
            {
                _color = value;
                _modified = true;
            }
        }

        public bool Modified
        {
            get { return _modified; }
        }

        public void ResetToDefault()
        {
            _modified = false;
            _color = DefaultValue;
        }

        public ColorRef(Color color)
        {
            _defaultValue = color;
            _color = color;
        }
    }

    [Serializable]
    public class AdHocColor : ColorRef
    {
        private readonly string _name;

        public AdHocColor(Color color, string name) : base(color)
        {
            _name = name;
        }

        ColorRef _savedValue = null;

        public ColorRef SavedValue
        {
            get { return _savedValue; }
        }

        public string Name
        {
            get { return _name; }
        }

        public void Write(XmlWriter writer, bool writeNotModified)
        {
            if (Modified || writeNotModified)
            {
                // Written as the signed 32-bit ARGB integer in decimal, which Read parses back;
                // for example opaque red (FF FF 00 00) becomes -65536.
                writer.WriteAttributeString(Name, this.Color.ToArgb().ToString());
            }
        }
        public void Read(XmlReader reader)
        {
            string tmp = reader.GetAttribute(Name);
            // A missing attribute leaves both the current color and the saved value as they were;
            // non-numeric text makes Int32.Parse throw.
            if (tmp != null)
            {
                Color color = Color.FromArgb(System.Int32.Parse(tmp));
                // Assigning through Color marks a loaded value as modified, so later Write calls
                // emit it even when writeNotModified is false.
                this.Color = color;
                // Separate snapshot of the loaded color that later edits to Color do not change.
                _savedValue = new ColorRef(color);
            }
        }

        public void LoadFromRequest(string parameterName)
        {
            if (HttpContext.Current == null) return;
            string color = HttpContext.Current.Request[parameterName];
            if (string.IsNullOrEmpty(color)) return;
            // Any value beginning with "Default" restores the default; other text goes to
            // ColorTranslator.FromHtml, which throws on text it cannot parse.
            if (color.StartsWith("Default"))
            {
                this.ResetToDefault();
                return;
            }
            this.Color = ColorTranslator.FromHtml(color);
        }
    }
}
