/*
 * Draws a COM object into a GDI+ Image through the OLE IViewObject interface. GetImage clears the
 * image to the background colour and takes a device context from its Graphics. It then asks the
 * object to draw its content aspect into a rectangle covering the whole image. The device context
 * is released in finally before the Graphics is disposed.
 */
using System.Runtime.InteropServices;
using System.Drawing;
using System;

namespace AdHoc
{
    /// <summary>
    /// Utility class for interop calls
    /// </summary>
    internal class NativeMethods
    {

        /// <summary>
        /// Renders an image using OLE interop
        /// </summary>
		public static void GetImage(object obj, Image destination, Color backgroundColor)
        {
            using (var g = Graphics.FromImage(destination))
            {
                // Starts at zero so the finally block releases the device context only if GetHdc
                // succeeded.
                IntPtr hDC = IntPtr.Zero;
                RECT rectBounds = new RECT();
                rectBounds.Right = destination.Width;
                rectBounds.Bottom = destination.Height;
                g.Clear(backgroundColor);
                try
                {
                    // While the device context is held, Graphics drawing calls fail, which is why
                    // Clear runs before GetHdc.
                    hDC = g.GetHdc();
                    (obj as NativeMethods.IViewObject).Draw(
                       (uint)System.Runtime.InteropServices.ComTypes.DVASPECT.DVASPECT_CONTENT, -1, IntPtr.Zero, IntPtr.Zero,
                       IntPtr.Zero, hDC, ref rectBounds, IntPtr.Zero, IntPtr.Zero, 0u
                       );
                }
                finally
                {
                    if (hDC != IntPtr.Zero)
                        g.ReleaseHdc(hDC);
                }
            }
        }

        #region Implementation

        /// <summary>
        /// Declares the standard OLE IViewObject interface by its IID. Declaring only Draw works
        /// because Draw is the first method after the IUnknown slots.
        /// </summary>
        [ComImport, Guid("0000010D-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IViewObject
        {
            void Draw([MarshalAs(UnmanagedType.U4)] uint dwAspect, int lindex, IntPtr pvAspect, [In] IntPtr ptd,
                       IntPtr hdcTargetDev, IntPtr hdcDraw, [MarshalAs(UnmanagedType.Struct)] ref RECT lprcBounds,
                       [In] IntPtr lprcWBounds, IntPtr pfnContinue, [MarshalAs(UnmanagedType.U4)] uint dwContinue);
        }

        /// <summary>
        /// Matches the Win32 RECT layout of four ints. Only Right and Bottom are set, so drawing
        /// starts at the image origin.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        #endregion Implementation
    }
}
