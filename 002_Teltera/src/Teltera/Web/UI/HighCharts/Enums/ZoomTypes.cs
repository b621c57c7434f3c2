/*
 * Three zoom types: X is 0, Y is 1, Xy is 2.
 */
namespace Teltera.Web.UI.HighCharts.Enums
{
    public enum ZoomTypes { X, Y, Xy }
}
