// Stand-in for the server's CMF Method items: each runs the CMF public API (part 004) on its request item
// and answers with the API's items, or with its fault.
using System.Xml;
using Aras.CMF.PublicAPI;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.External.Methods;

namespace CmfServerMethods
{
	public sealed class CmfApiMethodFactory : IMethodFactory
	{
		public IInternalMethod Create(ExternalMethodsFactoryHelper helper)
		{
			return new CmfApiMethod(helper.CCO);
		}

		private sealed class CmfApiMethod : IInternalMethod
		{
			private readonly ICallContextInternal _context;

			public CmfApiMethod(ICallContextInternal context)
			{
				_context = context;
			}

			public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
			{
				var innovator = IomFactory.CreateInnovator(_context.IOMConnection);
				var item = innovator.newItem();
				item.loadAML(Soap.GetNotNullRequestItem(inDom, _context.ErrorLookup).OuterXml);
				var answer = new CMFPublicAPIController(innovator, new CallContext(_context)).ProcessAction(item);
				if (answer == null)
					return;
				if (Soap.HasAnyFault(answer.dom))
				{
					outDom.LoadXml(answer.dom.OuterXml);
					return;
				}
				var result = Soap.GetResultNodeFromResponse(outDom);
				for (var i = 0; i < answer.getItemCount(); i++)
					result.AppendChild(outDom.ImportNode(answer.getItemByIndex(i).node, true));
			}
		}
	}
}
