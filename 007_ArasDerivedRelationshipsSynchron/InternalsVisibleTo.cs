using System.Runtime.CompilerServices;

// All types are internal; 006 (Aras.DerivedRelationships) uses them, and so do the tests.
[assembly: InternalsVisibleTo("Aras.DerivedRelationships")]
[assembly: InternalsVisibleTo("BaseParts.Tests")]
