/*
 * Wraps a server method call for subclasses. The request item node from the input document becomes
 * an IOM Item, and the output document's element three levels deep must be named result. Both are
 * then passed to the subclass's Execute.
 */
using System;
using System.Xml;
using Aras.IOM;
using Aras.Server.Core;

namespace Aras.QueryBuilder
{
    internal abstract class ItemMethod : IInternalMethod
    {
        protected readonly ICallContextInternal CallContext;
        protected Innovator Innovator;

        protected ItemMethod(ICallContextInternal callContext)
        {
            CallContext = callContext;
            // The Innovator is bound to the call's own connection, so items that subclasses create
            // use that session.
            Innovator = IomFactory.CreateInnovator(callContext.IOMConnection);
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            if (outDom == null)
                throw new ArgumentNullException("outDom");

            var requestItemNode = Soap.GetNotNullRequestItem(inDom, CallContext.ErrorLookup);
            var requestItem = Innovator.newItem();
            requestItem.dom = inDom;
            requestItem.node = requestItemNode;

            var resultElement = (XmlElement) outDom.SelectSingleNode("/*/*/*");
            // The name check ignores case, so Result or RESULT pass.
            if (!resultElement.Name.Equals("result", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("resultElement does not have appropriate name");

            // Execute runs only after both checks pass.
            Execute(requestItem, resultElement, eventData);
        }

        public abstract void Execute(Item item, XmlElement resultElement, object eventData);
    }
}
