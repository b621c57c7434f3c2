/*
 * Turns an options object into a name-to-value dictionary that keeps only the settings that differ
 * from the subclass's Defaults. GetConfig walks the public fields by reflection and skips any
 * field whose value and default are both null. It recurses into fields that are themselves
 * OptionsBase, and it emits fields that have no Defaults entry unconditionally.
 */
namespace Teltera.Web.UI.HighCharts.Options {
    using Helpers;
    using System.Collections.Generic;

    /// <summary>
    /// Here we list options for charts which being inherited by child charts options
    /// </summary>
    public abstract class OptionsBase {
        /// <summary>
        /// Holding config for charts
        /// </summary>
        public Dictionary<string, object> GetConfig() {
            System.Reflection.FieldInfo[] info = this.GetType().GetFields();
            Dictionary<string, object> config =  new Dictionary<string, object>();
            for (int i = 0; i < info.Length; i++)
            {
                 System.Reflection.FieldInfo field = info[i];
                if (field.IsPublic)
                {
                    string fieldName = field.Name;
                    object fieldVal = field.GetValue(this);
                    // Defaults is read afresh on each access, and in the subclasses each read
                    // builds a new dictionary.
                    if (Defaults != null && Defaults.ContainsKey(fieldName)) {
                        object defaultVal = Defaults[fieldName];
                        if (defaultVal != null || fieldVal != null) {
                            // Nested options yield their own filtered config rather than the
                            // object itself.
                            if (fieldVal is OptionsBase) {
                                OptionsBase x = (OptionsBase) fieldVal;
                                if (!Utility.IsObjectsEquals(defaultVal, x)) {
                                    config.Add(fieldName, x.GetConfig());
                                }

                            } else if (!Utility.IsObjectsEquals(defaultVal, fieldVal)) {
                                config.Add(fieldName, fieldVal);
                            }
                        }
                    } else {
                        // This name has no Defaults entry, so the value is emitted even when null.
                        config.Add(fieldName, fieldVal);
                    }
                }
            }
            return config;
        }

        protected abstract Dictionary<string, object> Defaults { get; }
    }
}
