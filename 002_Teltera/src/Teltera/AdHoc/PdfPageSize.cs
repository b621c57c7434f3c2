/*
 * Defines a fixed set of named page sizes as shared static instances, each holding a width and
 * height in inches; callers pick one by field, since the constructor is private.
 */
namespace Teltera.AdHoc
{
    public sealed class PdfPageSize
    {
        /// <summary>
        /// Each preset gives the shorter side as width, so all are portrait; A4, for example, is
        /// 8.27 by 11.69 inches, the 210 by 297 mm sheet.
        /// </summary>
        public static readonly PdfPageSize Letter = new PdfPageSize(8.5, 11.0);
        /// <summary>
        /// Ledger and Letter11x17 have the same 11 by 17 size but are separate objects, so a
        /// reference comparison tells them apart; Note and Letter are likewise two 8.5 by 11
        /// objects.
        /// </summary>
        public static readonly PdfPageSize Ledger = new PdfPageSize(11.0, 17.0);
        public static readonly PdfPageSize Letter11x17 = new PdfPageSize(11.0, 17.0);
        public static readonly PdfPageSize HalfLetter = new PdfPageSize(5.5, 8.5);
        public static readonly PdfPageSize Flsa = new PdfPageSize(8.5, 13.0);
        public static readonly PdfPageSize ArchA = new PdfPageSize(9.0, 12.0);
        public static readonly PdfPageSize ArchB = new PdfPageSize(12.0, 18.0);
        public static readonly PdfPageSize ArchC = new PdfPageSize(18.0, 24.0);
        public static readonly PdfPageSize ArchD = new PdfPageSize(24.0, 36.0);
        public static readonly PdfPageSize ArchE = new PdfPageSize(36.0, 48.0);
        /// <summary>
        /// The B entries follow the ISO B series, so B4 at 9.84 by 13.9 inches is 250 by 353 mm.
        /// </summary>
        public static readonly PdfPageSize B0 = new PdfPageSize(39.37, 55.67);
        public static readonly PdfPageSize B1 = new PdfPageSize(27.83, 39.37);
        public static readonly PdfPageSize B2 = new PdfPageSize(19.69, 27.83);
        public static readonly PdfPageSize B3 = new PdfPageSize(13.9, 19.69);
        public static readonly PdfPageSize B4 = new PdfPageSize(9.84, 13.9);
        public static readonly PdfPageSize B5 = new PdfPageSize(6.93, 9.84);
        public static readonly PdfPageSize Note = new PdfPageSize(8.5, 11.0);
        public static readonly PdfPageSize Legal = new PdfPageSize(8.5, 14.0);
        public static readonly PdfPageSize A0 = new PdfPageSize(33.11, 46.81);
        public static readonly PdfPageSize A1 = new PdfPageSize(23.39, 33.11);
        public static readonly PdfPageSize A2 = new PdfPageSize(16.54, 23.39);
        public static readonly PdfPageSize A3 = new PdfPageSize(11.69, 16.54);
        public static readonly PdfPageSize A4 = new PdfPageSize(8.27, 11.69);
        public static readonly PdfPageSize A5 = new PdfPageSize(5.83, 8.27);
        public static readonly PdfPageSize A6 = new PdfPageSize(4.13, 5.83);
        public static readonly PdfPageSize A7 = new PdfPageSize(2.91, 4.13);
        public static readonly PdfPageSize A8 = new PdfPageSize(2.05, 2.91);
        public static readonly PdfPageSize A9 = new PdfPageSize(1.46, 2.05);
        public static readonly PdfPageSize A10 = new PdfPageSize(1.02, 1.46);

        /// <summary>
        /// Private, so the fields above are the only instances, and the values are stored as given
        /// without checks.
        /// </summary>
        private PdfPageSize(double width, double height)
        {
            this.Width = width;
            this.Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }
    }
}
