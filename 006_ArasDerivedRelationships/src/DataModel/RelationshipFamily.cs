using System;
using System.Collections.Generic;
using Aras.Server.Core;

namespace Aras.DerivedRelationships.DataModel
{
	/// <summary>
	/// A relationship family as the cache builds it: its query definition, the query items of that
	/// definition, its family elements and its life cycle state.
	/// </summary>
	internal class RelationshipFamily
	{
		internal RelationshipFamily(string name, DrQueryDefinition queryDefinition, string id, IReadOnlyCollection<QueryItem> queryItems,
			IReadOnlyCollection<FamilyElement> familyElements, LifeCycleStateInfo state, DateTime modifiedOn)
		{
			Name = name;
			QueryDefinition = queryDefinition;
			Id = id;
			QueryItems = queryItems;
			FamilyElements = familyElements;
			State = state;
			ModifiedOn = modifiedOn;
		}

		internal string Id { get; }
		internal string Name { get; }
		internal DrQueryDefinition QueryDefinition { get; }
		internal IReadOnlyCollection<QueryItem> QueryItems { get; }
		internal IReadOnlyCollection<FamilyElement> FamilyElements { get; }
		internal LifeCycleStateInfo State { get; }
		internal DateTime ModifiedOn { get; }
	}
}
