namespace Teltera.AdHoc.Webservices
{
    using System;
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Xml.Schema;
    using System.Collections;
    using System.Collections.Generic;
    using Teltera.AdHoc.Toolkits;
    using Teltera.AdHoc.Database;

    //Don't mark this class as serializable - this will break autocomplete feature
    public class AutocompleteData : ResponseObject
    {
        public PartsForTypeGroup[] PartsForTypeGroups = null;

        public void Initialize()
        {
            var stgsForTypeGroup = new Dictionary<int, int>();
            stgsForTypeGroup.Add((int)SqlTypeGroup.String, (int)TypeGroup.Text);
            stgsForTypeGroup.Add((int)SqlTypeGroup.Date, (int)TypeGroup.Text);
            stgsForTypeGroup.Add((int)SqlTypeGroup.DateTime, (int)TypeGroup.Text);
            stgsForTypeGroup.Add((int)SqlTypeGroup.Numeric, (int)TypeGroup.Number);
            stgsForTypeGroup.Add((int)SqlTypeGroup.Real, (int)TypeGroup.Number);
            stgsForTypeGroup.Add((int)SqlTypeGroup.Money, (int)TypeGroup.Number);
            stgsForTypeGroup.Add((int)SqlTypeGroup.Boolean, (int)TypeGroup.Bit);
            stgsForTypeGroup.Add((int)SqlTypeGroup.Binary, (int)TypeGroup.Image);
            var groupsCount = 4;
            var datasourcesPartsDictionaryForTypeGroup = new Dictionary<int, Dictionary<string, List<string>>>();
            for (int i = 0; i < groupsCount; i++)
            {
                datasourcesPartsDictionaryForTypeGroup.Add(i, new Dictionary<string, List<string>>());
            }
            datasourcesPartsDictionaryForTypeGroup.Add(groupsCount, new Dictionary<string, List<string>>());
            var schemaInfos = AdHocContext.Driver.GetSchemaInfo(true, false);
            foreach (var schemaInfo in schemaInfos)
            {
                var ds = schemaInfo.Ds;
                foreach (var di in ds)
                {
                    var fs = di.Fs;
                    foreach (var fi in fs)
                    {
                        if (stgsForTypeGroup.ContainsKey(fi.Stg))
                        {
                            if (!datasourcesPartsDictionaryForTypeGroup[stgsForTypeGroup[fi.Stg]].ContainsKey(di.Id))
                            {
                                datasourcesPartsDictionaryForTypeGroup[stgsForTypeGroup[fi.Stg]].Add(di.Id, new List<string>());
                            }
                            datasourcesPartsDictionaryForTypeGroup[stgsForTypeGroup[fi.Stg]][di.Id].Add(fi.Id);
                            if (!datasourcesPartsDictionaryForTypeGroup[(int)TypeGroup.Any].ContainsKey(di.Id))
                            {
                                datasourcesPartsDictionaryForTypeGroup[(int)TypeGroup.Any].Add(di.Id, new List<string>());
                            }
                            datasourcesPartsDictionaryForTypeGroup[groupsCount][di.Id].Add(fi.Id);
                        }
                    }
                }
            }
            var usedGuiNames = new Hashtable();
            Dictionary<string, DatasourcePart> guiNames = new Dictionary<string, DatasourcePart>();
            PartsForTypeGroups = new PartsForTypeGroup[groupsCount + 1];
            for (int j = 0; j < groupsCount; j++)
            {
                PartsForTypeGroups[j] = new PartsForTypeGroup();
                PartsForTypeGroups[j].Parts = new DatasourcePart[datasourcesPartsDictionaryForTypeGroup[j].Count];
                var index = 0;
                foreach (var keyValuePair in datasourcesPartsDictionaryForTypeGroup[j])
                {
                    DatasourcePart datasourcePart = new DatasourcePart();
                    datasourcePart.Name = keyValuePair.Key;
                    datasourcePart.Fields = keyValuePair.Value.ToArray();
                    datasourcePart.GuiNames = new string[datasourcePart.Fields.Length];
                    datasourcePart.GuiNamesLower = new string[datasourcePart.Fields.Length];
                    for (int i = 0; i < datasourcePart.Fields.Length; i++)
                    {
                        var parts = datasourcePart.Fields[i].Split('.');
                        var newGuiName = StringToolkit.RemoveSubstrings(parts[parts.Length - 1], new string[] { "[", "]" });
                        var newGuiNameLower = newGuiName.ToLower();
                        if (usedGuiNames.ContainsKey(newGuiNameLower))
                        {
                            newGuiName = newGuiName + " (" + StringToolkit.RemoveSubstrings(parts[parts.Length - 2], new string[] { "[", "]" }) + ")";
                            newGuiNameLower = newGuiName.ToLower();
                        }

                        if (guiNames.ContainsKey(newGuiNameLower))
                        {
                            if (!usedGuiNames.ContainsKey(newGuiNameLower))
                            {
                                usedGuiNames.Add(newGuiNameLower, 0);
                            }

                            var partUsingGuiName = guiNames[newGuiNameLower];
                            var partUsingGuiNameIndex = -1;
                            for (int k = 0; k < partUsingGuiName.GuiNames.Length; k++)
                            {
                                if (partUsingGuiName.GuiNames[k] == newGuiName)
                                {
                                    partUsingGuiNameIndex = k;
                                    break;
                                }
                            }

                            if (partUsingGuiNameIndex >= 0)
                            {
                                var partUsingGuiNameParts = partUsingGuiName.Fields[partUsingGuiNameIndex].Split('.');
                                partUsingGuiName.GuiNames[partUsingGuiNameIndex] = partUsingGuiName.GuiNames[partUsingGuiNameIndex] + " (" + StringToolkit.RemoveSubstrings(partUsingGuiNameParts[partUsingGuiNameParts.Length - 2], new string[] { "[", "]" }) + ")";
                                partUsingGuiName.GuiNamesLower[partUsingGuiNameIndex] = partUsingGuiName.GuiNames[partUsingGuiNameIndex].ToLower();
                                guiNames.Remove(newGuiNameLower);
                                guiNames.Add(partUsingGuiName.GuiNamesLower[partUsingGuiNameIndex], partUsingGuiName);
                            }

                            newGuiName = newGuiName + " (" + StringToolkit.RemoveSubstrings(parts[parts.Length - 2], new string[] { "[", "]" }) + ")";
                            newGuiNameLower = newGuiName.ToLower();
                            if (guiNames.ContainsKey(newGuiNameLower) && parts.Length > 2)
                            {
                                newGuiName = StringToolkit.RemoveSubstrings(parts[parts.Length - 1], new string[] { "[", "]" }) + " (" + StringToolkit.RemoveSubstrings(parts[parts.Length - 3] + "." + parts[parts.Length - 2], new string[] { "[", "]" }) + ")";
                                newGuiNameLower = newGuiName.ToLower();
                            }
                        }

                        guiNames.Add(newGuiNameLower, datasourcePart);
                        datasourcePart.GuiNames[i] = newGuiName;
                        datasourcePart.GuiNamesLower[i] = newGuiNameLower;
                    }
                    PartsForTypeGroups[j].Parts[index] = datasourcePart;
                    index++;
                }
            }

            usedGuiNames = new Hashtable();
            guiNames = new Dictionary<string, DatasourcePart>();
            var anyTypeGroupIndex = groupsCount;
            PartsForTypeGroups[anyTypeGroupIndex] = new PartsForTypeGroup();
            PartsForTypeGroups[anyTypeGroupIndex].Parts = new DatasourcePart[datasourcesPartsDictionaryForTypeGroup[anyTypeGroupIndex].Count];
            var anyIndex = 0;
            foreach (var keyValuePair in datasourcesPartsDictionaryForTypeGroup[anyTypeGroupIndex])
            {
                DatasourcePart datasourcePart = new DatasourcePart();
                datasourcePart.Name = keyValuePair.Key;
                datasourcePart.Fields = keyValuePair.Value.ToArray();
                datasourcePart.GuiNames = new string[datasourcePart.Fields.Length];
                datasourcePart.GuiNamesLower = new string[datasourcePart.Fields.Length];
                for (int i = 0; i < datasourcePart.Fields.Length; i++)
                {
                    var parts = datasourcePart.Fields[i].Split('.');
                    var newGuiName = StringToolkit.RemoveSubstrings(parts[parts.Length - 1], new string[] { "[", "]" });
                    var newGuiNameLower = newGuiName.ToLower();
                    if (usedGuiNames.ContainsKey(newGuiNameLower))
                    {
                        newGuiName = newGuiName + " (" + StringToolkit.RemoveSubstrings(parts[parts.Length - 2], new string[] { "[", "]" }) + ")";
                        newGuiNameLower = newGuiName.ToLower();
                    }

                    if (guiNames.ContainsKey(newGuiNameLower))
                    {
                        if (!usedGuiNames.ContainsKey(newGuiNameLower))
                        {
                            usedGuiNames.Add(newGuiNameLower, 0);
                        }

                        var partUsingGuiName = guiNames[newGuiNameLower];
                        var partUsingGuiNameIndex = -1;
                        for (int k = 0; k < partUsingGuiName.GuiNames.Length; k++)
                        {
                            if (partUsingGuiName.GuiNames[k] == newGuiName)
                            {
                                partUsingGuiNameIndex = k;
                                break;
                            }
                        }

                        if (partUsingGuiNameIndex >= 0)
                        {
                            var partUsingGuiNameParts = partUsingGuiName.Fields[partUsingGuiNameIndex].Split('.');
                            partUsingGuiName.GuiNames[partUsingGuiNameIndex] = partUsingGuiName.GuiNames[partUsingGuiNameIndex] + " (" + StringToolkit.RemoveSubstrings(partUsingGuiNameParts[partUsingGuiNameParts.Length - 2], new string[] { "[", "]" }) + ")";
                            partUsingGuiName.GuiNamesLower[partUsingGuiNameIndex] = partUsingGuiName.GuiNames[partUsingGuiNameIndex].ToLower();
                            guiNames.Remove(newGuiNameLower);
                            guiNames.Add(partUsingGuiName.GuiNamesLower[partUsingGuiNameIndex], partUsingGuiName);
                        }

                        newGuiName = newGuiName + " (" + StringToolkit.RemoveSubstrings(parts[parts.Length - 2], new string[] { "[", "]" }) + ")";
                        newGuiNameLower = newGuiName.ToLower();
                        if (guiNames.ContainsKey(newGuiNameLower) && parts.Length > 2)
                        {
                            newGuiName = StringToolkit.RemoveSubstrings(parts[parts.Length - 1], new string[] { "[", "]" }) + " (" + StringToolkit.RemoveSubstrings(parts[parts.Length - 3] + "." + parts[parts.Length - 2], new string[] { "[", "]" }) + ")";
                            newGuiNameLower = newGuiName.ToLower();
                        }
                    }

                    guiNames.Add(newGuiNameLower, datasourcePart);
                    datasourcePart.GuiNames[i] = newGuiName;
                    datasourcePart.GuiNamesLower[i] = newGuiNameLower;
                }
                PartsForTypeGroups[anyTypeGroupIndex].Parts[anyIndex] = datasourcePart;
                anyIndex++;
            }
        }
    }
}
