/*
 * Holds one bound upload chunk: target file id, file name, byte range, total file length and chunk
 * data.
 */
namespace Aras.Server.Vault.HttpMethodController
{
    internal class FileUploadInfoViewModel
    {
        public string FileId { get; set; }

        public string FileName { get; set; }

        public Range Range { get; set; }

        public long TotalLength { get; set; }

        public byte[] Data { get; set; }
    }
}
