/*
 * Nine visual group styles, from CommaDelimited as 0 to VGHierarchy as 8; each style with labels
 * follows directly after its plain form.
 */
namespace Teltera.AdHoc
{
    public enum VisualGroupStyle
    {
        CommaDelimited,
        CommaDelimitedWithLabels,
        LineDelimited,
        LineDelimitedWithLabels,
        FieldValue,
        MultiLevel,
        MultiLevelWithLabels,
        AnalysisGrid,
        VGHierarchy
    }
}
