/*
 * Supplies the external-method factory that the Aras server calls to build the query builder's
 * execute method. It rejects a null helper and passes the helper's CCO to the new
 * QueryBuilderExecuteMethod.
 */
using System;
using System.CodeDom;
using System.Diagnostics.CodeAnalysis;
using Aras.QueryBuilder;
using Aras.Server.Core;
using Aras.Server.Core.External.Methods;

namespace Aras.QueryBuilder
{
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    internal class ExecuteQueryMethodFactory : IMethodFactory
    {
        /// <inheritdoc />
        public IInternalMethod Create(ExternalMethodsFactoryHelper helper)
        {
            if (helper == null)
            {
                throw new ArgumentNullException(nameof(helper));
            }

            return new QueryBuilderExecuteMethod(helper.CCO);
        }
    }
}
