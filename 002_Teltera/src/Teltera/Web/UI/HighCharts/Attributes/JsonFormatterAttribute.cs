/*
 * Attribute that attaches a preconfigured JsonFormatter to a single property, at most one per
 * property.
 */
using System;
using Teltera.Web.UI.HighCharts.Helpers;

namespace Teltera.Web.UI.HighCharts.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class JsonFormatterAttribute : Attribute
    {
        public JsonFormatterAttribute(string jsonValueFormat, bool addPropertyName, bool useCurlyBracketsForObject)
        {
            // The formatter is built once here, and its setter is private, so the settings passed
            // to the constructor are the only ones it carries.
            JsonFormatter = new JsonFormatter();
            // A null format is stored as an empty string, so the formatter never holds a null
            // format.
            JsonFormatter.JsonValueFormat = jsonValueFormat ?? "";
            JsonFormatter.AddPropertyName = addPropertyName;
            JsonFormatter.UseCurlyBracketsForObject = useCurlyBracketsForObject;
        }

        private JsonFormatter jsonFormatter;
        public JsonFormatter JsonFormatter
        {
            get { return jsonFormatter; }
            private set { jsonFormatter = value; }
        }
    }
}
