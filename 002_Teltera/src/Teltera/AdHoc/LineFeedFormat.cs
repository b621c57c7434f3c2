/*
 * A format named "LineFeed" whose Visible is always false. It creates one LineFeedFormatter per
 * call.
 */
using System;

namespace Teltera.AdHoc
{
    [Serializable]
    internal class LineFeedFormat : BaseFormat
    {
        #region Public Properties

        public override string Name
        {
            get
            {
                // The name is a fixed literal, not a resource string like the names of the other
                // formats.
                return "LineFeed";
            }
        }

        public override bool Visible
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region Public Methods
        public override IFormatter[] CreateFormatters()
        {
            return new IFormatter[] { new LineFeedFormatter() };
        }
        #endregion
    }
}
