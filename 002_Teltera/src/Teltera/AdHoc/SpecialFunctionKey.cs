/*
 * Defines three fixed keys outside the aggregate set; as base keys they convert to their string
 * and compare by that text.
 */
using System;

namespace Teltera.AdHoc
{
    [Serializable]
    internal sealed class SpecialFunctionKey : BaseFunctionKey
    {
        internal SpecialFunctionKey(string value) : base(value) { }
        public static SpecialFunctionKey NOT_SELECTED = new SpecialFunctionKey("...");
        public static SpecialFunctionKey DEFAULT = new SpecialFunctionKey("DEFAULT");
        public static SpecialFunctionKey EXPRESSION = new SpecialFunctionKey("EXPRESSION");
    }
}
