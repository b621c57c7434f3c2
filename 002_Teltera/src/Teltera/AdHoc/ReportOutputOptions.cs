/*
 * Bit flags for report output; each named member other than None and Default sets its own single
 * bit, so options combine with | and are tested with &.
 */
using System;

// ReSharper disable once CheckNamespace
namespace Teltera.AdHoc
{
    [Flags]
    public enum ReportOutputOptions
    {
        None = 0x0,
        Graphics = 0x1,
        VisualGroups = 0x2,
        Html = 0x4,
        JavaScript = 0x8,
        Links = 0x10,
        EmbeddedReports = 0x20,
        IgnoreSafetyFormatter = 0x40,
        IgnoreDateTimeFormatter = 0x80,
        SplitPivotsIntoGroups = 0x100,
        CheckCustomFiltersBlocker = 0x200,
        ForceDateTimeFormatting = 0x400,
        Chart = 0x800,
        Visualization = 0x1000,
        Json = 0x2000,
        Chart2Picture = 0x4000,
        /// <summary>
        /// Default is Graphics | VisualGroups, value 3; it is not 0, so an unset field holds None
        /// rather than Default.
        /// </summary>
        Default =  (Graphics | VisualGroups)
    }
}
