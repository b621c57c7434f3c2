/*
 * Generates derived relationships for a given set of departure items of one relationship family.
 * The request item supplies the family id and a comma-separated departure_ids list, and the family
 * is found in a RelationshipFamilyCache built from the call context. The Synchronizer then records
 * those departures as changed items of the family's root item type. When it reports that added
 * departures need processing, it writes the relationships through a query executor and a bulk-copy
 * helper, both built from the same call context.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Aras.DerivedRelationships.BusinessLogic;
using Aras.DerivedRelationships.Cache;
using Aras.DerivedRelationships.DataModel;
using Aras.DerivedRelationships.Helpers;
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.Server.Core;

namespace Aras.DerivedRelationships
{
	internal class GenerateDerivedRelationships : IInternalMethod
	{
		private readonly ICallContextInternal _callContext;
		private readonly IErrorLookup _errorLookup;
		private readonly ICacheRelationshipFamily _relationshipFamilyCache;
		private readonly Synchronizer _synchronizer;

		public GenerateDerivedRelationships(ICallContextInternal callContext)
		{
			_callContext = callContext;
			_errorLookup = callContext.ErrorLookup;
			_relationshipFamilyCache =
				new RelationshipFamilyCache(
					callContext.BaseCache, IomFactory.CreateInnovator(callContext.IOMConnection), callContext.GetItem,
					callContext.CacheProperties, callContext.XProperties, callContext.CacheLifecycle,
					callContext.Guid,
					callContext.DB, callContext.ErrorLookup
				);
			_synchronizer = new Synchronizer();
		}

		public void Main(System.Xml.XmlDocument inDom, System.Xml.XmlDocument outDom, object eventData)
		{
			System.Xml.XmlElement reqItemNode = Soap.GetNotNullRequestItem(inDom, this._errorLookup);
			var departureIds = reqItemNode.GetItemProperty("departure_ids").Split(',');

			var relationshipFamilyId = reqItemNode.GetNotEmptyId(this._errorLookup);
			// First throws InvalidOperationException when the cache holds no family with this id.
			var relationshipFamily =
				this._relationshipFamilyCache.GetRelationshipFamilies().First(f => f.Id == relationshipFamilyId);

			var departureItemType = relationshipFamily.QueryDefinition.QueryItem.ItemTypeId;
			this._synchronizer.PopulateChangedItemsInfo(new List<RelationshipFamily> { relationshipFamily }, departureItemType, departureIds, default(Aras.Server.Core.ChangeTracker.Actions));

			if (this._synchronizer.IsNeedToProcessAddingDepartures)
			{
				var queryBuilderExecuteMethod = new QueryBuilderExecuteMethod(this._callContext);
				// The using block disposes the bulk-copy helper once the relationships are added,
				// including when adding throws.
				using (var sqlBulkCopyHelper = new SqlBulkCopyHelper(_callContext))
				{
					this._synchronizer.AddUnidrRelationshipsForAddOfDeparture(queryBuilderExecuteMethod, sqlBulkCopyHelper);
				}
			}
		}
	}
}
