using System.Runtime.CompilerServices;

// The model's types are internal; the server methods of part 014, part 006 and the tests use them.
[assembly: InternalsVisibleTo("Aras.QueryBuilder")]
[assembly: InternalsVisibleTo("Aras.DerivedRelationships")]
[assembly: InternalsVisibleTo("QueryBuilder.Tests")]
