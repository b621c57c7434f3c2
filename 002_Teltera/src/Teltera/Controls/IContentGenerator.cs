/*
 * Read-only contract for generated content: ID, type, content bytes, and input and output file
 * names.
 */
namespace Teltera.Controls
{
	public interface IContentGenerator
	{
		string ID { get; }
		string Type { get; }
		byte[] Content { get; }
		string OutputFileName { get; }
		string InputFileName{get;}
	}
}
