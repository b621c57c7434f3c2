using System.Runtime.CompilerServices;

// The tests call ApplyMimeTypeModuleConfigurationToResponse with a response of their own.
[assembly: InternalsVisibleTo("BaseParts.Tests")]
