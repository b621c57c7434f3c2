namespace Rdl
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// RDL 2005 AccentSensitivity values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum AccentSensitivity {
        True,
        False,
        Auto
    }

    /// <summary>
    /// RDL 2005 CaseSensitivity values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum CaseSensitivity {
        True,
        False,
        Auto
    }

    /// <summary>
    /// RDL 2005 KanatypeSensitivity values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum KanatypeSensitivity {
        True,
        False,
        Auto
    }

    /// <summary>
    /// RDL 2005 WidthSensitivity values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum WidthSensitivity {
        True,
        False,
        Auto
    }

    /// <summary>
    /// RDL 2005 CellDataElementOutput values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum CellDataElementOutput {
        Output,
        NoOutput
    }

    /// <summary>
    /// RDL 2005 ChartElementOutput values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum ChartElementOutput {
        Output,
        NoOutput
    }

    /// <summary>
    /// RDL 2005 DataInstanceElementOutput values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum DataInstanceElementOutput {
        Output,
        NoOutput
    }

    /// <summary>
    /// RDL 2005 DetailDataElementOutput values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum DetailDataElementOutput {
        Output,
        NoOutput
    }

    /// <summary>
    /// RDL 2005 DataElementOutput values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum DataElementOutput {
        Auto,
        Output,
        NoOutput,
        ContentsOnly
    }

    /// <summary>
    /// RDL 2005 DataElementStyle values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum DataElementStyle {
        Auto,
        AttributeNormal,
        ElementNormal
    }

    /// <summary>
    /// RDL 2005 CommandType values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum CommandType {
        Text,
        StoredProcedure,
        TableDirect
    }

    /// <summary>
    /// RDL 2005 DataType values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum DataType {
        Boolean,
        DateTime,
        Integer,
        Float,
        String
    }

    /// <summary>
    /// RDL 2005 Direction values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum Direction {
        Ascending,
        Descending
    }

    /// <summary>
    /// RDL 2005 DrawingStyle values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum DrawingStyle {
        Cube,
        Cylinder
    }

    /// <summary>
    /// RDL 2005 Layout values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum Layout {
        Column,
        Row,
        Table
    }

    /// <summary>
    /// RDL 2005 LayoutDirection values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum LayoutDirection {
        LTR,
        RTL
    }

    /// <summary>
    /// RDL 2005 MajorTickMarks values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum MajorTickMarks {
        None,
        Inside,
        Outside,
        Cross
    }

    /// <summary>
    /// RDL 2005 MinorTickMarks values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum MinorTickMarks {
        None,
        Inside,
        Outside,
        Cross
    }

    /// <summary>
    /// RDL 2005 Operator values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum Operator {
        Equal,
        Like,
        NotEqual,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
        TopN,
        BottomN,
        TopPercent,
        BottomPercent,
        In,
        Between
    }

    /// <summary>
    /// RDL 2005 Palette values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum Palette {
        Default,
        EarthTones,
        Excel,
        GrayScale,
        Light,
        Pastel,
        SemiTransparent
    }

    /// <summary>
    /// RDL 2005 PlotType values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum PlotType {
        Auto,
        Line
    }

    /// <summary>
    /// One enumeration for every RDL element named Position: Subtotal (Before, After), DataLabel
    /// (Auto, Top ... BottomRight), Legend (TopLeft ... BottomRight) and Title (Near, Center, Far).
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum Position {
        Before,
        After,
        Auto,
        Top,
        TopLeft,
        TopCenter,
        TopRight,
        Left,
        LeftTop,
        LeftCenter,
        LeftBottom,
        Center,
        Right,
        RightTop,
        RightCenter,
        RightBottom,
        Bottom,
        BottomLeft,
        BottomCenter,
        BottomRight,
        Near,
        Far
    }

    /// <summary>
    /// RDL 2005 ProjectionMode values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum ProjectionMode {
        Perspective,
        Orthographic
    }

    /// <summary>
    /// RDL 2005 Shading values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum Shading {
        None,
        Simple,
        Real
    }

    /// <summary>
    /// RDL 2005 Sizing values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum Sizing {
        AutoSize,
        Fit,
        FitProportional,
        Clip
    }

    /// <summary>
    /// RDL 2005 Source values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum Source {
        External,
        Embedded,
        Database
    }

    /// <summary>
    /// RDL 2005 Subtype values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum Subtype {
        Plain,
        Stacked,
        PercentStacked,
        Smooth,
        Exploded,
        Line,
        SmoothLine,
        HighLowClose,
        OpenHighLowClose,
        Candlestick
    }

    /// <summary>
    /// Chart type. None is not an RDL value; it is the default of a new TypeCollection entry.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum Type {
        None,
        Column,
        Bar,
        Line,
        Pie,
        Scatter,
        Bubble,
        Area,
        Doughnut,
        Stock
    }

    /// <summary>
    /// RDL 2005 UsedInQuery values, written to XML by member name.
    /// </summary>
    [Serializable()]
    [XmlType(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public enum UsedInQuery {
        False,
        True,
        Auto
    }
}
