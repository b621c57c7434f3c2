// ReSharper disable once CheckNamespace
namespace Teltera.AdHoc
{
  /// <summary>
  /// Explicit values 1, 2 and 3. The number picks which data the storage key is built from.
  /// </summary>
  internal enum StorageKeyBasis
  {
    License = 0x1,
    ConnectionString = 0x2,
    VisibleDatasources = 0x3
  }
}
