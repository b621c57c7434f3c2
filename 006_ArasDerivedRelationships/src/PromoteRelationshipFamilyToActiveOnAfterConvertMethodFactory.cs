/*
 * Creates the after-convert promote method from an IOM Innovator over the call context's
 * connection, a new SecurityPermissions instance, and the context's lifecycle and error lookup. A
 * null helper throws ArgumentNullException.
 */
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.External.Methods;
using Aras.Server.Security;
using System;

namespace Aras.DerivedRelationships
{
    internal sealed class PromoteRelationshipFamilyToActiveOnAfterConvertMethodFactory : IMethodFactory
    {
        public IInternalMethod Create(ExternalMethodsFactoryHelper helper)
        {
            if (helper == null)
            {
                throw new ArgumentNullException(nameof(helper));
            }

            ICallContextInternal callContext = helper.CCO;
            Innovator innovator = IomFactory.CreateInnovator(callContext.IOMConnection);
            var permissions = new SecurityPermissions();
            return new PromoteRelationshipFamilyToActiveOnAfterConvert(innovator, permissions, callContext.LifeCycle, callContext.ErrorLookup);
        }
    }
}
