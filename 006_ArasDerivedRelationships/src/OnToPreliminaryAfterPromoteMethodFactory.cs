/*
 * Assembles the after-promote cleanup for relationship families entering Preliminary from the
 * current call context. One IOM Innovator is shared by the relationship family cache and the
 * conversion-task drop command. The universal relationship drop command is given the call
 * context's DB object instead. A null helper throws ArgumentNullException before anything is
 * built.
 */
using System;
using Aras.DerivedRelationships.Cache;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.External.Methods;

namespace Aras.DerivedRelationships
{
    internal sealed class OnToPreliminaryAfterPromoteMethodFactory : IMethodFactory
    {
        public IInternalMethod Create(ExternalMethodsFactoryHelper helper)
        {
            if (helper == null)
            {
                throw new ArgumentNullException(nameof(helper));
            }

            ICallContextInternal callContext = helper.CCO;
            Innovator innovator = IomFactory.CreateInnovator(callContext.IOMConnection);
            // The cache is built from this request's BaseCache, GetItem, CacheProperties,
            // XProperties, CacheLifecycle, Guid, DB and ErrorLookup members, so its family data
            // comes through the current call context.
            var relationshipFamilyCache = new RelationshipFamilyCache(callContext.BaseCache,
                                                                      innovator,
                                                                      callContext.GetItem,
                                                                      callContext.CacheProperties,
                                                                      callContext.XProperties,
                                                                      callContext.CacheLifecycle,
                                                                      callContext.Guid,
                                                                      callContext.DB,
                                                                      callContext.ErrorLookup);
            var dropUniversalRelationshipsCommand = new DropUniversalRelationshipsByDerivedRelationshipCommand(callContext.DB);
            var dropConversionTasksCommand = new DropConversionTaskByRelationshipFamilyCommand(innovator);
            return new OnToPreliminaryAfterPromote(relationshipFamilyCache, dropUniversalRelationshipsCommand, dropConversionTasksCommand);
        }
    }
}
