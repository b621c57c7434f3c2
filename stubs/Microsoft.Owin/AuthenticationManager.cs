// Stands in for Microsoft.Owin.Security's authentication manager and result (in Microsoft.Owin):
// AuthenticateAsync asks the authentication middleware hooked on "security.Authenticate".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Microsoft.Owin.Security
{
	using AuthenticateDelegate = Func<string[], Action<IIdentity, IDictionary<string, string>, IDictionary<string, object>, object>, object, Task>;

	public class AuthenticationProperties
	{
		public AuthenticationProperties() : this(null) { }
		public AuthenticationProperties(IDictionary<string, string> dictionary)
		{
			Dictionary = dictionary ?? new Dictionary<string, string>(StringComparer.Ordinal);
		}
		public IDictionary<string, string> Dictionary { get; }
		public DateTimeOffset? ExpiresUtc { get; set; }
	}

	public class AuthenticateResult
	{
		public AuthenticateResult(IIdentity identity, AuthenticationProperties properties)
		{
			Identity = identity as ClaimsIdentity ?? (identity == null ? null : new ClaimsIdentity(identity));
			Properties = properties;
		}
		public ClaimsIdentity Identity { get; }
		public AuthenticationProperties Properties { get; }
	}

	public interface IAuthenticationManager
	{
		Task<AuthenticateResult> AuthenticateAsync(string authenticationType);
	}

	internal class AuthenticationManager : IAuthenticationManager
	{
		private readonly IOwinContext _context;

		internal AuthenticationManager(IOwinContext context) { _context = context; }

		public async Task<AuthenticateResult> AuthenticateAsync(string authenticationType)
		{
			var authenticate = _context.Get<AuthenticateDelegate>("security.Authenticate");
			if (authenticate == null)
				return null;
			var results = new List<AuthenticateResult>();
			await authenticate(new[] { authenticationType }, (identity, properties, description, state) =>
			{
				// The description the middleware passes is dropped here; Katana's result keeps it
				// as a Description.
				results.Add(new AuthenticateResult(identity, new AuthenticationProperties(properties)));
			}, null);
			return results.FirstOrDefault(r => r.Identity != null);
		}
	}
}
