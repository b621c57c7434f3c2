/*
 * Builds IsAllConversionTasksSucceeded around a conversion task lookup that uses an Innovator on
 * the caller's IOM connection; a null helper throws ArgumentNullException.
 */
using System;

using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.External.Methods;

namespace Aras.DerivedRelationships
{
	internal sealed class IsAllConversionTasksSucceededMethodFactory : IMethodFactory
	{
		public IInternalMethod Create(ExternalMethodsFactoryHelper helper)
		{
			if (helper == null)
			{
				throw new ArgumentNullException(nameof(helper));
			}
			var ccoInternal = helper.CCO;
			Innovator innovator = IomFactory.CreateInnovator(ccoInternal.IOMConnection);
			return new IsAllConversionTasksSucceeded(new FindConversionTasksForRelationshipFamilyQuery(innovator));
		}
	}
}
