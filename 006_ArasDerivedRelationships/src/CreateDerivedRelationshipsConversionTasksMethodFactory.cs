/*
 * Builds the conversion-task method from the call context. It creates one Innovator for the
 * connection, a relationship family cache and a query builder method, and from these the departure
 * lookup query and the task creation command. These are passed, together with the context's
 * lifecycle service and Innovator variables, to CreateDerivedRelationshipsConversionTasks, which
 * takes its batch size from those variables.
 */
using Aras.Server.Core;
using Aras.Server.Core.External.Methods;
using System;
using Aras.Server.Core.AccessControl.Mandatory;

namespace Aras.DerivedRelationships
{
    internal class CreateDerivedRelationshipsConversionTasksMethodFactory : IMethodFactory
    {
        public IInternalMethod Create(ExternalMethodsFactoryHelper helper)
        {
            // A null helper fails here, before any property of it is read.
            if (helper == null)
            {
                throw new ArgumentNullException(nameof(helper));
            }

            var callContext = helper.CCO;

            // The same Innovator instance feeds both the family cache and the task creation
            // command.
            var innovator = Aras.IOM.IomFactory.CreateInnovator(callContext.IOMConnection);
           
            var relationshipFamilyCache = new Cache.RelationshipFamilyCache(
                callContext.BaseCache, 
                innovator,
                callContext.GetItem,
                callContext.CacheProperties,
                callContext.XProperties,
                callContext.CacheLifecycle,
                callContext.Guid,
                callContext.DB,
                callContext.ErrorLookup);

            var queryBuilderExecuteMethod = new QueryBuilder.QueryBuilderExecuteMethod(callContext);
            
            IQuery<FindDepartureIdsByRelationshipFamilyIdContext, System.Collections.Generic.IReadOnlyCollection<string>> findDepartureIds =
                new FindDepartureIdsByRelationshipFamilyIdQuery(relationshipFamilyCache, queryBuilderExecuteMethod);
            
            ICommand<CreateDerivedRelationshipsConversionTaskContext> createConversionTask = new CreateDerivedRelationshipsConversionTaskCommand(innovator);
            
            var lifecycle = callContext.LifeCycle;

            return new CreateDerivedRelationshipsConversionTasks(findDepartureIds, createConversionTask, lifecycle, callContext.InnovatorVariables);
        }
    }
}
