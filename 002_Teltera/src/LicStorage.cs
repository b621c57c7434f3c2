/*
 * Caches list-control items per path key. Keys and Lics are parallel lists, so Keys[i] names the
 * LicElement at Lics[i]. SetData flattens a ListItemCollection into that element's per-item lists,
 * and GetData turns them back into list items. Both find the key with the same linear,
 * case-sensitive scan.
 */
using System;
using System.Linq;
using System.Web;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Xml.Serialization;

[Serializable]
public class LicStorage
{
    public List<string> Keys = new List<string>();
    public List<LicElement> Lics = new List<LicElement>();

    /// <summary>
    /// Sets license data.
    /// </summary>
    public void SetData(string path, ListItemCollection lic)
    {
        LicElement le;
        // The value -1 means not found. After a full scan with no match, index equals Keys.Count,
        // which the next test also treats as not found. For example, Keys ["a","b"] with path "c"
        // leaves index 2, so a new pair is appended.
        int index = -1;

        // Search for the license
        if (Keys.Count() > 0)
        {
            index = 0;
            for ( ; index < Keys.Count(); index++)
            {
                if (Keys[index] == path)
                    break;
            }
        }

        // If the license is not found
        if (index < 0 || index >= Keys.Count())
        {
            Keys.Add(path);
            le = new LicElement();
            Lics.Add(le);
        }
        else
        {
            // An existing entry is replaced by a fresh element rather than cleared, so no items
            // from the previous save survive.
            le = new LicElement();
            Lics[index] = le;
        }

        // Save changes
        for (int i = 0; i < lic.Count; i++)
        {
            le.Names.Add(lic[i].Text);
            le.Values.Add(lic[i].Value);
            le.Enabled.Add(lic[i].Enabled);
            le.Selected.Add(lic[i].Selected);
            List<string> names = new List<string>();
            List<string> values = new List<string>();
            foreach (string key in lic[i].Attributes.Keys)
            {
                names.Add(key);
                values.Add(lic[i].Attributes[key]);
            }
            le.AttrNames.Add(names.ToArray());
            le.AttrValues.Add(values.ToArray());
        }
    }

    /// <summary>
    /// Gets license data.
    /// </summary>
    public ListItemCollection GetData(string path)
    {
        int index = -1;
        // Search for the license
        if (Keys.Count() > 0)
        {
            index = 0;
            for (; index < Keys.Count(); index++)
            {
                if (Keys[index] == path)
                    break;
            }
        }
        if (index < 0 || index >= Keys.Count())
            return null;

        // Create a list and set data
        ListItemCollection lic = new ListItemCollection();
        // Builds new ListItem objects on every call, reading index i from all six lists that
        // SetData filled together. Editing the result leaves the stored data unchanged.
        for (int i = 0; i < Lics[index].Names.Count; i++)
        {
            ListItem item = new ListItem(Lics[index].Names[i], Lics[index].Values[i]);
            item.Enabled = Lics[index].Enabled[i];
            item.Selected = Lics[index].Selected[i];
            for(int j = 0; j < Lics[index].AttrNames[i].Length; j ++)
            {
                item.Attributes.Add(Lics[index].AttrNames[i][j], Lics[index].AttrValues[i][j]);
            }
            lic.Add(item);
        }

        // Return data
        return lic;
    }
} 
