/*
 * Holds four float page margins, set together by the constructor and each readable or changeable
 * on its own afterward; no unit is fixed here.
 */
namespace Teltera.AdHoc
{
    public sealed class PdfPageMargin
    {
        public PdfPageMargin(float top, float right, float bottom, float left)
        {
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
            this.Left = left;
        }

        public float Top { get; set; }

        public float Right { get; set; }

        public float Bottom { get; set; }

        public float Left { get; set; }
    }
}
