/*
 * Declares a void callback type that takes a ThumbnailMakeTask as its argument.
 */
namespace Teltera.AdHoc.Thumbnails
{
    public delegate void ThumbnailDone(ThumbnailMakeTask task);
}
