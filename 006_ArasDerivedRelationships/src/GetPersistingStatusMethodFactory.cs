/*
 * Wires up the persisting-status method. One Innovator on the caller's IOM connection is shared by
 * a relationship family cache, a conversion task lookup and the status query built from both of
 * them. The resulting GetPersistingStatus also gets the caller's error lookup.
 */
using System;

using Aras.DerivedRelationships.Cache;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.External.Methods;

namespace Aras.DerivedRelationships
{
	internal sealed class GetPersistingStatusMethodFactory : IMethodFactory
	{
		public IInternalMethod Create(ExternalMethodsFactoryHelper helper)
		{
			// A null helper throws ArgumentNullException.
			if (helper == null)
			{
				throw new ArgumentNullException(nameof(helper));
			}
			var ccoInternal = helper.CCO;
			Innovator innovator = IomFactory.CreateInnovator(ccoInternal.IOMConnection);
			var relationshipFamilyCache = new RelationshipFamilyCache(
				ccoInternal.BaseCache, innovator, ccoInternal.GetItem, ccoInternal.CacheProperties,
				ccoInternal.XProperties, ccoInternal.CacheLifecycle, ccoInternal.Guid, ccoInternal.DB,  ccoInternal.ErrorLookup
			);

			var departureConversionTasksQuery = new FindConversionTasksForRelationshipFamilyQuery(innovator);
			var persistingConversionStatusQuery =
				new GetPersistingStatusQuery(innovator, relationshipFamilyCache, departureConversionTasksQuery);

			return new GetPersistingStatus(innovator, persistingConversionStatusQuery, ccoInternal.ErrorLookup);
		}
	}
}
