/*
 * Stores and reads configuration values named after the static properties of AdHocSettings, with
 * defaults and restrictions declared by the attributes defined here and found by reflection. A
 * read goes through a per-request cache, then the store chosen by the setting's scope, then a
 * default chain of edition, driver and version or license defaults, and a default it finds may be
 * written back. Writes clear the request cache and resolve the scope the same way reads do.
 * ScopeCollection keeps explicit scope overrides in the application and session caches, and these
 * win over attribute-derived scopes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Cryptography;
using System.Web.Hosting;
using System.Web.Configuration;
using System.Reflection;
using System.Globalization;
using System.Xml.Serialization;
using System.Linq;
using System.Web.UI.HtmlControls;
using Teltera.AdHoc.Toolkits;
using Teltera.AdHoc.Exceptions;
using System.Web.Script.Serialization;

namespace Teltera.AdHoc
{
    /// <summary>
    /// Read by Settings.GetDefaultScope. When an AdHocSettings property carries this attribute, its
    /// scope replaces Settings.DefaultScope for that setting, and only the first instance found is
    /// used.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ScopeAttribute : Attribute
    {
        private Scope scope;

        public Scope Scope
        {
            get { return scope; }
        }

        public ScopeAttribute(Scope scope)
        {
            this.scope = scope;
        }
    }

    /// <summary>
    /// Read by Settings.CheckSetEdition. The listed editions are the only ones allowed to set the
    /// property, and several attributes can be stacked to allow several editions. A property
    /// without this attribute can be set under any edition.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class PropertySetEditionAttribute : Attribute
    {
        private TelteraAdHocEdition edition;

        public TelteraAdHocEdition Edition
        {
            get { return edition; }
        }

        public PropertySetEditionAttribute(TelteraAdHocEdition edition)
        {
            this.edition = edition;
        }
    }

    /// <summary>
    /// Read by Settings.GetEditionDefaultValue, which returns the value of the first attribute
    /// whose edition equals the current license edition. This default is tried before driver and
    /// version defaults.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class EditionDefaultValueAttribute : Attribute
    {
        private TelteraAdHocEdition edition;
        private object value;

        public TelteraAdHocEdition Edition
        {
            get { return edition; }
        }

        public object Value
        {
            get { return value; }
        }

        public EditionDefaultValueAttribute(TelteraAdHocEdition edition, object value)
        {
            this.edition = edition;
            this.value = value;
        }
    }

    /// <summary>
    /// Read by Settings.GetDriverDefaultValue. Version is parsed with System.Version, so it must be
    /// a string such as 2.0 or 10.5.1. A malformed string throws when the attribute is checked
    /// against the active driver.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class DriverDefaultValueAttribute : Attribute
    {
        private Type driverType;
        private string version;
        private object value;
        
        public Type DriverType
        {
            get { return driverType; }
        }

        public string Version
        {
            get { return version; }
        }

        public object Value
        {
            get { return value; }
        }

        public DriverDefaultValueAttribute(Type driverType, string version, object value)
        {
            this.driverType = driverType;
            this.version = version;
            this.value = value;
        }
    }

    /// <summary>
    /// Read by Settings.IsSettingCanBeChanged, but only when the key version is positive. With
    /// VersionPeriod.greater the key version must be at least Version, and with any other period it
    /// must be at most Version; otherwise the setting is locked.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class SettingsUnchangedAttribute : Attribute
    {
        private VersionPeriod versionShouldBe;
        private float version;

        public VersionPeriod VersionShouldBe
        {
            get { return versionShouldBe; }
        }

        public float Version
        {
            get { return version; }
        }

        public SettingsUnchangedAttribute(VersionPeriod versionShouldBe, float version)
        {
            this.versionShouldBe = versionShouldBe;
            this.version = version;
        }
    }

    /// <summary>
    /// Read by Settings.GetSettingDefaultValue. A license-bound default beats a versioned one, and
    /// a versioned one beats the unversioned one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class SettingDefaultValueAttribute : Attribute
    {
        private readonly object _defaultValue;
        private readonly float _version;
        private readonly LicenseParameters _licParams;

        public object DefaultValue { get { return _defaultValue; } }
        public float Version { get { return _version; } }
        public LicenseParameters License { get { return _licParams; } }

        public SettingDefaultValueAttribute(object value)
        {
            _defaultValue = value;
            // -1 marks an unversioned default. KeyVersion uses the same sentinel when no key
            // version exists.
            _version = -1.0f;
            _licParams = LicenseParameters.None;
        }

        public SettingDefaultValueAttribute(float version, object value)
        {
            _defaultValue = value;
            _version = version;
            _licParams = LicenseParameters.None;
        }
        
        public SettingDefaultValueAttribute(LicenseParameters licParameters, object value)
        {
            _defaultValue = value;
            _version = -1.0f;
            _licParams = licParameters;
        }
    }

    /// <summary>
    /// Display metadata for a setting. The flag constructors derive Show and LikePassword from
    /// SettingFormatParametr bits.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class SettingsFormat : Attribute
    {
        private string category;
        private bool show;
        private bool likePassword;
        private string description;
        
        public string Category
        {
            get { return category; }
        }

        public bool Show
        {
            get { return show; }
        }

        public bool LikePassword
        {
            get { return likePassword; }
        }

        public string Description
        {
            get { return description; }
        }
        
        public SettingsFormat(string category)
        {
            this.category = category;
            this.show = true;
            this.likePassword = false;
            this.description = "";
        }
        
        public SettingsFormat(string category, SettingFormatParametr param)
        {
            this.category = category;
            // Show is false only when the Invisible bit is set. For example, passing Invisible |
            // Password gives Show false and LikePassword true.
            this.show = ((param & SettingFormatParametr.Invisible) != SettingFormatParametr.Invisible);
            this.likePassword = ((param & SettingFormatParametr.Password) == SettingFormatParametr.Password);
            this.description = "";
        }
        
        public SettingsFormat(string category, string description)
        {
            this.category = category;
            this.show = true;
            this.likePassword = false;
            this.description = description;
        }
        
        public SettingsFormat(string category, string description, SettingFormatParametr param)
        {
            this.category = category;
            this.show = ((param & SettingFormatParametr.Invisible) != SettingFormatParametr.Invisible);
            this.likePassword = ((param & SettingFormatParametr.Password) == SettingFormatParametr.Password);
            this.description = description;
        }
    }

    /// <summary>
    /// Setting names double as AdHocSettings property names: scope, defaults and change rules are
    /// all found by reflecting on the property with that name.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Joined to the setting name to form cookie names, so a setting Foo is mirrored in the
        /// cookie izscFoo.
        /// </summary>
        protected const string settingCookieNamePrefix = "izsc";
        protected const int settingCookieLifetimeHrs = 12309; //little bit more than 1 y
        /// <summary>
        /// Scope for any setting that has no ScopeAttribute and no SettingScope override. Changing
        /// it affects only settings whose scope is resolved afterwards, because resolved scopes are
        /// cached under scopeFor keys.
        /// </summary>
        protected static Scope defaultScopeProtected = Scope.Session;
        /// <summary>
        /// Explicit per-setting scope overrides, checked before any cached or attribute-derived
        /// scope.
        /// </summary>
        public static ScopeCollection SettingScope
        {
            get { return settingScope; }
        }
        private static ScopeCollection settingScope = new ScopeCollection();

        #region Settings Cache

        /// <summary>
        /// Keeps the dictionary in HttpContext.Items, so it lives for one request and is created on
        /// first use. Outside a request it returns null, and callers then skip caching.
        /// SetValueInternal2 clears it on every write, so a request never reads a cached value
        /// older than its own changes.
        /// </summary>
        private static Dictionary<string, object> GetRequestWideSettingsCache()
        {
            Dictionary<string, object> settingsCache = null;
            HttpContext context = HttpContext.Current;
            if (context != null)
            {
                IDictionary contextItemsDictionary = context.Items;
                if(contextItemsDictionary != null)
                {
                    settingsCache = (Dictionary<string, object>)contextItemsDictionary["utilityFcvCacheHt"];
                    if (settingsCache == null)
                    {
                        settingsCache = new Dictionary<string, object>();
                        contextItemsDictionary.Add("utilityFcvCacheHt", settingsCache);
                    }
                }
            }
            return settingsCache;
        }

        #endregion

        public static Scope DefaultScope
        {
            get{ return defaultScopeProtected; }
            set{ defaultScopeProtected = value; }
        }

        /// <summary>
        /// Looks the setting up as a static property of AdHocSettings, public or not. A name with
        /// no such property, or a property without ScopeAttribute, gets DefaultScope.
        /// </summary>
        private static Scope GetDefaultScope(string name)
        {
            Scope scope = DefaultScope;
            PropertyInfo propertyInfo = typeof(AdHocSettings).GetProperty(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
            if (propertyInfo != null)
            {
                object[] attributes = propertyInfo.GetCustomAttributes(typeof(ScopeAttribute), true);
                if (attributes.Length != 0)
                {
                    ScopeAttribute attribute = attributes[0] as ScopeAttribute;
                    if (attribute != null) { scope = attribute.Scope; }
                }
            }
            return scope;
        }

        /// <summary>
        /// Throws EditionException when the property lists allowed editions and the current license
        /// edition is not among them. Without a PropertySetEditionAttribute, every edition may set
        /// the setting.
        /// </summary>
        internal static void CheckSetEdition(string name)
        {
            PropertyInfo propertyInfo = typeof(AdHocSettings).GetProperty(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
            object[] attributes = propertyInfo.GetCustomAttributes(typeof(PropertySetEditionAttribute), true);
            if (attributes.Length != 0)
            {
                bool isAccessible = true;
                for (int i = 0; i < attributes.Length; i++)
                {
                    if (((PropertySetEditionAttribute)attributes[i]).Edition == License.Current.Edition)
                    {
                        isAccessible = false;
                        break;
                    }
                }
                if (isAccessible) { throw new EditionException(License.Current.Edition, name); }
            }
        }

        /// <summary>
        /// Returns null when no edition matches, which makes GetPropertyDefaultValue move on to
        /// driver defaults. A matching attribute whose value is null has the same effect.
        /// </summary>
        internal static object GetEditionDefaultValue(string name)
        {
            PropertyInfo propertyInfo = typeof(AdHocSettings).GetProperty(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
            if (propertyInfo != null)
            {
                object[] attributes = propertyInfo.GetCustomAttributes(typeof(EditionDefaultValueAttribute), true);
                if (attributes.Length != 0)
                {
                    EditionDefaultValueAttribute attribute;
                    for (int i = 0; i < attributes.Length; i++)
                    {
                        attribute = (EditionDefaultValueAttribute)attributes[i];
                        if (attribute.Edition == License.Current.Edition) { return attribute.Value; }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Only attributes naming the exact runtime type of the active driver count, not its base
        /// types. The value applies below the boundary version: with a boundary of 2.0, a driver at
        /// 1.5 or with no version gets it. A driver at 2.0 or later does not, and the loop moves to
        /// the next attribute.
        /// </summary>
        internal static object GetDriverDefaultValue(string name)
        {
            PropertyInfo propertyInfo = typeof(AdHocSettings).GetProperty(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
            if (propertyInfo != null)
            {
                object[] attributes = propertyInfo.GetCustomAttributes(typeof(DriverDefaultValueAttribute), true);
                if (attributes.Length != 0)
                {
                    DriverDefaultValueAttribute attribute;
                    for (int i = 0; i < attributes.Length; i++)
                    {
                        attribute = (DriverDefaultValueAttribute)attributes[i];
                        if (attribute.DriverType == AdHocContext.Driver.GetType())
                        {
                            Version driverBoundaryVersion = new Version(attribute.Version);
                            if (AdHocContext.Driver.Version == null || AdHocContext.Driver.Version < driverBoundaryVersion) { return attribute.Value; }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads AdHocSettings.MaxVersion on every access and maps 0 to -1, so "no key version"
        /// uses the same sentinel as unversioned defaults. The result is also stored in the
        /// keyVersion field.
        /// </summary>
        internal static float KeyVersion
        {
            get
            {
                keyVersion = AdHocSettings.MaxVersion;
                if (keyVersion == 0.0f) { keyVersion = -1.0f; }
                return keyVersion;
            }
        }

        /// <summary>
        /// Chooses among SettingDefaultValueAttribute entries in three tiers. A license-bound entry
        /// wins when its license part is allowed, and if several qualify the last one read wins.
        /// Otherwise the versioned entry with the highest version not above KeyVersion wins, and
        /// failing that the unversioned one. Example: entries A (no version), B at 1.0 and C at 2.0
        /// with key version 1.5 give B, because C is too new; with key version -1 they give A.
        /// </summary>
        internal static object GetSettingDefaultValue(string name)
        {
            PropertyInfo propertyInfo = typeof(AdHocSettings).GetProperty(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
            if (propertyInfo != null)
            {
                object[] attributes = propertyInfo.GetCustomAttributes(typeof(SettingDefaultValueAttribute), true);
                if (attributes.Length != 0)
                {
                    object value = null;
                    float keyVer = KeyVersion;
                    float ver = -1.0f;
                    object p = null;
                    object license = null;
                    for (int i = 0; i < attributes.Length; i++)
                    {
                        SettingDefaultValueAttribute attr = (SettingDefaultValueAttribute)attributes[i];
                        if (attr.License != LicenseParameters.None)
                        {
                            if (attr.License == LicenseParameters.Fusion && License.Current.FusionAllowed == true)
                            {
                                license = attr.DefaultValue;
                            }
                            if (attr.License == LicenseParameters.Dash && License.Current.DashboardAllowed == true)
                            {
                                license = attr.DefaultValue;
                            }

                        }
                        else
                        {
                            if (attr.Version == -1.0f) { value = attr.DefaultValue;}
                            else if (attr.Version <= keyVer)
                            {
                                // ver still at -1 means no versioned candidate has been found yet.
                                // Otherwise a newer eligible version replaces the current pick.
                                if (ver == -1.0f || ver < attr.Version)
                                {
                                    ver = attr.Version;
                                    p = attr.DefaultValue;
                                }
                            }
                        }
                    }
                    // ?? falls through on null, so a tier whose chosen value is null yields to the
                    // next tier.
                    return license ?? p ?? value;
                }
            }
            return null;
        }

        /// <summary>
        /// GetProperty(name) without binding flags finds only public properties, so a non-public
        /// setting is never locked here. Every SettingsUnchangedAttribute must pass. For example,
        /// greater with 3.0 and key version 2.5 returns false, and any other period with 3.0 and
        /// key version 3.5 also returns false.
        /// </summary>
        internal static bool IsSettingCanBeChanged(string name)
        {
            PropertyInfo propertyInfo = typeof(AdHocSettings).GetProperty(name);
            if (propertyInfo != null)
            {
                float keyVersion = KeyVersion;
                if (keyVersion > 0.0f)
                {
                    object[] attributes = propertyInfo.GetCustomAttributes(typeof(SettingsUnchangedAttribute), true);
                    if (attributes.Length != 0)
                    {
                        for (int i = 0; i < attributes.Length; i++)
                        {
                            SettingsUnchangedAttribute attr = (SettingsUnchangedAttribute)attributes[i];
                            if (attr.VersionShouldBe == VersionPeriod.greater)
                            {
                                if (keyVersion < attr.Version) { return false; }
                            }
                            else
                            {
                                if (keyVersion > attr.Version) { return false; }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// A locked setting throws only when a license key is present or the setting is
        /// SettingsLoaded. In any other case the write goes ahead.
        /// </summary>
        private static void CheckChangable(string name)
        {
            if (IsSettingCanBeChanged(name) == false)
            {
                if ((AdHocSettings.GetLicenseKey() != null) || (name == "SettingsLoaded"))
                {
                    throw new Exception(string.Format("\"{0}\" Setting Not Available", name));
                }
            }
        }

        /// <summary>
        /// GetValue already falls back to defaults, so a setting that has a default counts as
        /// existing and is not overwritten. The write goes through SetValueInternal, which skips
        /// the change check.
        /// </summary>
        internal static void SetValueIfNotExists(string name, object value)
        {
            object item = GetValue(name);
            if (item == null) { SetValueInternal(name, value); }
        }

        /// <summary>
        /// Stores the value through SetValue, change check included, then mirrors its serialized
        /// form in a cookie that expires settingCookieLifetimeHrs hours from now. If SetValue
        /// throws, no cookie is written.
        /// </summary>
        protected static object SetValueWithCookie<T>(string name, T value, Func<T, string> serializer = null)
        {
            if (serializer == null) { serializer = DefaultSerializer<T>; }
            object storedValue = SetValue(name, value);
            RequestToolkit.SetCookie(settingCookieNamePrefix + name, serializer(value), DateTime.Now.AddHours(settingCookieLifetimeHrs));
            return storedValue;
        }

        /// <summary>
        /// When a storage provider is available, the stored value is authoritative and the cookie
        /// is refreshed from it. Without one, the cookie is the only source: a null or empty cookie
        /// value gives the SettingDefaultValueAttribute default, skipping edition and driver
        /// defaults.
        /// </summary>
        protected static T GetCookieServedValue<T>(string settingName, Func<T, string> serializer = null, Func<string, T> deserializer = null)
        {
            if (serializer == null) { serializer = DefaultSerializer<T>; }
            if (deserializer == null) { deserializer = DefaultDeserializer<T>; }

            if (AdHocContext.Storage.ProviderAvailable)
            {
                T value = (T)GetValue(settingName);
                RequestToolkit.SetCookie(settingCookieNamePrefix + settingName, serializer(value), DateTime.Now.AddHours(settingCookieLifetimeHrs));
                return value;
            }
            else
            {
                string cookieValue = RequestToolkit.GetCookie(settingCookieNamePrefix + settingName);
                if (string.IsNullOrEmpty(cookieValue))
                {
                    return (T)GetSettingDefaultValue(settingName);
                }
                else
                {
                    return deserializer(cookieValue);
                }
            }
        }

        /// <summary>
        /// Formats with the invariant culture so values round-trip through DefaultDeserializer
        /// whatever the thread culture. For example, true becomes True, which bool.Parse accepts,
        /// and 1234 stays 1234 with no group separators.
        /// </summary>
        private static string DefaultSerializer<T>(T obj)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}", obj);
        }

        /// <summary>
        /// Supports only string, bool and Int32, and any other T throws, so settings of other types
        /// must pass their own deserializer. bool.Parse and Int32.Parse throw FormatException on
        /// text they cannot read.
        /// </summary>
        private static T DefaultDeserializer<T>(string str)
        {
            var targetType = typeof(T);
            object result;

            if (targetType == typeof(string))
            {
                result = str;
            }
            else if (targetType == typeof(bool))
            {
                result = bool.Parse(str);
            }
            else if (targetType == typeof(Int32))
            {
                result = Int32.Parse(str, CultureInfo.InvariantCulture);
            }
            else
            {
                throw new Exception("DefaultDeserializer routine doesn't support the provided type: " + targetType.FullName);
            }
            return (T)result;
        }

        
        /// <summary>
        /// Process-wide backing store for settings whose scope is Scope.StaticMemory, keyed by name
        /// plus suffix and shared by every session and request.
        /// </summary>
        private static Hashtable StaticMemoryItems = new Hashtable();
        
        /// <summary>
        /// Public entry point for writes. It runs the change check first, unlike SetValueInternal
        /// and the other internal writers.
        /// </summary>
        public static object SetValue(string name, object value)
        {
            CheckChangable(name);
            return SetValueInternal2(name, value);
        }

        /// <summary>
        /// Writes without CheckChangable and returns the value typed as T, so callers can assign
        /// and return in one step.
        /// </summary>
        internal static T SetValueInternal<T>(string name, T value)
        {
            SetValueInternal2(name, value);
            return value;
        }

        /// <summary>
        /// Resolves scope in the same order as GetValueInternal: an explicit SettingScope entry,
        /// then a cached scopeFor entry, then GetDefaultScope. A scope from GetDefaultScope is
        /// cached in the application cache and, unless StaticSharedStorage is active, the session
        /// cache. Both methods must keep this order so a value is read from the same store it was
        /// written to.
        /// </summary>
        private static object SetValueInternal2(string name, string suffix, object value)
        {
            //In case of setting value, clear settings cache for current context
            Dictionary<string, object> settingCache = GetRequestWideSettingsCache();
            if(settingCache != null)
            {
                settingCache.Clear();
            }
            Scope scope;
            if (SettingScope.Contains(name))
            {
                scope = SettingScope[name];
            }
            else
            {
                object item = Utility.FindCacheValue("scopeFor" + name);
                if (item == null)
                {
                    scope = GetDefaultScope(name);
                    AdHocCache.SetValue(Scope.Application, "scopeFor" + name, scope);
                    if (!StaticSharedStorage.Active)
                    {
                        AdHocCache.SetValue(Scope.Session, "scopeFor" + name, scope);
                    }
                }
                else
                {
                    scope = (Scope)item;
                }
            }
            if (scope == Scope.StaticMemory)
            {
                StaticMemoryItems[name + suffix] = value;
                return value;
            }

            // Every scope other than StaticMemory is handed to AdHocCache under the key name plus
            // suffix.
            AdHocCache.SetValue(scope, name + suffix, value);
            return value;
        }
        private static object SetValueInternal2(string name, object value)
        {
            return SetValueInternal2(name, "", value);
        }

        /// <summary>
        /// Method to get a named config value.
        /// First, check edition default value.
        /// Second, check driver default value.
        /// Third, check setting default value.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        internal static object GetPropertyDefaultValue(string propertyName)
        {
            // Each later stage runs only when the earlier one returned null, so a null default at
            // one stage cannot stop the next.
            object defaultValue = GetEditionDefaultValue(propertyName);
            if (defaultValue == null)
            {
                defaultValue = GetDriverDefaultValue(propertyName);
            }
            if (defaultValue == null)
            {
                defaultValue = GetSettingDefaultValue(propertyName);
            }

            return defaultValue;
        }
        /// <summary>
        /// A request-cache hit is returned even when the cached value is null, so a setting found
        /// empty once is not looked up again in that request. On a miss, the stored value is read,
        /// and if it is absent the default chain runs. The result, default included, is then cached
        /// for the rest of the request.
        /// </summary>
        public static object GetValue(string name)
        {
            Dictionary<string, object> settingCache = GetRequestWideSettingsCache();
            object res = null;
            object value = null;
            string licKey;
            object defaultValue;
            if (settingCache != null)
            {
                //Try to get value from settings cache
                if(settingCache.TryGetValue(name, out object requestValue))
                {
                    return requestValue;
                }
            }
            
            res = GetValueInternal(name);
            defaultValue = null;
            licKey = AdHocSettings.GetLicenseKey();
            if (res == null)
            {
                defaultValue = GetPropertyDefaultValue(name);
            }
            //store default value
            if (res == null && defaultValue != null)
            {
                res = defaultValue;
                // A found default is written back only when a license key exists, the value is not
                // an ICollection and its type is serializable.
                if (licKey != null && !(res is ICollection) && res.GetType().IsSerializable)
                {
                    // This write clears the request cache, which is why the result is added to the
                    // cache only afterwards. It also bypasses the change check.
                    SetValueInternal2(name, res);
                }
            }
            if (settingCache != null)
            {
                //Add key to cache
                settingCache[name] = res;
            }
            return res;
        }

        /// <summary>
        /// Shares its scope resolution with SetValueInternal2. A StaticMemory setting that was
        /// never written returns null, because a Hashtable indexer returns null for a missing key.
        /// </summary>
        private static object GetValueInternal(string name, string suffix)
        {
            Scope scope;
            if (SettingScope.Contains(name))
            {
                scope = SettingScope[name];
            }
            else
            {
                object item = Utility.FindCacheValue("scopeFor" + name);
                if (item == null)
                {
                    scope = GetDefaultScope(name);
                    AdHocCache.SetValue(Scope.Application, "scopeFor" + name, scope);
                    if (!StaticSharedStorage.Active)
                    {
                        AdHocCache.SetValue(Scope.Session, "scopeFor" + name, scope);
                    }
                }
                else
                {
                    scope = (Scope)item;
                }
            }
            if (scope == Scope.StaticMemory)
            {
                return StaticMemoryItems[name + suffix];
            }
            return AdHocCache.GetValue(scope, name + suffix);
        }
        internal static object GetValueInternal(string name)
        {
            return GetValueInternal(name, "");
        }
        /// <summary>
        /// If neither the store nor any default yields a value, the given default is stored without
        /// the change check and then returned. Later calls find it as a stored value.
        /// </summary>
        public static object GetValue(string name, object defaultValue)
        {
            object item = GetValue(name);
            if (item == null)
            {
                SetValueInternal2(name, defaultValue);
                return defaultValue;
            }
            return item;
        }

        /// <summary>
        /// Holds the last value computed by the KeyVersion getter.
        /// </summary>
        private static float keyVersion = -1.0f;
    }

    #region ScopeCollection

    /// <summary>
    /// Stores no entries in the base collection itself. Each scope goes to AdHocCache under the key
    /// plus "Scope", in both the application and session caches. These keys are separate from the
    /// scopeFor keys that Settings uses for scopes derived from attributes.
    /// </summary>
    public class ScopeCollection : System.Collections.Specialized.NameObjectCollectionBase
    {
        public ScopeCollection()
        {
        }

        public Scope this[string key]
        {
            // Unboxing to Scope throws when no entry exists, so callers must check Contains first,
            // as Settings does.
            get { return (Scope)Teltera.AdHoc.Utility.FindCacheValue(key + "Scope"); }
            set
            {
                AdHocCache.SetValue(Scope.Application, key + "Scope", value);
                AdHocCache.SetValue(Scope.Session, key + "Scope", value);
            }
        }

        public bool Contains(string key)
        {
            // True only when the cached value is a Scope, so a missing or differently typed entry
            // counts as absent.
            return Teltera.AdHoc.Utility.FindCacheValue(key + "Scope") is Scope;
        }

        public void Add(string key, Scope value)
        {
            AdHocCache.SetValue(Scope.Application, key + "Scope", value);
            AdHocCache.SetValue(Scope.Session, key + "Scope", value);
        }

        /// <summary>
        /// Removes the override from both caches. The setting then falls back to its cached or
        /// attribute-derived scope.
        /// </summary>
        public void Remove(string key)
        {
            AdHocCache.Remove(Scope.Application, key + "Scope");
            AdHocCache.Remove(Scope.Session, key + "Scope");
        }
    }

    #endregion
}
