// Stand-in for the PLM server core, its side of bearer tokens (part 011's TokenValidationInfo): the
// validated token of a request's context, the user a request with such a token runs as, and the
// controller behind Authenticate.aspx.
using System.Web;
using System.Xml;
using Aras.OAuth.TokenValidation;

namespace Aras.Server.Core
{
	public partial interface IInnovatorContext
	{
		TokenValidationInfo TokenValidationInfo { get; }
	}

	public partial class InnovatorContext
	{
		public TokenValidationInfo TokenValidationInfo
		{
			get { return TokenOf(HttpContext); }
		}

		/// <summary>Null when the request carried no valid token, or did not pass the OWIN host.</summary>
		internal static TokenValidationInfo TokenOf(HttpContext context)
		{
			return context == null || context.Items["owin.Environment"] == null ? null : TokenValidationInfo.Get(context);
		}

		/// <summary>The login and database of the request's validated token (Startup.BearerTokenIdentity).</summary>
		internal static string[] BearerTokenIdentity(HttpContext context)
		{
			var info = TokenOf(context);
			return info == null ? null : new[] { info.User, info.Database };
		}
	}
}

namespace Aras.Server.Core.RequestControllers
{
	public class AuthenticateRequestController : IInnovatorRequestController
	{
		private readonly ICallContextInternal _context;

		public AuthenticateRequestController(ICallContextInternal context)
		{
			_context = context;
		}

		/// <summary>Confirms the validated token's user (enabled, in the token's database) and answers
		/// with the user's id and database; an authentication fault otherwise.</summary>
		public IRequestControllerResponse ProcessRequest()
		{
			return RequestControllerResponse.Run(() =>
			{
				var info = InnovatorContext.TokenOf(_context.InnovatorContext.HttpContext);
				if (info == null)
					throw new InnovatorServerException("SOAP-ENV:Server.Authentication", _context.ErrorLookup.Lookup("SOAP_AuthenticationFailed", ""));
				var userId = Startup.ValidateUser(_context.ErrorLookup, info.Database, info.User, null);
				var doc = BaseXml.CreateNewXMLDocument();
				var result = Soap.CreateResult(doc);
				BaseXml.AppendNewNode(result, "id").InnerText = userId;
				BaseXml.AppendNewNode(result, "database").InnerText = info.Database;
				return doc;
			});
		}
	}
}
