/*
 * Creates GenerateDerivedRelationships from the helper's call context, throwing
 * ArgumentNullException when the helper is null.
 */
using System;

using Aras.Server.Core;
using Aras.Server.Core.External.Methods;

namespace Aras.DerivedRelationships
{
	internal sealed class GenerateDerivedRelationshipsMethodFactory : IMethodFactory
	{
		public IInternalMethod Create(ExternalMethodsFactoryHelper helper)
		{
			if (helper == null)
			{
				throw new ArgumentNullException(nameof(helper));
			}

			return new GenerateDerivedRelationships(helper.CCO);
		}
	}
}
