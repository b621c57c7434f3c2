/*
 * Holds four distinct integer constants, 0 through 3, naming chart fields.
 */
namespace Teltera.AdHoc
{
    static class ChartFields
    {
        public const int Label = 0;
        public const int Value = 1;
        public const int Separator = 2;
        public const int LineValue = 3;
    }
}
