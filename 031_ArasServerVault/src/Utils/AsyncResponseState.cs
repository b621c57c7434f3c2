using System.Xml;

namespace Aras.Server.Vault.Utils
{
    /// <summary>
    /// Auxiliary class for saving state object for asynchronous response
    /// </summary>
    internal class AsyncResponseState
    {
        /// <summary>
        /// Data carries the caller's callback data back unchanged next to the parsed response or
        /// fault document.
        /// </summary>
        internal object Data;
        internal XmlDocument Doc;

        internal AsyncResponseState(object aData, XmlDocument aDoc)
        {
            Data = aData;
            Doc = aDoc;
        }
    }
}
