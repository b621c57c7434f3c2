/*
 * Chooses DirectoryFilesViewer's stylesheet; other values make GetView throw.
 */
namespace Aras.Client.Core.ImageBrowser
{
	public enum ViewMode
	{
		Details,
		Icons,
	}
}
