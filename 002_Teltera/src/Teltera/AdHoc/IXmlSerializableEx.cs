using System.Xml.Serialization;

namespace Teltera.AdHoc
{
    /// <summary>
    /// extended the System.Xml.Serialization.IXmlSerializable
    /// adding a string parameter to read/write the xml parameter instead of a const string for xml value
    /// </summary>
    public interface IXmlSerializableEx : IXmlSerializable
    {
        /// <summary>
        /// Reads state from the given XML string rather than from an XmlReader.
        /// </summary>
        void ReadXml(string xml);
        /// <summary>
        /// Returns the state as an XML string, the counterpart of ReadXml(string).
        /// </summary>
        string WriteXml();
    }
}
