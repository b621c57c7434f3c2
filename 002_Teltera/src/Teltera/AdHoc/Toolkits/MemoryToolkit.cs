/*
 * Forces a full garbage collection count times in a row; a count of zero or below does nothing.
 */
using System;

namespace Teltera.AdHoc.Toolkits
{
    internal static class MemoryToolkit
    {
        public static void ClearManagedMemory(int count = 5)
        {
            for (int i = 0; i < count; i++)
            {
                GC.Collect();
            }
        }
    }
}
