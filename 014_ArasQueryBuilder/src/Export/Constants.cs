/*
 * Holds the shared constant MaxExecutionPathLevel, fixed at 1024.
 */
namespace Aras.QueryBuilder.Export
{
	public static class Constants
	{
		public const int MaxExecutionPathLevel = 1024;
	}
}
