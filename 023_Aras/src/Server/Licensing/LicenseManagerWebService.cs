/*
 * Exposes license manager operations as SOAP and script web methods called with POST. Each method
 * creates a call context from the current HTTP context and wraps its operation in a
 * LicenseManagerRequestController as a lambda over the license manager. It then runs the
 * controller and disposes the context. Results come back by casting the controller's response
 * object to the expected type. Methods that return nothing follow the same path and discard the
 * result.
 */
using Aras.IOME.Licensing;
using Aras.Server.Core;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.Script.Services;

namespace Aras.Server.Licensing
{
	internal class LicenseManagerWebService : WebService, ILicenseManagerWebService
	{
		/// <summary>
		/// Ownership of the new context passes to the caller, and each web method below disposes it
		/// with a using block.
		/// </summary>
		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
		private static ICallContextInternal GetInitializedCallContext()
		{
			return new CallContextInternal(HttpContext.Current);
		}

		[WebMethod(EnableSession = true)]
		[ScriptMethod(UseHttpGet = false)]
		public string ConsumeLicense(String featureName)
		{
			using (var callContext = GetInitializedCallContext())
			{
				// The lambda captures featureName and runs only when the controller processes the
				// request.
				var controller = new LicenseManagerRequestController(callContext, licenseManager => licenseManager.ConsumeLicense(featureName));
				return ProcessRequestAndGetResult<string>(controller);
			}
		}

		[WebMethod(EnableSession = true)]
		[ScriptMethod(UseHttpGet = false)]
		public void ReleaseLicense(string id)
		{
			throw new NotSupportedException();
		}

		[WebMethod(EnableSession = true)]
		[ScriptMethod(UseHttpGet = false)]
		public string GetServerInfo()
		{
			using (var callContext = GetInitializedCallContext())
			{
				var controller = new LicenseManagerRequestController(callContext, licenseManager => licenseManager.GetServerInfo());
				return ProcessRequestAndGetResult<String>(controller);
			}
		}

		[WebMethod(EnableSession = true)]
		[ScriptMethod(UseHttpGet = false)]
		public string GetFeatureTree()
		{
			using (var callContext = GetInitializedCallContext())
			{
				var controller = new LicenseManagerRequestController(callContext, licenseManager => licenseManager.GetFeatureTree());
				return ProcessRequestAndGetResult<String>(controller);
			}
		}

		[WebMethod(EnableSession = true)]
		[ScriptMethod(UseHttpGet = false)]
		public void UpdateFeatureTree(string encryptedFeatureTree)
		{
			using (var callContext = GetInitializedCallContext())
			{
				var controller = new LicenseManagerRequestController(callContext, licenseManager => licenseManager.UpdateFeatureTree(encryptedFeatureTree));
				ProcessRequest(controller);
			}
		}

		[WebMethod(EnableSession = true)]
		[ScriptMethod(UseHttpGet = false)]
		public void ImportFeatureLicense(string encryptedFeatureLicense)
		{
			using (var callContext = GetInitializedCallContext())
			{
				var controller = new LicenseManagerRequestController(callContext, licenseManager => licenseManager.ImportFeatureLicense(encryptedFeatureLicense));
				ProcessRequest(controller);
			}
		}

		/// <summary>
		/// The cast throws InvalidCastException if the response object is not a T. With T as
		/// object, as ProcessRequest uses it, any response passes.
		/// </summary>
		private static T ProcessRequestAndGetResult<T>(IInnovatorRequestController controller)
		{
			return (T)controller.ProcessRequest().GetResponse(null);
		}

		private static void ProcessRequest(IInnovatorRequestController controller)
		{
			ProcessRequestAndGetResult<object>(controller);
		}
	}
}
