// Stands in for Microsoft.Owin.Security's options, ticket and data-format types.
using System.Security.Claims;

namespace Microsoft.Owin.Security
{
	public enum AuthenticationMode
	{
		Active,
		Passive,
	}

	public class AuthenticationTicket
	{
		public AuthenticationTicket(ClaimsIdentity identity, AuthenticationProperties properties)
		{
			Identity = identity;
			Properties = properties ?? new AuthenticationProperties();
		}

		public ClaimsIdentity Identity { get; }

		public AuthenticationProperties Properties { get; }
	}

	public interface ISecureDataFormat<TData>
	{
		string Protect(TData data);

		TData Unprotect(string protectedText);
	}

	public abstract class AuthenticationOptions
	{
		protected AuthenticationOptions(string authenticationType)
		{
			AuthenticationType = authenticationType;
		}

		/// <summary>
		/// Katana's options also copy this type into a Description object, which this stub does not
		/// have.
		/// </summary>
		public string AuthenticationType { get; set; }

		public AuthenticationMode AuthenticationMode { get; set; }
	}
}
