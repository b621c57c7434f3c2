/*
 * Settings kept for compatibility, each backed by its own key in the shared settings store, with
 * every setter logging the new value before storing it. The collection-valued getters seed an
 * empty collection into the store when the key holds nothing of the expected type. One setter also
 * writes a second setting, so the two stay in step. A nested internal subclass adds static flags
 * whose getters are fixed to false, whatever is stored.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace Teltera.AdHoc
{
    public partial class AdHocSettings : Settings
    {
        #region Obsolete parameters

        /// <summary>
        /// The Obsolete error flag is false, so code that uses this property still compiles, with a
        /// warning. The getter unboxes whatever is stored under the key, so the stored object must
        /// be a bool.
        /// </summary>
        [Obsolete("Setting Obsolete: Use DefaultSharingRights instead.", false)]
        [SettingDefaultValue(true)]
        public static bool ReportsSharedByDefault {
            get {
                return (bool) GetValue("ReportsSharedByDefault");
            }
            set {
                // The value is stored under its own key and then translated into
                // DefaultSharingRights: true becomes "Full Access" and false becomes "None".
                // Setting this property therefore overwrites any sharing rights chosen earlier
                // through DefaultSharingRights.
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ReportsSharedByDefault",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ReportsSharedByDefault", value);
                DefaultSharingRights = value ? "Full Access" : "None";
            }
        }

        /// <summary>
        /// There is no setter, so callers change the contents of the returned collection instead of
        /// replacing it.
        /// </summary>
        [Obsolete("Setting Obsolete: Use SchedulerOutputTypes instead.", false)]
        public static SchedulerOutputCollection SchedulerExports {
            get {
                var schedulerExports = GetValue("SchedulerExports") as SchedulerOutputCollection;
                // If the key holds nothing, or holds an object of another type (the as cast then
                // yields null), a new empty collection is stored with SetValueInternal before it
                // is returned. The next read then finds a collection in the store.
                if (schedulerExports == null) {
                    schedulerExports = new SchedulerOutputCollection();
                    SetValueInternal("SchedulerExports", schedulerExports);
                }
                return schedulerExports;
            }
        }

        /// <summary>
        /// The default of -1 comes from the attribute. The setter logs and stores the value without
        /// any range check, so any int is accepted.
        /// </summary>
        [Obsolete("This setting may cause unexpected truncation issues in the database query.", false)]
        [SettingsFormat("Database")]
        [SettingDefaultValue(-1)]
        public static int StoredProcedureStringLimit {
            get {
                return (int) GetValue("StoredProcedureStringLimit");
            }
            set {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "StoredProcedureStringLimit",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("StoredProcedureStringLimit", value);
            }
        }

        /// <summary>
        /// This property carries two default-value attributes, the second with an extra numeric
        /// argument and a true flag. The property itself only unboxes and stores a bool under its
        /// key.
        /// </summary>
        [Obsolete("As of 6.7.0.173 self joining is always allowed", false)]
        [SettingsFormat("Other")]
        [SettingDefaultValue(false)]
        [SettingDefaultValue(6.6f, true)]
        public static bool AllowSelfJoin {
            get {
                return (bool) GetValue("AllowSelfJoin");
            }
            set {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AllowSelfJoin",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("AllowSelfJoin", value);
            }
        }

        [Obsolete("Use TimeZones instead.", false)]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static Dictionary<string, double> AdditionalTimeZones {
            // The null-coalescing fallback stores a new empty dictionary and returns what
            // SetValueInternal gives back. A missing or wrongly typed stored value is therefore
            // replaced on the first read instead of surfacing as null from the lookup.
            get { return (GetValue("AdditionalTimeZones") as Dictionary<string, double>) ?? SetValueInternal("AdditionalTimeZones", new Dictionary<string, double>()); }
            set {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AdditionalTimeZones", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("AdditionalTimeZones", value);
            }
        }

        [Obsolete("Use TimeZones instead.", false)]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static List<double> HiddenTimeZones {
            // Uses the same lazy seeding as AdditionalTimeZones, here with an empty list of
            // doubles.
            get { return (GetValue("HiddenTimeZones") as List<double>) ?? SetValueInternal("HiddenTimeZones", new List<double>()); }
            set {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "HiddenTimeZones", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("HiddenTimeZones", value);
            }
        }

        #endregion
    }
    // ReSharper disable once InconsistentNaming
    internal class AdHocSettingsNew : AdHocSettings
    {
        /// <summary>
        /// Each flag in this subclass is a static getter with no setter that returns false. What is
        /// stored and what the attribute defaults say have no effect on the result. Each flag
        /// carries the same default-value attribute and the same seven edition attributes.
        /// </summary>
        [SettingDefaultValue(false)]
        [PropertySetEdition(TelteraAdHocEdition.Academic)]
        [PropertySetEdition(TelteraAdHocEdition.Developer)]
        [PropertySetEdition(TelteraAdHocEdition.Enterprise)]
        [PropertySetEdition(TelteraAdHocEdition.OEM)]
        [PropertySetEdition(TelteraAdHocEdition.Professional)]
        [PropertySetEdition(TelteraAdHocEdition.Standard)]
        [PropertySetEdition(TelteraAdHocEdition.Viewer)]
        public static bool ShowValueString {
            get {
                return false;
            }
        }

        [SettingDefaultValue(false)]
        [PropertySetEdition(TelteraAdHocEdition.Academic)]
        [PropertySetEdition(TelteraAdHocEdition.Developer)]
        [PropertySetEdition(TelteraAdHocEdition.Enterprise)]
        [PropertySetEdition(TelteraAdHocEdition.OEM)]
        [PropertySetEdition(TelteraAdHocEdition.Professional)]
        [PropertySetEdition(TelteraAdHocEdition.Standard)]
        [PropertySetEdition(TelteraAdHocEdition.Viewer)]
        public static bool ShowSubtotalTitle {
            get {
                return false;
            }
        }

        [SettingDefaultValue(false)]
        [PropertySetEdition(TelteraAdHocEdition.Academic)]
        [PropertySetEdition(TelteraAdHocEdition.Developer)]
        [PropertySetEdition(TelteraAdHocEdition.Enterprise)]
        [PropertySetEdition(TelteraAdHocEdition.OEM)]
        [PropertySetEdition(TelteraAdHocEdition.Professional)]
        [PropertySetEdition(TelteraAdHocEdition.Standard)]
        [PropertySetEdition(TelteraAdHocEdition.Viewer)]
        public static bool ChartValueString {
            get {
                return false;
            }
        }

        [SettingDefaultValue(false)]
        [PropertySetEdition(TelteraAdHocEdition.Academic)]
        [PropertySetEdition(TelteraAdHocEdition.Developer)]
        [PropertySetEdition(TelteraAdHocEdition.Enterprise)]
        [PropertySetEdition(TelteraAdHocEdition.OEM)]
        [PropertySetEdition(TelteraAdHocEdition.Professional)]
        [PropertySetEdition(TelteraAdHocEdition.Standard)]
        [PropertySetEdition(TelteraAdHocEdition.Viewer)]
        public static bool ShowBetweenDateCalendar {
            get {
                return false;
            }
        }

        [SettingDefaultValue(false)]
        [PropertySetEdition(TelteraAdHocEdition.Academic)]
        [PropertySetEdition(TelteraAdHocEdition.Developer)]
        [PropertySetEdition(TelteraAdHocEdition.Enterprise)]
        [PropertySetEdition(TelteraAdHocEdition.OEM)]
        [PropertySetEdition(TelteraAdHocEdition.Professional)]
        [PropertySetEdition(TelteraAdHocEdition.Standard)]
        [PropertySetEdition(TelteraAdHocEdition.Viewer)]
        public static bool ShowChartAdvancedFormat {
            get {
                return false;
            }
        }

        [SettingDefaultValue(false)]
        [PropertySetEdition(TelteraAdHocEdition.Academic)]
        [PropertySetEdition(TelteraAdHocEdition.Developer)]
        [PropertySetEdition(TelteraAdHocEdition.Enterprise)]
        [PropertySetEdition(TelteraAdHocEdition.OEM)]
        [PropertySetEdition(TelteraAdHocEdition.Professional)]
        [PropertySetEdition(TelteraAdHocEdition.Standard)]
        [PropertySetEdition(TelteraAdHocEdition.Viewer)]
        public static bool ShowMultipleVisibility {
            get {
                return false;
            }
        }

        [SettingDefaultValue(false)]
        [PropertySetEdition(TelteraAdHocEdition.Academic)]
        [PropertySetEdition(TelteraAdHocEdition.Developer)]
        [PropertySetEdition(TelteraAdHocEdition.Enterprise)]
        [PropertySetEdition(TelteraAdHocEdition.OEM)]
        [PropertySetEdition(TelteraAdHocEdition.Professional)]
        [PropertySetEdition(TelteraAdHocEdition.Standard)]
        [PropertySetEdition(TelteraAdHocEdition.Viewer)]
        public static bool ShowPivotCheckboxInSummary {
            get {
                // Like the flags above, this getter returns false in every edition listed on it.
                return false;
            }
        }
    }
}
