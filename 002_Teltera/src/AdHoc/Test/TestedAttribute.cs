using System;

namespace AdHoc.Test
{
    /// <summary>
    /// Represents information that the method or class is tested.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, Inherited = false)]
    internal class TestedAttribute : Attribute
    {        
    }
}
