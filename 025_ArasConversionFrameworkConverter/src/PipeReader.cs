/*
 * Drains the read end of an anonymous pipe on whichever thread calls ReadToEnd and keeps the text
 * for ToString. HoopsConverter calls ToString only after joining that thread, because the builder
 * is created inside ReadToEnd.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace Aras.ConversionFramework.Converter.Hoops
{
    class PipeReader
    {
        SafeFileHandle m_hPipe;
        StringBuilder m_readTextSb;

        internal PipeReader(SafeFileHandle hPipe)
        {
            m_hPipe = hPipe;
        }

        /// <summary>
        /// Reads up to count bytes into the start of buffer; index is ignored. A failed read with
        /// last error 109 is accepted and returns the zero bytes reported, which ends ReadToEnd's
        /// loop. Any other failure throws.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "index")]
        private unsafe int ReadFromPipe(byte[] buffer, int index, int count)
        {
            int bytesRead = 0;
            // The buffer is pinned so the native call can write through the raw pointer.
            fixed (byte* byteArray = buffer)
            {
                if (!UnsafeNativeMethods.ReadFile(m_hPipe, byteArray, count, out bytesRead, null) && Marshal.GetLastWin32Error() != 109)
                {
                    throw new NotImplementedException("Handling of inability to read from a handle is not implemented");
                }
            }
            return bytesRead;
        }

        /// <summary>
        /// Loops on 1024-byte reads until one returns 0. A read may return fewer bytes, and only
        /// the returned count is decoded. ASCII decoding turns any byte above 127 into '?'.
        /// </summary>
        internal void ReadToEnd()
        {
            m_readTextSb = new StringBuilder();
            byte[] buffer = new byte[1024];
            int read = ReadFromPipe(buffer, 0, buffer.Length);
            while (read > 0)
            {
                m_readTextSb.Append(Encoding.ASCII.GetString(buffer, 0, read));
                read = ReadFromPipe(buffer, 0, buffer.Length);
            }
        }

        public override string ToString()
        {
            return m_readTextSb.ToString();
        }
    }
}
