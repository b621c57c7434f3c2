/*
 * Turns an exception into a flat record of its type name, message and stack trace, plus the HTML
 * message for FilterInvalidValueException. The record is written to or read from attributes of a
 * single ExceptionSerializer XML element. GetException rebuilds a PreInitializedException or a
 * FilterInvalidValueException carrying the saved text, so an error can pass through a string
 * without its original type.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using Teltera.AdHoc;
using Teltera.AdHoc.Exceptions;
using Teltera.AdHoc.Toolkits;

namespace AdHoc.Exceptions
{
    [Serializable]
    internal class ExceptionSerializer : IXmlSerializableEx
    {
        public string Message { get; set; }

        public string HtmlMessage { get; set; }

        public string ExceptionType { get; set; }

        public string StackTrace { get; set; }

        public ExceptionSerializer() { }

        public ExceptionSerializer(Exception exception)
        {
            // A null exception leaves every property null.
            if (exception == null)
                return;

            // GetType().ToString() gives the full type name, which GetException later matches by
            // substring.
            ExceptionType = exception.GetType().ToString();
            Message = exception.Message;
            StackTrace = exception.StackTrace;

            if (exception is FilterInvalidValueException)
                HtmlMessage = ((FilterInvalidValueException)exception).HtmlMessage;
        }

        public void ReadXml(string xml)
        {
            XmlReader reader = XmlReader.Create(new StringReader(xml), XmlToolkit.GetSecuredXmlReaderSettings);

            ReadXml(reader);
        }

        public string WriteXml()
        {
            string xml = "";
            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter))
                {
                    // Output is indented with one tab per level.
                    xmlWriter.Formatting = Formatting.Indented;
                    xmlWriter.Indentation = 1;
                    xmlWriter.IndentChar = '\t';

                    WriteXml(xmlWriter);
                }
                xml = stringWriter.ToString();
            }
            return xml;
        }

        public PreInitializedException GetException()
        {
            // Matching uses Contains, so any type name that contains FilterInvalidValueException
            // is rebuilt as that type. Every other type name, and an empty or null one, becomes
            // PreInitializedException.
            if (!string.IsNullOrEmpty(ExceptionType) && ExceptionType.Contains("FilterInvalidValueException"))
                return new FilterInvalidValueException(Message, HtmlMessage, StackTrace);

            return new PreInitializedException(Message, StackTrace);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Only one Read is made, so the ExceptionSerializer element must be the current node
            // or the next one. GetAttribute returns null for any attribute that is absent.
            if (!reader.IsStartElement("ExceptionSerializer"))
                reader.Read();
            Message = reader.GetAttribute("Message");
            HtmlMessage = reader.GetAttribute("HtmlMessage");
            ExceptionType = reader.GetAttribute("ExceptionType");
            StackTrace = reader.GetAttribute("StackTrace");
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("ExceptionSerializer");

            writer.WriteAttributeString("Message", Message);
            writer.WriteAttributeString("HtmlMessage", HtmlMessage);
            writer.WriteAttributeString("ExceptionType", ExceptionType);
            writer.WriteAttributeString("StackTrace", StackTrace);
            writer.WriteEndElement();
        }
    }
}
