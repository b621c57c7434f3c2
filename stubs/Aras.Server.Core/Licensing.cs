// Stand-in for the PLM server core's licence manager: the licence server is not here, so every
// licence call is refused.
using System;
using System.Xml;
using Aras.IOME.Licensing;

namespace Aras.IOME.Licensing
{
	public interface ILicenseManagerWebService
	{
		string ConsumeLicense(string featureName);
		void ReleaseLicense(string id);
		string GetServerInfo();
		string GetFeatureTree();
		void UpdateFeatureTree(string encryptedFeatureTree);
		void ImportFeatureLicense(string encryptedFeatureLicense);
	}

	public interface ILicenseManager
	{
		string ConsumeLicense(string featureName);
		string GetServerInfo();
		string GetFeatureTree();
		object UpdateFeatureTree(string encryptedFeatureTree);
		object ImportFeatureLicense(string encryptedFeatureLicense);
	}

	/// <summary>The refusal in the form the parts recognise as "no licence" (009 reads the fault code).</summary>
	public class LicenseRefusedException : Aras.Server.Core.InnovatorServerException
	{
		public LicenseRefusedException(string what)
			: base("SOAP-ENV:Server.FeatureHasNoLicensesException", new Aras.Server.Core.ErrorLookup().Lookup("SOAP_LicenseRefused", what))
		{
		}
	}

	/// <summary>Refuses every request.</summary>
	public sealed class LicenseManager : ILicenseManager
	{
		public string ConsumeLicense(string featureName)
		{
			throw new LicenseRefusedException(featureName);
		}

		public string GetServerInfo()
		{
			throw new LicenseRefusedException("server info");
		}

		public string GetFeatureTree()
		{
			throw new LicenseRefusedException("feature tree");
		}

		public object UpdateFeatureTree(string encryptedFeatureTree)
		{
			throw new LicenseRefusedException("feature tree");
		}

		public object ImportFeatureLicense(string encryptedFeatureLicense)
		{
			throw new LicenseRefusedException("feature license");
		}

		/// <summary>Licence actions and methods: ConsumeLicense, the Get*LicenseData methods, any other naming a licence.</summary>
		internal static bool IsLicenseCall(string action)
		{
			return action != null && action.IndexOf("License", StringComparison.OrdinalIgnoreCase) >= 0;
		}

		/// <summary>The refusal as a SOAP fault, for licence actions posted to the AML endpoint.</summary>
		internal static void Refuse(XmlDocument doc, string action)
		{
			new LicenseRefusedException(action).ToSoapFault(doc);
		}
	}
}

namespace Aras.Server.Core
{
	public class LicenseManagerRequestController : IInnovatorRequestController
	{
		private readonly ICallContextInternal _context;
		private readonly Func<ILicenseManager, object> _call;

		public LicenseManagerRequestController(ICallContextInternal context, Func<ILicenseManager, object> call)
		{
			_context = context;
			_call = call;
		}

		public IRequestControllerResponse ProcessRequest()
		{
			return RequestControllerResponse.Run(() => _call(new LicenseManager()));
		}
	}
}
