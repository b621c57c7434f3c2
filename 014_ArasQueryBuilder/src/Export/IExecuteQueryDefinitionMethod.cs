/*
 * Declares the contract for running a query definition item and returning XML.
 */
using Aras.IOM;

namespace Aras.QueryBuilder.Export
{
	public interface IExecuteQueryDefinitionMethod
	{
		System.Xml.XPath.IXPathNavigable Execute(Item queryDefinition);
	}
}
