/*
 * Creates PreventPromoteIfDacActive for a call, giving it an Innovator on the call's connection
 * and the context's error lookup. A null helper throws ArgumentNullException.
 */
using Aras.Server.Core;
using Aras.Server.Core.External.Methods;
using System;

namespace Aras.DerivedRelationships
{
    internal sealed class PreventPromoteIfDacActiveMethodFactory : IMethodFactory
    {
        public IInternalMethod Create(ExternalMethodsFactoryHelper helper)
        {
            if (helper == null)
            {
                throw new ArgumentNullException(nameof(helper));
            }

            var callContext = helper.CCO;

            return new PreventPromoteIfDacActive(Aras.IOM.IomFactory.CreateInnovator(callContext.IOMConnection), callContext.ErrorLookup);
        }
    }
}
