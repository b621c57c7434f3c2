/*
 * Tree node that adds a settable text value and a string attribute map to the base node.
 */
using System.Collections.Generic;

namespace Converter.AmlMode
{
    internal class DataXmlNode : BaseXmlNode
    {
        /// <summary>
        /// Attribute names are unique keys, so calling Add with a repeated name throws.
        /// </summary>
        private Dictionary<string, string> attributes;
        private string inner_value;

        public Dictionary<string, string> Attributes
        {
            get { return attributes; }
        }

        public override string Value
        {
            get { return inner_value; }
            set { inner_value = value; }
        }

        public DataXmlNode(string name, string value) : base(name)
        {
            attributes = new Dictionary<string, string>();
            inner_value = value;
        }
    }
}
