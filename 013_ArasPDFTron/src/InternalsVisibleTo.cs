using System.Runtime.CompilerServices;

// The viewer user's token exchange (GetUserTokenByFileToken, the broker interface) is tested in-process.
[assembly: InternalsVisibleTo("Vault.Tests")]
