using System;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc
{
    /// <summary>
    /// This class used to get CSV report output in streaming mode
    /// Allows to save memory by closing source dataset early,
    ///  and generating reports without having big datasets
    /// </summary>
#pragma warning disable CS0618 // Type or member is obsolete
    [Serializable]
    [Obsolete]
    public class BulkCsvReportOuputGenerator : BulkCsvReportOutputGenerator
    {
    }
#pragma warning restore CS0618 // Type or member is obsolete
}
