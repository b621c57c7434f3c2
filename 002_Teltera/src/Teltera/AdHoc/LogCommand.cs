/*
 * Internal enum of 52 log command kinds, numbered by position from None as 0 to
 * AddSettingSetterNote as 51, so adding a member anywhere but the end changes every value after
 * it.
 */
namespace Teltera.AdHoc
{
    internal enum LogCommand
    {
        /// <summary>
        /// None is 0, so it is also the value of any LogCommand field that was never assigned.
        /// </summary>
        None,
        AddNameValueCollection,
        AddStringArrayBaseDesc,
        AddReportInfoData,
        AddReportSetData,
        AddColumnListData,
        AddMethodCallNote,
        AddMethodExitNote,
        AddStringValue,
        AddBase64StringValue,
        AddStringValues,
        AddVariableBaseDesc,
        AddStringListBaseDesc,
        AddListBaseDesc,
        AddArrayBaseDesc,
        AddArrayBaseDescArray,
        /// <summary>
        /// AddIDbCommandData is 16 and AddIdbConnectionData is 38; the two are spelled with
        /// different casing.
        /// </summary>
        AddIDbCommandData,
        AddReportData,
        AddRowData,
        AddFilterData,
        AddFilterCollectionData,
        AddFilterListData,
        AddJoinedTableData,
        AddJoinedTableCollectionData,
        AddFieldData,
        AddFieldCollectionData,
        AddColumnData,
        AddColumnCollectionData,
        AddColumnArrayData,
        AddTableData,
        AddParamData,
        AddParamCollectionData,
        AddStoredProcedureData,
        AddStoredProcedureListData,
        /// <summary>
        /// The entries from AddFusionConnectionData through AddFusionTableData take the values 34
        /// to 42 and come in single, list and array forms.
        /// </summary>
        AddFusionConnectionData,
        AddFusionConnectionListData,
        AddDataSourceAssignationData,
        AddDataSourceAssignationListData,
        AddIdbConnectionData,
        AddFusionColumnData,
        AddFusionColumnArrayData,
        AddFusionColumnListData,
        AddFusionTableData,
        AddExtractedColumnData,
        AddExtractedColumnListData,
        AddExtractedTableData,
        AddExtractedTableListData,
        AddExtractedConstraintData,
        AddExtractedConstraintListData,
        AddDataSetNote,
        AddSimpleMessage,
        AddSettingSetterNote
    }
}
