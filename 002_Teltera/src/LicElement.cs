using System;
using System.Web;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Xml.Serialization;

/// <summary>
/// Holds the stored items of one list as parallel lists. Entry i of Names, Values, Enabled,
/// Selected, AttrNames and AttrValues all describe the same item, so all six must always grow
/// together.
/// </summary>
[Serializable]
public class LicElement
{
    public List<string> Names = new List<string>();
    /// <summary>
    /// Get or sets the assigned value of the item.
    /// </summary>
    public List<string> Values = new List<string>();
    /// <summary>
    /// Gets or sets a value that indicates whether the list item is enabled.
    /// </summary>
    public List<bool> Enabled = new List<bool>();
    /// <summary>
    /// Gets or sets a value that indicates whether the list item is selected.
    /// </summary>
    public List<bool> Selected = new List<bool>();
    /// <summary>
    /// Attributes
    /// </summary>
    public List<string[]> AttrNames = new List<string[]>();
    /// <summary>
    /// Paired with AttrNames: AttrValues[i][j] is the value of attribute AttrNames[i][j], so both
    /// arrays for an item have the same length.
    /// </summary>
    public List<string[]> AttrValues = new List<string[]>();
    /// <summary>
    /// Constructor.
    /// </summary>
    public LicElement()
    {
    }
}
