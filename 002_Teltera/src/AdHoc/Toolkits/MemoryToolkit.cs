/*
 * Forces repeated garbage collections, five passes by default.
 */
using System;

namespace AdHoc.Toolkits
{
  internal static class MemoryToolkit
  {
    public static void ClearManagedMemory( int count = 5 )
    {
      for(int i = 0; i < count; i++)
        GC.Collect();
    }
  }
}
