/*
 * A serializable, hidden format named "DivisionByZero" whose only job is to produce one
 * DivisionByZerro formatter set up from ReplaceText. Its allowed type groups are set to a fresh,
 * empty collection.
 */
using System;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;

namespace AdHoc.Formats.Formats
{
    [Serializable]
    public class DivisionByZeroFormat : BaseFormat
    {
        public string ReplaceText;

        public override string Name
        {
            get
            {
                return "DivisionByZero";
            }
        }

        public override bool Visible
        {
            get
            {
                return false;
            }
        }

        public override IFormatter[] CreateFormatters()
        {
            // A null ReplaceText uses the formatter's parameterless constructor. An empty string
            // passes String.Empty explicitly, and any other text is passed through as is.
            if (ReplaceText == null)
            {
                return new IFormatter[] { new DivisionByZerro() };
            }
            if (String.IsNullOrEmpty(ReplaceText))
            {
                return new IFormatter[] { new DivisionByZerro(String.Empty) };
            }
            return new IFormatter[] { new DivisionByZerro(ReplaceText) };
        }

        public DivisionByZeroFormat()
            : base()
        {
            _allowedTypeGroups = new SqlTypeGroupCollection();
        }
    }
}
