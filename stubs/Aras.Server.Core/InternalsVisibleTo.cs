// Stand-in for the PLM server core: its in-process tests reach the store and the get engine.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Server.Tests")]
