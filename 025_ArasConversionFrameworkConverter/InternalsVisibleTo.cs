using System.Runtime.CompilerServices;

// The converter's configuration, user data and licence inspector are internal; the tests read them.
[assembly: InternalsVisibleTo("Converters.Tests")]
