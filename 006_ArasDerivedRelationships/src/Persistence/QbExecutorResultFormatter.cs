/*
 * Acts as a FlatXml query builder formatter that, as each result item is created, records the
 * item's id under the ref id of the last query reference in its execution path. The flat output
 * goes into a throwaway <r/> root element. Callers read ItemIdsByQueryReferenceRefId after
 * execution. CompleteFlush is overridden with an empty body.
 */
namespace Aras.DerivedRelationships.Persistence
{
    #region Usings

    using Aras.Net;
    using Aras.QueryBuilder;
    using Aras.QueryBuilder.Formatters;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;

    #endregion

    /// <summary>
    /// The custom query builder formatter.
    /// </summary>
    internal class QbExecutorResultFormatter : FlatXml
    {
        /// <summary>
        /// Root items have no path segments and land under the empty string key. Duplicate ids
        /// within a bucket are kept.
        /// </summary>
        internal readonly Dictionary<string, List<string>> ItemIdsByQueryReferenceRefId;

        internal QbExecutorResultFormatter()
            : base(CreateResultElement(), FlatXmlKeyProperties.Id)
        {
            ItemIdsByQueryReferenceRefId = new Dictionary<string, List<string>>();
        }

        private static XmlElement CreateResultElement()
        {
            var xmlDocument = XmlHelper.CreateXmlDocument();
            // The base constructor needs a root element to build into.
            XmlHelper.LoadXml(xmlDocument, @"<r/>");
            return xmlDocument.DocumentElement;
        }

        protected override FlatXmlItem CreateFlatXmlItem(QueryResultItem queryResultItem, string flatId, XmlElement itemElement, QueryItem queryItem)
        {
            if (queryResultItem == null)
            {
                throw new ArgumentNullException("queryResultItem");
            }

            // Checked before the base call, so an item without an id throws and nothing is
            // recorded for it.
            var id = queryResultItem["id"];

            if (string.IsNullOrEmpty(id))
            {
                throw new InvalidOperationException("id");
            }

            var flatXmlItem = base.CreateFlatXmlItem(queryResultItem, flatId, itemElement, queryItem);
            var pathSegments = queryResultItem.ExecutionPath.GetPathSegments();
            // Example: an execution path with segments R1 and R4 files the id under R4.
            var queryReferenceRefId = pathSegments.Any() ? pathSegments.Last() : string.Empty;
            if (!ItemIdsByQueryReferenceRefId.ContainsKey(queryReferenceRefId))
            {
                ItemIdsByQueryReferenceRefId.Add(queryReferenceRefId, new List<string>());
            }

            ItemIdsByQueryReferenceRefId[queryReferenceRefId].Add(id);

            return flatXmlItem;
        }

        /// <summary>
        /// Overridden with no body, so nothing is done when the flush completes.
        /// </summary>
        internal override void CompleteFlush()
        {
        }
    }
}
