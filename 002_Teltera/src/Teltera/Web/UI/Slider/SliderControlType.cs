/*
 * Two slider kinds: Single is 0 and Interval is 1.
 */
using System;

namespace Teltera.Web.UI.Slider
{
    public enum SliderControlType
    {
        Single, 
        Interval
    }
}
