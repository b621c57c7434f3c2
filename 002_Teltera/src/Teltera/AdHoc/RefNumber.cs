/*
 * Pairs a double and its NumberType with a flag; a default instance has HasValue false.
 */
using System;

namespace Teltera.AdHoc
{
    internal struct RefNumber
    {
        public double Value;
        public NumberType Type;
        public bool HasValue;

        public RefNumber(double value, NumberType type)
        {
            Value = value;
            Type = type;
            HasValue = true;
        }

    }
}
