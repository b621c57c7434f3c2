/*
 * Extends the Windows token role provider with a pseudo-role, BUILTIN\AppDomainOwner. It applies
 * only to the user whose name equals the Windows identity the code currently runs under; every
 * other role check and lookup goes to the base provider.
 */
using System.Security.Principal;
using System.Web.Security;

namespace Aras.Server.RoleProviders
{
	public class WindowsTokenRoleProvider : System.Web.Security.WindowsTokenRoleProvider
	{
		private const string BuiltinRole = "BUILTIN\\AppDomainOwner";

		public override bool IsUserInRole(string username, string roleName)
		{
			if (roleName == BuiltinRole)
			{
				return username == GetAppDomainOwnerName();
			}
			else
			{
				return base.IsUserInRole(username, roleName);
			}
		}

		public override string[] GetRolesForUser(string username)
		{
			if (string.IsNullOrEmpty(username))
				return new string[0];

			if (username == GetAppDomainOwnerName())
			{
				string[] roles = base.GetRolesForUser(username);
				// Grows the base result by one slot for the pseudo-role; two base roles give
				// three, ending with BuiltinRole.
				System.Array.Resize(ref roles, roles.Length + 1);
				roles[roles.Length - 1] = BuiltinRole;
				return roles;
			}

			return base.GetRolesForUser(username);
		}

		static string GetAppDomainOwnerName()
		{
			return WindowsIdentity.GetCurrent(false).Name;
		}
	}
}
