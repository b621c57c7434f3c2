/*
 * XML helpers: one reader settings object with DTD processing prohibited, built on first access
 * and reused afterwards, and writer helpers for elements. UseXmlElement writes a start tag when it
 * is constructed and the matching end tag on Dispose, so a using block brackets the element's
 * content.
 */
using System;
using System.Xml;

namespace Teltera.AdHoc.Toolkits
{
    static class XmlToolkit
    {
        static XmlReaderSettings SecuredXmlReaderSettings;

        internal static XmlReaderSettings GetSecuredXmlReaderSettings
        {
            get
            {
                if (SecuredXmlReaderSettings == null)
                {
                    SecuredXmlReaderSettings = new XmlReaderSettings();
                    SecuredXmlReaderSettings.ProhibitDtd = true;
                }

                return SecuredXmlReaderSettings;
            }
        }

        /// <summary>
        /// For example, ("Width", "10") writes &lt;Property Name="Width" Value="10" /&gt;.
        /// </summary>
        internal static void WritePropertyElement(XmlWriter writer, string localName, string value)
        {
            using (new UseXmlElement(writer, "Property"))
            {
                writer.WriteAttributeString("Name", localName);
                writer.WriteAttributeString("Value", value);
            }
        }
    }

    class UseXmlElement : IDisposable
    {
        readonly XmlWriter writer;

        internal UseXmlElement(XmlWriter writer, string localName)
        {
            this.writer = writer;
            this.writer.WriteStartElement(localName);
        }

        ~UseXmlElement()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The innermost open element is ended whatever the value of disposing, so each instance
        /// must be disposed in reverse order of creation.
        /// </summary>
        public void Dispose(bool disposing)
        {
            writer.WriteEndElement();
        }
    }
}
