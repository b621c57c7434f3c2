/*
 * Holds three strings set once by the constructor, an extension, a file type id and a MIME type;
 * HttpFileSender reads only MimeType.
 */
namespace Aras.Server.Vault
{
    internal class ContentTypeInfo
    {
        internal string Extension { get; }
        internal string FileTypeId { get; }
        internal string MimeType { get; }

        internal ContentTypeInfo(string extension, string fileTypeId, string mimeType)
        {
            this.Extension = extension;
            this.FileTypeId = fileTypeId;
            this.MimeType = mimeType;
        }
    }
}
