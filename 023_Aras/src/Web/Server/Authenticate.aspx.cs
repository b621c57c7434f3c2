/*
 * Authenticates a caller only after OAuth token validation has already succeeded for the request.
 * Without validation info the page answers 403. Otherwise it runs the authenticate request
 * controller with a fresh per-instance session and emits its response.
 */
using Aras.OAuth.TokenValidation;
using Aras.Server.Core;
using Aras.Server.Core.RequestControllers;
using System;
using System.Web;

namespace Aras.Web.Server
{
	public class Authenticate : System.Web.UI.Page
	{
		protected override void OnLoad(EventArgs e)
		{
			if (TokenValidationInfo.Get(Context) == null)
			{
				Context.Response.StatusCode = 403;
				return;
			}

			using (var ic = new CallContextInternal(new AuthenticateInnovatorContext(Context, new PerInstanceSessionState())))
			{
				new AuthenticateRequestController(ic).ProcessRequest().EmitResponse(ic);
			}
		}

		private class AuthenticateInnovatorContext : InnovatorContext, IInnovatorContext
		{
			internal AuthenticateInnovatorContext(HttpContext context, IInnovatorSession session)
				: base(context, session)
			{
			}

			TokenValidationInfo IInnovatorContext.TokenValidationInfo
			{
				get
				{
					return null;
				}
			}

			/// <summary>
			/// The client IP comes from the X_FORWARDED_FOR request header, and is null when that
			/// header is absent.
			/// </summary>
			string IInnovatorContext.ClientIPAddress
			{
				get
				{
					return this.HttpRequest.Headers["X_FORWARDED_FOR"];
				}
			}
		}
	}
}
