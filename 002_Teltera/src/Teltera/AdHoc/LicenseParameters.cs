/*
 * Three license parameters with positional values: None is 0, Fusion 1, Dash 2.
 */
namespace Teltera.AdHoc
{
    public enum LicenseParameters
    {
        None,

        Fusion,
        
        Dash
    }
}
