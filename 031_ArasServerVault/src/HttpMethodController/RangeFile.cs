/*
 * Appends resumable-upload chunks to a vault file and keeps the session's uploaded-byte count and
 * progressive MD5 context in step with what was written; UploadFileAction reads IsEntire after
 * each chunk.
 */
using System;
using Aras.Cryptography;
using Aras.Server.Vault.Interface;
using Aras.Server.Vault.Transaction;

namespace Aras.Server.Vault.HttpMethodController
{
    internal class RangeFile
    {
        private readonly IVaultFile _file;
        private readonly ResumableSession _session;

        public bool IsEntire => _session.State.IsEntire;

        public RangeFile(IVaultFile file, ResumableSession session)
        {
            _file = file;
            _session = session;
        }

        public void AddRange(byte[] data, Range range)
        {
            // Chunks must arrive in order: after 500 bytes the next range must start at 500, so a
            // repeated or skipped chunk throws before anything is written.
            if (range.Start != _session.State.UploadedBytes)
            {
                throw new ArgumentOutOfRangeException(nameof(range));
            }

            using (var rangeWriter = new RangeWriter(_file.GetFileStream(StreamMode.Append)))
            {
                rangeWriter.WriteRange(data, range);
            }

            _session.State.UploadedBytes += range.Length;
            AppendChecksum(data, range);
        }

        private void AppendChecksum(byte[] data, Range range)
        {
            FileUploadState state = _session.State;
            HasherContext hasherContext = state.HasherContext;
            var progressiveMd5Algorithm = new ProgressiveMD5Algorithm(hasherContext);
            progressiveMd5Algorithm.Update(data, 0L, range.Length);
            // Saving the updated context back lets the next request continue the same digest;
            // UploadFileAction finalizes it once IsEntire is true.
            state.HasherContext = progressiveMd5Algorithm.Context;
        }
    }
}
