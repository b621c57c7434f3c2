// ReSharper disable once CheckNamespace

namespace Teltera.Fusion
{
    /// <summary>
    /// Request kinds have explicit values from 1 to 19 with 5 unused, and Unknown is 66, the same
    /// as RequestFormat.Unknown.
    /// </summary>
    public enum RequestType
    {
        Schema = 1,
        Constraints = 2,
        DataSet = 3,
        Version = 4,
        ConnectionTest = 6,
        InvalidateClientSideCache = 7,
        Instance = 8,
        Database = 9,
        MinMaxDate = 10,
        FunctionMetadata = 11,
        FunctionSchemaAndName = 12,
        RealSql = 13,
        RawDataSet = 14,
        AllStoredProcedures = 15,
        SpParams = 16,
        SpColumns = 17,
        InvalidateClientSideDatasourcesInCache = 18,
        UseFourNodesNotation = 19,
        Unknown = 66
    }
}
