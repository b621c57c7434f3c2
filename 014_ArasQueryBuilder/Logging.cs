// The namespace Aras.QueryBuilder.Logging, which the cache and export files import; nothing in it is used.
namespace Aras.QueryBuilder.Logging
{
}
