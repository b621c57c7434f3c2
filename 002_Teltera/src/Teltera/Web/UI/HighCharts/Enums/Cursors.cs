/*
 * Nine cursor kinds, from Auto as 0 to Wait as 8; the trailing comma adds no member.
 */
using System;

namespace Teltera.Web.UI.HighCharts.Enums
{
    public enum Cursors
    {
        Auto, Crosshair, Default, Help, Move,
        Pointer, Progress, Text, Wait,
    }
}
