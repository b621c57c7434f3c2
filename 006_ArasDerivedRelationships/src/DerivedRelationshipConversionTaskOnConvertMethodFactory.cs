/*
 * Builds the OnConvert handler for derived-relationship conversion tasks from an Innovator on the
 * caller's IOM connection, a new SecurityPermissions instance and the caller's error lookup. A
 * null helper throws ArgumentNullException.
 */
using System;

using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.External.Methods;
using Aras.Server.Security;

namespace Aras.DerivedRelationships
{
	internal sealed class DerivedRelationshipConversionTaskOnConvertMethodFactory : IMethodFactory
	{
		public IInternalMethod Create(ExternalMethodsFactoryHelper helper)
		{
			if (helper == null)
			{
				throw new ArgumentNullException(nameof(helper));
			}

			var ccoInternal = helper.CCO;
			Innovator innovator = IomFactory.CreateInnovator(ccoInternal.IOMConnection);
			var securityPermissions = new SecurityPermissions();

			return new DerivedRelationshipConversionTaskOnConvert(innovator, securityPermissions, ccoInternal.ErrorLookup);
		}
	}
}
