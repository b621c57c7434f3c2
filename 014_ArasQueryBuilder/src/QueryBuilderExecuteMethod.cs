/*
 * Runs a query definition for a server request. The request item's output_format_info picks the
 * XML formatter, and that formatter's specific properties shape the provider used to parse the
 * item into a QueryDefinition. Execute then wraps a GetItemProxy.GetItem around a shallow copy of
 * the context's GetItem bound to a count-aware cache. That proxy and one shared VariableStorage
 * are handed to a QueryExecutor.
 */
namespace Aras.QueryBuilder
{
    using System;

    using Server.Core;
    using Server.Security;

    internal class QueryBuilderExecuteMethod : ItemMethod
    {
        public QueryBuilderExecuteMethod(Server.Core.ICallContextInternal callContext)
            : base(callContext)
        {
        }

        public override void Execute(IOM.Item item, System.Xml.XmlElement resultElement, object eventData)
		{
			var resultFormatter = QueryBuilder.Formatters.Factory.CreateXmlFormatter(
                outputFormatInfo: item.getProperty("output_format_info"), 
                resultElement: resultElement);

            var specificProperties = resultFormatter.GetSpecificProperties();
            var propertiesProvider = new PropertyInfoPropertiesProvider(
                this.CallContext.CacheProperties,
                this.CallContext.Guid,
                this.CallContext.ErrorLookup,
                this.CallContext.XProperties,
                specificProperties);
            var queryDefinitionParser = new QueryDefinitionParser(propertiesProvider);
			var query = queryDefinitionParser.Parse(item);

			Execute(query, resultFormatter);
		}

        /// <summary>
        /// Runs Execute as the super user identity. The identity is revoked in finally only when
        /// GrantIdentity returned true, and that revoke happens even if Execute throws.
        /// </summary>
        internal void ExecuteAndIgnorePermissions(QueryDefinition queryItem, Formatters.BaseFormatter resultFormatter)
        {
            Identity superUserIdentity = null;
            var shouldRevokeIdentity = false;
            try
            {
                superUserIdentity = Identity.GetById(SysIdentities.SuperUser);
                shouldRevokeIdentity = Permissions.GrantIdentity(superUserIdentity);
                this.Execute(queryItem, resultFormatter);
            }
            finally
            {
                if (shouldRevokeIdentity)
                {
                    Permissions.RevokeIdentity(superUserIdentity);
                }
            }
        }

        public void Execute(QueryDefinition queryItem, Formatters.BaseFormatter resultFormatter)
        {
            // The same wrapper cache goes to the GetItem copy and to ServerCoreObjects, so count
            // properties added to it are found by every lookup in this run.
            var cacheProperties = new GetItemProxy.CacheProperties(this.CallContext.CacheProperties);
            var getItem = ((GetItemInternal)this.CallContext.GetItem).ShallowCopy(cacheProperties);

            // The proxy and the executor share this one storage, and its values last only for this
            // call.
            var variableStorage = new VariableStorage();
            var getItemProxy = new GetItemProxy.GetItem(
                innovator: this.Innovator,
                getItemProxy: getItem,
                formatter: resultFormatter,
                cacheProperties: cacheProperties,
                serverCoreObjects: new GetItemProxy.ServerCoreObjects(
                    dbInnDatabase: this.CallContext.DB,
                    cacheItemType: this.CallContext.CacheItemType,
                    cacheProperties: cacheProperties,
                    i18NHelper: this.CallContext.I18NHelper,
                    permissions: this.CallContext.Permissions,
                    xProperties: this.CallContext.XProperties),
                callContext: this.CallContext,
                variableStorage: variableStorage);

			var queryExecutor = new QueryExecutor(
				getItem: getItemProxy, 
				cacheItemType: this.CallContext.CacheItemType,
				resultFormatter: resultFormatter,
				variableStorage: variableStorage,
				logger: this.CallContext.Logger);

			queryExecutor.Execute(queryItem);
		}
    }
}
