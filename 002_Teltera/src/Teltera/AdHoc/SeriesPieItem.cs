/*
 * Holds one pie-series slice: a label and its numeric value.
 */
namespace Teltera.AdHoc
{
    internal class SeriesPieItem
    {
        internal string Label { get; set; }

        internal double Value { get; set; }

        internal SeriesPieItem(string label, double value)
        {
            Label = label;
            Value = value;
        }
    }
}
