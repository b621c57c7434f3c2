using System.Runtime.CompilerServices;

// Part 006 runs queries through the executor and formatters; the tests reach the formatters.
[assembly: InternalsVisibleTo("Aras.DerivedRelationships")]
[assembly: InternalsVisibleTo("QueryBuilder.Tests")]
