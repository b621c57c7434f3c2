/*
 * Pairs a double with a flag; a default instance has HasValue false.
 */
namespace Teltera.AdHoc
{
    internal struct RefDouble
    {
        public double Value;
        public bool HasValue;

        public RefDouble(double value)
        {
            Value = value;
            HasValue = true;
        }        
    }
}
