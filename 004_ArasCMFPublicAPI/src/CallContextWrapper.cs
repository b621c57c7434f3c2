/*
 * Adapts the server's internal call context to the public ICallContext interface. Error lookups go
 * through the wrapped context's ErrorLookup, while SetErrorMessage hands straight to the static
 * Soap helper.
 */
namespace Aras.CMF.PublicAPI
{
    using System.Xml;
    using Aras.Server.Core;

    internal class CallContextWrapper : ICallContext
    {
        private ICallContextInternal callContext;

        public CallContextWrapper(ICallContextInternal callContext)
        {
            this.callContext = callContext;
        }

        public IErrorLookup ErrorLookup
        {
            get
            {
                return this.callContext.ErrorLookup;
            }
        }

        /// <summary>
        /// Resolves the fault text for a name and type through the wrapped context's error lookup.
        /// </summary>
        public string GetFaultString(string name, string typeName)
        {
            return this.callContext.ErrorLookup.Lookup(name, typeName);
        }

        public void SetErrorMessage(XmlDocument dom, XmlQualifiedName faultCode, string faultString, string legacyFaultString)
        {
            // Uses only its arguments and not the wrapped context, writing the fault into the
            // given DOM.
            Soap.SetErrorMessage(dom, faultCode, faultString, legacyFaultString);
        }
    }
}
