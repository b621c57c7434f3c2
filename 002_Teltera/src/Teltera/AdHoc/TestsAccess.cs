using System.Runtime.CompilerServices;

// The models' tests (tests/TelteraModels.Tests) reach the engine's internal formatting classes.
[assembly: InternalsVisibleTo("TelteraModels.Tests")]
