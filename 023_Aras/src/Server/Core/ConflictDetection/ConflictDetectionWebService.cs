/*
 * Exposes one SOAP and script web method that runs conflict detection for a configuration element
 * against a list of rules. A call context is built from the current HTTP context and handed to a
 * request controller. The controller's response is cast to the result list, and the context is
 * disposed once that list has been taken.
 */
using System.Xml;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.Script.Services;
using Aras.Server.Core;
using System;
using System.Collections.Generic;
using Aras.IOME.ConflictDetection;
using System.Diagnostics.CodeAnalysis;

namespace Aras.Server.Core.ConflictDetection
{
	[WebServiceAttribute]
	[ScriptService]
	public class ConflictDetectionWebService : WebService
	{
		[WebMethod(EnableSession = true)]
		[ScriptMethod(UseHttpGet = true)]
		[SoapDocumentMethod(Action = "http://www.aras.com/CheckForConflicts", RequestNamespace = "http://www.aras.com/", ResponseNamespace = "http://www.aras.com/")]
		[SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
		[SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes")]
		public List<ConflictDetectionResult> CheckForConflicts(XmlElement configurationElement, List<ServiceConflictDetectionRule> rules)
		{
			// Only the configuration element is checked for null; rules is passed to the
			// controller as received.
			if (configurationElement == null)
			{
				throw new ArgumentNullException("configurationElement");
			}

			using (var ic = new CallContextInternal(HttpContext.Current))
			{
				var controller = new ConflictDetectionServiceRequestController(ic, configurationElement, rules);
				return (List<ConflictDetectionResult>)controller.ProcessRequest().GetResponse(null);
			}
		}
	}
}
