/*
 * Holds three border widths, for the table outline, ordinary cells and header cells, set once
 * through the constructor.
 */
namespace Aras.Cmf.Publishing.Xps.Model.GlobalModel
{
    internal class Template
    {
        internal Template(double tableBorderWidth, double borderWidth, double headerBorderWidth)
        {
            this.TableBorderWidth = tableBorderWidth;
            this.BorderWidth = borderWidth;
            this.HeaderBorderWidth = headerBorderWidth;
        }

        internal double HeaderBorderWidth { get; private set; }

        internal double BorderWidth { get; private set; }

        internal double TableBorderWidth { get; private set; }
    }
}
