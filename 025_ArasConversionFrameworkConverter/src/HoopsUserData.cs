/*
 * Parses task user data XML, substituting an empty Data element when the string is null or empty.
 * It exposes two lists that are built on first access and cached afterwards: file ids from
 * /Data/FilesToLoad/file and lowercase output types from /Data/ConvertToTypes/type. Missing
 * elements simply yield empty collections.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml;
using Aras.Net;

namespace Aras.ConversionFramework.Converter.Hoops
{
    class HoopsUserData
    {
        ICollection<string> _files;
        HashSet<string> _convertToTypes;
        private XmlDocument UserDataXml { get; set; }

        public ICollection<string> Files
        {
            get
            {
                if (_files == null)
                {
                    _files = new List<string>();
                    // Node text is taken as is, in document order, and duplicates are kept.
                    var filesToLoadNodes = this.UserDataXml.SelectNodes("/Data/FilesToLoad/file");
                    foreach (XmlNode fileNode in filesToLoadNodes)
                    {
                        _files.Add(fileNode.InnerText);
                    }
                }
                return _files;
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        internal HashSet<string> ConvertToTypes
        {
            get
            {
                if (_convertToTypes == null)
                {
                    // Lower-casing before the HashSet merges case variants, so "PDF", "pdf" and
                    // "Scs" become {"pdf", "scs"}.
                    _convertToTypes = new HashSet<string>();
                    var convertToTypesNodes = this.UserDataXml.SelectNodes("/Data/ConvertToTypes/type");
                    foreach (var convertToTypesNode in convertToTypesNodes.OfType<XmlNode>())
                    {
                        var type = convertToTypesNode.InnerText.ToLowerInvariant();
                        _convertToTypes.Add(type);
                    }
                }
                return _convertToTypes;
            }
        }

        internal HoopsUserData(string userData)
        {
            this.UserDataXml = XmlHelper.CreateXmlDocument();
            if (!string.IsNullOrEmpty(userData))
            {
                XmlHelper.LoadXml(this.UserDataXml, userData);
            }
            else
            {
                XmlHelper.LoadXml(this.UserDataXml, "<Data/>");
            }
        }
    }
}
