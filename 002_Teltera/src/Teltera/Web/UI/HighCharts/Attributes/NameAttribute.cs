/*
 * Attribute that gives a property an alternate name, at most one per property.
 */
using System;

namespace Teltera.Web.UI.HighCharts.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class NameAttribute : Attribute
    {
        public NameAttribute(string name)
        {
            // Stored unchanged, so null or empty names are kept as given.
            Name = name;
        }

        private string name;
        public string Name
        {
            get { return name; }
            private set { name = value; }
        }
    }
}
