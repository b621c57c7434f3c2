/*
 * Tree node carrying display text, an encoded value and an optional collection of child nodes.
 */
using System;
using System.Collections.Generic;

namespace Teltera.AdHoc
{
    public class ValueTreeNode
    {
        private string _text;
        private string _value;

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public string Value
        {
            get { return _value; }
            // Commas are stored as "#||#", so "a,b" becomes "a#||#b" and the stored value never
            // contains a comma.
            set { _value = value.Replace(",", "#||#"); }
        }

        public ICollection<ValueTreeNode> Nodes { get; set; }

        public ValueTreeNode() : this(String.Empty) { }

        public ValueTreeNode(string text)
        {
            this.Text = text;
            this.Value = text;
            // Nodes starts out null rather than empty, so a collection must be assigned before
            // children are added.
            this.Nodes = null;
        }
        public ValueTreeNode(string text, string value)
        {
            this.Text = text;
            this.Value = value;
            this.Nodes = null;
        }

    }
}
