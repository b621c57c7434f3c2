using System.Runtime.CompilerServices;

// The tests reach the licence helper, the proxy and the session settings behind the licence check.
[assembly: InternalsVisibleTo("SelfServiceReporting.Tests")]
