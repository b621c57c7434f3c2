/*
 * Parses a query definition item with a parser built on the call context's property cache, guid,
 * error lookup and extended property services. It then runs the definition through
 * QueryBuilderExecuteMethod, which writes nested results into an empty AML document via the
 * StructuredXml formatter, and returns that document.
 */
using Aras.IOM;
using Aras.Net;
using Aras.QueryBuilder.Formatters;
using Aras.QueryBuilder.Logging;
using Aras.Server.Core;

namespace Aras.QueryBuilder.Export
{
	/// <summary>
	/// Executes a query definition item and returns the result as structured AML.
	/// </summary>
	public class ConfigurableExecuteQueryDefinitionMethod : IExecuteQueryDefinitionMethod
	{
		private readonly ICallContextInternal _callContextInternal;

		public ConfigurableExecuteQueryDefinitionMethod(CallContext callContext)
		{
			_callContextInternal = callContext?.CallContextInternal;
		}

		public System.Xml.XPath.IXPathNavigable Execute(Item queryDefinition)
		{
			var queryBuilderExecuteMethod = new QueryBuilderExecuteMethod(_callContextInternal);

			var definition = new QueryDefinitionParser(
					new PropertyInfoPropertiesProvider(_callContextInternal.CacheProperties,
						_callContextInternal.Guid,
						_callContextInternal.ErrorLookup,
						_callContextInternal.XProperties))
				.Parse(queryDefinition);

			var xmlDocument = XmlHelper.CreateXmlDocument("<AML/>");

			var formatter = new StructuredXml(xmlDocument.DocumentElement);

			queryBuilderExecuteMethod.Execute(definition, formatter);
			return xmlDocument;
		}
	}
}
