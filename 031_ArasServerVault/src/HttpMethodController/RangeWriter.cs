/*
 * Writes one chunk at its range's start offset into a stream it owns and disposes.
 */
using System;
using System.IO;

namespace Aras.Server.Vault.HttpMethodController
{
    internal class RangeWriter : IDisposable
    {
        private readonly Stream _stream;

        public RangeWriter(Stream stream)
        {
            _stream = stream;
        }

        public void WriteRange(byte[] data, Range range)
        {
            // The byte count must match exactly, e.g. Range(500, 500) needs a 500-byte array; the
            // stream must also support seeking.
            if (data.Length != range.Length)
            {
                throw new ArgumentException("Length of range not equals to length of data.");
            }

            _stream.Seek(range.Start, SeekOrigin.Begin);
            _stream.Write(data, 0, data.Length);
        }

        public void Dispose()
        {
            _stream?.Dispose();
        }
    }
}
