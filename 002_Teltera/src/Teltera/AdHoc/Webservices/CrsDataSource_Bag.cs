/*
 * Holds plain data for a report data source and its fields. Callers fill and read the public
 * fields directly. DbEntity carries a display name and a database name and orders entities by
 * display name. CrsField and CrsDatasource inherit that ordering, so arrays of either can be
 * sorted with the non-generic comparer. A data source keeps its fields in Columns.
 */
using System;
using Teltera.AdHoc.Database;

namespace Teltera.AdHoc.Webservices
{
    /// <exclude/>
    public class DbEntity : IComparable
    {
        public string FriendlyName;
        public string DbName;
        /// <summary>
        /// Orders by FriendlyName with null names first. Two null names, or a null name against a
        /// non-DbEntity, compare equal (0). A null name against a named entity gives -1. A named
        /// entity against null, a non-DbEntity or an unnamed entity gives 1. Otherwise the
        /// culture-sensitive string comparison decides.
        /// </summary>
        public int CompareTo(object obj)
        {
            DbEntity ent = obj as DbEntity;
            if (FriendlyName == null)
            {
                if (ent == null || ent.FriendlyName == null)
                    return 0;
            }

            if (FriendlyName == null)
                return -1;

            if (ent == null || ent.FriendlyName == null)
                return 1;

            return FriendlyName.CompareTo(ent.FriendlyName);
        }
    }

    /// <exclude/>
    public class CrsField : DbEntity
    {
        /// <summary>
        /// String fields start as empty, not null, so an unset value reads as an empty string.
        /// DataType starts as SqlType.Unknown.
        /// </summary>
        public string AggregateFunction = string.Empty;
        public string AliasInFilter = string.Empty;
        public string AliasTable = string.Empty;
        public string CalcDescription = string.Empty;
        public string CellHighlight = string.Empty;
        public string ColumnGroup = string.Empty;
        public string ColumnName = string.Empty;
        public string ColumnSql = string.Empty;
        public string Coefficient = string.Empty;
        public SqlType DataType = SqlType.Unknown;
        public string Definition = string.Empty;
        public string Description = string.Empty;
        public string DrillDownStyle = string.Empty;
        public string Expression = string.Empty;
        public string ExpressionType = string.Empty;
        public string FormatString = string.Empty;
        public string STFunction = string.Empty;
        public string GUID = string.Empty;
        public string GaugeColor = string.Empty;
        public string GaugeMax = string.Empty;
        public string GaugeMin = string.Empty;
        public string GaugeStyle = string.Empty;
        public string GaugeTargetEffect = string.Empty;
        public string GaugeTargetReport = string.Empty;
        public string LabelJustification = string.Empty;
        public string Operator = string.Empty;
        public string OrderType = string.Empty;
        public string SubtotalExpression = string.Empty;
        public string SubtotalTitle = string.Empty;
        public string TargetReport = string.Empty;
        public string TextHighlight = string.Empty;
        public string Url = string.Empty;
        public string ValueJustification = string.Empty;
        public string ValueRanges = string.Empty;
        public string ValueString = string.Empty;
        public string Width = string.Empty;

        public bool Bold;
        public bool GaugeValuesInCurrencyFormat;
        public bool Gradient;
        public bool GroupBy;
        public bool GroupByExpression;
        public bool Italic;
        public bool VG;
        public bool MultilineHeader;
        public bool PageBreak;
        public bool Separator;
        public bool ShouldBeFormatted;
        public bool Visible;
        public bool WidthSettedManually;
        public int Total;
        public bool Hidden;
        public bool DupFilter;
        public bool FilterHidden;

        /// <summary>
        /// Collection fields start as zero-length arrays, so an unset list enumerates as empty
        /// rather than throwing on null.
        /// </summary>
        public CrsField[] AdditionalFields = new CrsField[0];

        public string FilterOperator = string.Empty;
        public string[] FormatNames = new string[0];
        public string[] FormatValues = new string[0];
        public string[] FunctionNames = new string[0];
        public string[] STFunctionNames = new string[0];
        public string[] STFunctionValues = new string[0];
        public string[] FunctionValues = new string[0];
        public string[] FilterOperatorNames = new string[0];
        public string[] FilterOperatorValues = new string[0];
    }

    /// <exclude/>
    public class CrsDatasource : DbEntity
    {
        /// <summary>
        /// Columns has no initializer, so it stays null until a caller assigns it, unlike the
        /// arrays in CrsField.
        /// </summary>
        public CrsField[] Columns;
        public bool IsStoredProc;
        public string JoinAlias;
    }
}
