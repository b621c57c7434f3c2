/*
 * Runs a conversion task by loading the task's user data as AML into a new item and applying
 * dr_GenerateDerivedRelationships to it while the Administrators identity is temporarily granted.
 * Main builds the task from the request item in inDom and writes the method result into outDom.
 */
using Aras.ConversionFramework.Models;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Security;

namespace Aras.DerivedRelationships
{
	internal sealed class DerivedRelationshipConversionTaskOnConvert : IInternalMethod
	{
		private readonly Innovator _innovator;
		private readonly ISecurityPermissions _permissions;
		private readonly IErrorLookup _errorLookup;

		public DerivedRelationshipConversionTaskOnConvert(Innovator innovator, ISecurityPermissions permissions, IErrorLookup errorLookup)
		{
			_innovator = innovator;
			_permissions = permissions;
			_errorLookup = errorLookup;
		}

		public void Main(System.Xml.XmlDocument inDom, System.Xml.XmlDocument outDom, object eventData)
		{
			var userData = CreateConversionTask(inDom).UserData;

			var item = _innovator.newItem();
			item.loadAML(userData);

			var identity = Identity.GetById(SysIdentities.Administrators);
			// Records whether the grant succeeded, so finally revokes only an identity this call
			// added.
			var hasPermissions = false;
			try
			{
				hasPermissions = _permissions.GrantIdentity(identity);

				var result = item.apply("dr_GenerateDerivedRelationships");
				if (result.isError())
				{
					// Throwing skips SetResult, so outDom gets no result on error, while finally
					// still revokes the grant.
					throw new System.InvalidOperationException(result.getErrorString());
				}
				Soap.SetResult(outDom, result.ToString());
			}
			finally
			{
				if (hasPermissions)
				{
					_permissions.RevokeIdentity(identity);
				}
			}
		}

		private ConversionTask CreateConversionTask(System.Xml.XmlDocument inDom)
		{
			var rqItemReq = Soap.GetNotNullRequestItem(inDom, _errorLookup);
			var taskItem = _innovator.newItem();
			// The task item points at the incoming request document and its required request node.
			taskItem.dom = inDom;
			taskItem.node = rqItemReq;
			return new ConversionTask { Item = taskItem };
		}
	}
}
