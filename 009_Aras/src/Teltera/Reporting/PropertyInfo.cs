/*
 * Describes a reported property and its labels; it counts as multilingual when its DataSource
 * equals "ml_string", ignoring case.
 */
using System;

using System.Collections.Generic;

namespace Aras.Teltera.Reporting
{
    internal class PropertyInfo
    {
        public string DataType { get; set; }
        public string SourceItem { get; set; }
        public string Name { get; set; }
        public string DataSource { get; set; }
        public bool IsMultilingual()
        {
            return string.Compare(DataSource, "ml_string", StringComparison.OrdinalIgnoreCase) == 0;
        }
        internal Dictionary<string, string> Labels = new Dictionary<string, string>();
    }
}
