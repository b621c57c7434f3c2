/*
 * Win32 interop for capturing native converter output: anonymous pipe creation, a synchronous
 * ReadFile over a raw byte pointer, and the SECURITY_ATTRIBUTES layout that CreatePipe expects.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Aras.ConversionFramework.Converter.Hoops
{
    /// <summary>
    /// The sequential layout matches the native structure. length must hold its marshaled size, and
    /// a true bInheritHandle makes the pipe handles inheritable.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SECURITY_ATTRIBUTES
    {
        public Int32 length;
        public IntPtr lpSecurityDescriptor;
        [MarshalAs(UnmanagedType.Bool)]
        public bool bInheritHandle;
    }

    static class UnsafeNativeMethods
    {
        /// <summary>
        /// Both handles come back as SafeFileHandle instances owned by the caller, which closes
        /// them on dispose.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        [SuppressMessage("Microsoft.Interoperability", "CA1414:MarkBooleanPInvokeArgumentsWithMarshalAs")]
        internal static extern bool CreatePipe(out SafeFileHandle hReadPipe, out SafeFileHandle hWritePipe, ref SECURITY_ATTRIBUTES lpPipeAttributes, uint nSize);

        /// <summary>
        /// It is called with a null overlapped pointer, so each read blocks until data arrives or
        /// the write end is closed.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        [SuppressMessage("Microsoft.Interoperability", "CA1414:MarkBooleanPInvokeArgumentsWithMarshalAs")]
        internal unsafe static extern bool ReadFile(SafeFileHandle hFile, byte* pBuffer, int NumberOfBytesToRead, out int pNumberOfBytesRead, NativeOverlapped* lpOverlapped);
    }
}
