using System.Runtime.CompilerServices;

// CryptoManager is internal and built once, here; 009 calls it.
[assembly: InternalsVisibleTo("Aras.Teltera.Reporting")]
