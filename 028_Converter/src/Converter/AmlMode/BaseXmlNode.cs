/*
 * Tree node with a name, an XPath string, a parent link and a child list. Callers set parent and
 * child links separately, so keeping them consistent is up to the caller.
 */
using System.Collections.Generic;

namespace Converter.AmlMode
{
    internal abstract class BaseXmlNode
    {
        private BaseXmlNode parent;
        private string name;
        private string xPath;
        private List<BaseXmlNode> childs;

        public string XPath
        {
            get { return xPath; }
            set { xPath = value; }
        }

        public List<BaseXmlNode> Childs
        {
            get { return childs; }
        }

        public BaseXmlNode Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public virtual string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Base nodes hold no value: reads return null and writes are discarded.
        /// </summary>
        public virtual string Value
        {
            get { return null; }
            set { }
        }
        
        internal BaseXmlNode(string name)
        {
            this.name = name;
            childs = new List<BaseXmlNode>();
        }
    }
}
