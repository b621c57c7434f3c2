/*
 * Builds the conversion-task promote check, wiring it to a conversion-task lookup over an IOM
 * Innovator created from the call context's connection; a null helper throws
 * ArgumentNullException.
 */
using Aras.IOM;
using System;
using Aras.Server.Core;
using Aras.Server.Core.External.Methods;

namespace Aras.DerivedRelationships
{
    internal sealed class IsAllConversionTasksFinishedMethodFactory : IMethodFactory
    {
        public IInternalMethod Create(ExternalMethodsFactoryHelper helper)
        {
            if (helper == null)
            {
                throw new ArgumentNullException(nameof(helper));
            }

            return new IsAllConversionTasksFinished(new FindConversionTasksForRelationshipFamilyQuery(IomFactory.CreateInnovator(helper.CCO.IOMConnection)));
        }
    }
}
