/*
 * Turns a license key string into a License describing limits, features and expiry.
 * LicenseKey.Parse splits the pipe-separated fields, reads feature markers embedded in the company
 * field, and checks the key version and any server binding.
 * LicenseManager.InitializeLicensePrivate derives the expiry period, grace period, edition limits
 * and flags from that key into a License. LicenseManager.Current keeps the resulting manager in
 * static storage or the application or session cache, and License.Current reads through it. Expiry
 * values are recomputed on every read from the key's generation date and today's date.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;

namespace Teltera.AdHoc
{
    /// <summary>
    /// Describes product license information.
    /// </summary>
    [Serializable]
    internal class License
    {
        /// <summary>
        /// The parsed key; DaysToExpire uses its GenerationDate and UserCountModel reads straight
        /// from it, so it must be assigned before either is read.
        /// </summary>
        private LicenseKey _licenseKey;
        private bool _hidePoweredByLogo;
        private bool _localHostOnly;

        private bool _useCurrentUserNameProperty;

        /// <summary>
        /// Days the key stays valid after its generation date; -1 switches expiry off entirely,
        /// which is all CanExpire tests.
        /// </summary>
        private int _licenseKeyExpirePeriod;

        /// <summary>
        /// These three limits are copied from the key, except for the Academic edition, where
        /// InitializeLicensePrivate fixes them instead.
        /// </summary>
        private int _designersLimit;
        private int _viewersLimit;
        private int _processorsLimit;
        private float _licenseKeyVersion;
        private TelteraAdHocEdition _edition;
        private bool _isExpress;
        /// <summary>
        /// Backs IsTrial, which InitializeLicensePrivate sets to true whenever the company field
        /// yielded an expiry period.
        /// </summary>
        private bool _isTrila;

        private bool _dashboardAllowed;

        private bool _fusionAllowed;

        private bool _visionAllowed;

        private bool _formsAllowed;

        private bool _sqlAllowed;

        private int _maxFusionConnectionsAllowed;

        private bool _localizationsAllowed;

        private bool _mapsAllowed;

        /// <summary>
        /// Process-wide flag that InitializeLicensePrivate sets to true when a key carries the "
        /// +DEVBUILD" marker; the code here never sets it back to false.
        /// </summary>
        internal static bool DeveloperBuild;

        /// <summary>
        /// Property that changes method of values retrieving by user name
        /// </summary>
        public bool UseCurrentUserNameProperty
        {
            get { return _useCurrentUserNameProperty; }
            internal set { _useCurrentUserNameProperty = value; }
        }

        /// <summary>
        /// Indicates whether current edition of product is Express.
        /// </summary>
        public bool IsExpress
        {
            get { return _isExpress; }
            internal set { _isExpress = value; }
        }

        public bool IsTrial
        {
            get { return _isTrila; }
            internal set { _isTrila = value; }
        }

        /// <summary>
        /// Gets product edition type.
        /// </summary>
        public TelteraAdHocEdition Edition
        {
            get { return _edition; }
            internal set { _edition = value; }
        }

        /// <summary>
        /// Gets license key version.
        /// </summary>
        public float LicenseKeyVersion
        {
            get { return _licenseKeyVersion; }
            internal set { _licenseKeyVersion = value; }
        }

        /// <summary>
        /// Gets users count model of the liscense.
        /// </summary>
        public UsersCountModel UserCountModel
        {
            get
            {
                // Reads through to the key, so this throws if LicenseKey has not been assigned.
                return _licenseKey.UserCountModel;
            }
        }

        /// <summary>
        /// Gets a limit of viewers available with this license.
        /// -1 means unlimited number.
        /// </summary>
        public int ViewersLimit
        {
            get { return _viewersLimit; }
            internal set { _viewersLimit = value; }
        }

        /// <summary>
        /// Gets a limit of designers available with this license.
        /// -1 means unlimited number.
        /// </summary>
        public int DesignersLimit
        {
            get { return _designersLimit; }
            internal set { _designersLimit = value; }
        }

        /// <summary>
        /// Gets number of days for license key to expire.
        /// -1 means unlimited.
        /// </summary>
        public int LicenseKeyExpirePeriod
        {
            get { return _licenseKeyExpirePeriod; }
            internal set { _licenseKeyExpirePeriod = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the license key is expired.
        /// </summary>
        public bool Expired
        {
            get
            {
                // Example: a 90-day key generated 95 days ago gives DaysToExpire -5, so Expired is
                // true.
                return CanExpire && DaysToExpire < 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the license key is completely expired,
        /// including grace period.
        /// </summary>
        public bool FullyExpired
        {
            get
            {
                // With a 30-day grace period, that same key gives DaysToTotalExpire 25, so it is
                // expired but not yet fully expired.
                return CanExpire && DaysToTotalExpire < 0;
            }
        }

        public bool CanExpire
        {
            // Only the sentinel -1 means no expiry; a period of zero or more can expire.
            get { return _licenseKeyExpirePeriod != -1; }
        }

        /// <summary>
        /// Gets a value indicating how many days left till the license key expired.
        /// -1 means unlimited.
        /// </summary>
        public int DaysToExpire
        {
            get
            {
                if (_licenseKeyExpirePeriod == -1)
                {
                    return -1;
                }
                else
                {
                    // Whole days between today's local date and the key's generation date; a key
                    // generated today gives 0, so the full period remains.
                    var usedDays = (DateTime.Today - _licenseKey.GenerationDate).Days;
                    return _licenseKeyExpirePeriod - usedDays;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating how many days left till the license key expired and grace period passed.
        /// -1 means unlimited.
        /// </summary>
        public int DaysToTotalExpire
        {
            get
            {
                // Without a grace period, the total deadline is the same as the plain expiry
                // deadline.
                if (ExpiredLicenseKeyUsagePeriod == -1)
                {
                    return DaysToExpire;
                }
                
                if (_licenseKeyExpirePeriod == -1)
                {
                    // Never expires
                    return -1;
                }
                else
                {
                    // Example: a 90-day period with 100 days used gives -10, plus a 30-day grace
                    // period gives 20 days left.
                    return DaysToExpire + ExpiredLicenseKeyUsagePeriod;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating that the license is localhost only.
        /// </summary>
        public bool LocalHostOnly
        {
            get { return _localHostOnly; }
            internal set { _localHostOnly = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the logo should be hidden
        /// </summary>
        public bool HidePoweredByLogo
        {
            get { return _hidePoweredByLogo; }
            internal set { _hidePoweredByLogo = value; }
        }

        /// <summary>
        /// Gets a number of processors that the license is valid for.
        /// -1 means unlimited number.
        /// </summary>
        public int ProcessorsLimit
        {
            get { return _processorsLimit; }
            internal set { _processorsLimit = value; }
        }

        public LicenseKey LicenseKey
        {
            get { return _licenseKey; }
            internal set { _licenseKey = value; }
        }

        public static License Current
        {
            // Goes through LicenseManager.Current, which may parse the key and build and cache a
            // manager on first use.
            get { return LicenseManager.Current.License; }
        }

        /// <summary>
        /// Grace days allowed after expiry; -1, the default and the value for Enterprise keys,
        /// means there is no grace period.
        /// </summary>
        private int _expiredLicenseKeyUsagePeriod = -1;

        public int ExpiredLicenseKeyUsagePeriod
        {
            get { return _expiredLicenseKeyUsagePeriod; }
            internal set { _expiredLicenseKeyUsagePeriod = value; }
        }

        public bool LocalizationsAllowed
        {
            get { return _localizationsAllowed; }
            internal set { _localizationsAllowed = value; }
        }

        public bool DashboardAllowed
        {
            get { return _dashboardAllowed; }
            internal set { _dashboardAllowed = value; }
        }

        public bool FusionAllowed
        {
            get { return _fusionAllowed; }
            internal set { _fusionAllowed = value; }
        }

        public bool VisionAllowed
        {
            get { return _visionAllowed; }
            internal set { _visionAllowed = value; }
        }

        public bool FormsAllowed
        {
            get { return _formsAllowed; }
            internal set { _formsAllowed = value; }
        }

        public bool SqlAllowed
        {
            get { return _sqlAllowed; }
            internal set { _sqlAllowed = value; }
        }

        public int MaxFusionConnectionsAllowed
        {
            get { return _maxFusionConnectionsAllowed; }
            internal set { _maxFusionConnectionsAllowed = value; }
        }

        public bool MapsAllowed
        {
            get { return _mapsAllowed; }
            internal set { _mapsAllowed = value; }
        }
    }

    /// <summary>
    /// Represents an internal class that contains information about a license key.
    /// </summary>
    [Serializable]
    internal class LicenseKey
    {
        private int _designersLimit;
        private int _viewersLimit;
        private int _processorsLimit;
        private DateTime _generationDate;
        private string _companyName;
        private float _licenseKeyVersion;
        private TelteraAdHocEdition _hocEdition;
        private UsersCountModel _userCountModel;

        /// <summary>
        /// Gets count model of the liscense.
        /// </summary>
        public UsersCountModel UserCountModel
        {
            get { return _userCountModel; }
            private set { _userCountModel = value; }
        }

        public TelteraAdHocEdition Edition
        {
            get { return _hocEdition; }
            internal set { _hocEdition = value; }
        }

        /// <summary>
        /// Gets license key version.
        /// </summary>
        public float LicenseKeyVersion
        {
            get { return _licenseKeyVersion; }
            internal set { _licenseKeyVersion = value; }
        }

        public string CompanyName
        {
            get { return _companyName; }
            internal set { _companyName = value; }
        }

        public DateTime GenerationDate
        {
            get { return _generationDate; }
            internal set { _generationDate = value; }
        }

        public int ProcessorsLimit
        {
            get { return _processorsLimit; }
            internal set { _processorsLimit = value; }
        }

        public int ViewerLimit
        {
            get { return _viewersLimit; }
            internal set { _viewersLimit = value; }
        }

        public int DesignersLimit
        {
            get { return _designersLimit; }
            internal set { _designersLimit = value; }
        }

        private bool _dashboard;

        public bool Dashboard 
       {
            get { return _dashboard; }
            private set { _dashboard = value; }
        }

        private bool _devBuild;

        internal bool DevBuild
        {
            get { return _devBuild; }
            private set { _devBuild = value; }
        }

        private bool _fusion;

        public bool Fusion
        {
            get { return _fusion; }
            private set { _fusion = value; }
        }

        private bool _vision;

        public bool Vision
        {
            get { return _vision; }
            private set { _vision = value; }
        }

        /// <summary>
        /// Always true, whatever the key contains.
        /// </summary>
        public bool HtmlCharts
        {
            get { return true; }
        }

        private bool _forms;

        public bool Forms
        {
            get { return _forms; }
            private set { _forms = value; }
        }

        private bool _sql;

        public bool Sql
        {
            get { return _sql; }
            private set { _sql = value; }
        }

        private int _maxFusionConnections;

        public int MaxFusionConnections
        {
            get { return _maxFusionConnections; }
            private set { _maxFusionConnections = value; }
        }

        private bool _localizations;

        public bool Localizations
        {
            // True whenever no license key is configured; otherwise it is the " +LANG" flag read
            // by Parse.
            get { return (string.IsNullOrEmpty(AdHocSettings.GetLicenseKey())) ||
             _localizations; }
            private set { _localizations = value; }
        }

        private string _serverName;

        public string ServerName
        {
            get { return _serverName; }
            private set { _serverName = value; }
        }

        private bool _maps;

        public bool Maps
        {
            get { return _maps; }
            private set { _maps = value; }
        }

        private bool _oldKey;

        /// <summary>
        /// True when the key was generated more than 366 days before the assembly's link time; only
        /// Parse sets it.
        /// </summary>
        public bool OldKey
        {
            get { return _oldKey; }
        }

        private bool _oldDll;

        public bool OldDll
        {
            get { return _oldDll; }
        }

        /// <summary>
        /// Any exception from Parse, including the version and server checks, yields false with a
        /// null key.
        /// </summary>
        internal static bool TryParse(string s, out LicenseKey licenseKey)
        {
            licenseKey = null;
            
            try
            {
                licenseKey = Parse(s);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        internal static DateTime RetrieveLinkerTimestamp() 
        {
            // Reads the file of the assembly that calls this method; only the first 2048 bytes are
            // loaded.
            string filePath = System.Reflection.Assembly.GetCallingAssembly().Location;
            byte[] b = new byte[2048];
            Stream s = null;
            
            try
            {
                s = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                s.Read(b, 0, 2048);
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
            }

            // In the PE format, offset 60 holds the position of the PE header, and the link
            // timestamp sits 8 bytes past it as seconds since 1970 UTC; the header must lie within
            // the bytes read.
            int i = BitConverter.ToInt32(b, 60);
            int secondsSince1970 = BitConverter.ToInt32(b, i + 8);
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);
            dt = dt.AddSeconds(secondsSince1970);
            // Converts to local time by adding only the whole-hour part of the current UTC offset.
            dt = dt.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(dt).Hours);
            return dt;
        }

        internal static LicenseKey Parse(string s) 
        {
            // Rejects a null or empty key, or placeholder text starting with "INSERT", before any
            // regex work.
            if (string.IsNullOrEmpty(s) || s.StartsWith("INSERT"))
            {
                throw new ArgumentNullException("License key is not of the correct format");
            }

            LicenseKey licenseKey = new LicenseKey();
            // Eight pipe-separated fields: company, edition, key version, generation date,
            // processor, designer and viewer limits, and user count code. The lazy groups keep '|'
            // out of every field, and the last field must be followed by '|' or a literal '$',
            // because '$' inside brackets is not an anchor.
            var licensePatter = @"(?'company'.*?)\|(?'edition'.*?)\|(?'keyVersion'.*?)\|(?'generationDate'.*?)\|(?'processorLicenses'.*?)\|(?'designerLicenses'.*?)\|" +
                @"(?'viewerLicenses'.*?)\|(?'concurencyModel'.*?)[\|$]";

            Match match = Regex.Match(s, licensePatter);
            if (!match.Success)
            {
                throw new FormatException("License key is not of the correct format");
            }

            try
            {
                licenseKey.CompanyName = match.Groups["company"].Value;
                // The edition name is matched case-insensitively; an unknown name throws and is
                // rewrapped as a FormatException below.
                licenseKey.Edition = (TelteraAdHocEdition)Enum.Parse(typeof(TelteraAdHocEdition), match.Groups["edition"].Value, true);
                string licenseKeyVersionValue = match.Groups["keyVersion"].Value;
                // Both '.' and ',' become the current culture's decimal separator, so "6.5" and
                // "6,5" parse the same under any culture.
                licenseKeyVersionValue = licenseKeyVersionValue.Replace(".", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator)
                    .Replace(",", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                licenseKey.LicenseKeyVersion = float.Parse(licenseKeyVersionValue);

                // Keys below version 6 are rejected; the catch below turns this into a
                // FormatException that keeps this message in its inner exception.
                if (licenseKey._licenseKeyVersion < 6)
                {
                    throw new Exception("License key is for an older version.  Please use key of version 6 or higher");
                }

                // Accepts month/day/year with a one- or two-digit month and day and a two- or
                // four-digit year, read with US culture and surrounding whitespace allowed.
                licenseKey.GenerationDate = DateTime.ParseExact(match.Groups["generationDate"].Value, 
                    new[]
                    {
                        "MM\\/dd\\/yy",
                        "MM\\/dd\\/yyyy",
                        "M\\/dd\\/yyyy",
                        "M\\/dd\\/yy",
                        "MM\\/d\\/yyyy",
                        "MM\\/d\\/yy",
                        "M\\/d\\/yyyy",
                        "M\\/d\\/yy"
                    }, new CultureInfo("en-US"), DateTimeStyles.AllowWhiteSpaces);
                // A value of -1 in these fields is the unlimited value used throughout License.
                licenseKey.ProcessorsLimit = int.Parse(match.Groups["processorLicenses"].Value);
                licenseKey.DesignersLimit = int.Parse(match.Groups["designerLicenses"].Value);
                licenseKey.ViewerLimit = int.Parse(match.Groups["viewerLicenses"].Value);
                // C, D, M and W map to the four models; any other code leaves UserCountModel at
                // the enum's default value.
                switch (match.Groups["concurencyModel"].Value)
                {
                    case "C":
                        licenseKey.UserCountModel = UsersCountModel.Concurrent;
                        break;
                    case "D":
                        licenseKey.UserCountModel = UsersCountModel.Daily;
                        break;
                    case "M":
                        licenseKey.UserCountModel = UsersCountModel.Monthly;
                        break;
                    case "W":
                        licenseKey.UserCountModel = UsersCountModel.Weekly;
                        break;
                    default:
                        break;
                }

                // Feature markers are substrings of the company field, each preceded by a space;
                // for example "X +DASH +SQL" turns on Dashboard and Sql, and CompanyName keeps the
                // markers.
                licenseKey.Dashboard = match.Groups["company"].Value.Contains(" +DASH");
                licenseKey.DevBuild = match.Groups["company"].Value.Contains(" +DEVBUILD");
                licenseKey.Fusion = match.Groups["company"].Value.Contains(" +FUSION");
                licenseKey.Vision = match.Groups["company"].Value.Contains(" +VISION");
                licenseKey.Forms = match.Groups["company"].Value.Contains(" +FORMS");
                licenseKey.Sql = match.Groups["company"].Value.Contains(" +SQL");
                if (licenseKey.Fusion)
                {
                    string companyName = match.Groups["company"].Value;
                    // 8 is the length of " +FUSION"; the digits right after it give the connection
                    // limit, so " +FUSION25" gives "25". With no digits, an empty string goes to
                    // Utility.GetInt together with 1024.
                    int index = companyName.IndexOf(" +FUSION") + 8;
                    string number = string.Empty;
                    while (index < companyName.Length && char.IsDigit(companyName[index]))
                    {
                        number += companyName[index];
                        ++index;
                    }

                    int fusionLicensesLimit = Utility.GetInt(number, 1024);
                    licenseKey.MaxFusionConnections = fusionLicensesLimit;
                }
                licenseKey.Localizations = match.Groups["company"].Value.Contains(" +LANG");
                licenseKey.Maps = match.Groups["company"].Value.Contains(" +MAPS");
                licenseKey.ServerName = string.Empty;
                // "server=" is found case-insensitively, and the name runs to the first space or
                // '+'; for example "X server=host1 +SQL" gives "host1".
                if (licenseKey.CompanyName.ToLowerInvariant().Contains("server="))
                {
                    int serverStart = licenseKey.CompanyName.ToLowerInvariant().IndexOf("server=") + 7;
                    licenseKey.ServerName = licenseKey.CompanyName.Substring(serverStart);
                    int spaceStart = licenseKey.ServerName.IndexOfAny(new[] {' ', '+'});
                    if (spaceStart > 0)
                    {
                        licenseKey.ServerName = licenseKey.ServerName.Substring(0, spaceStart);
                    }

                    licenseKey.ServerName = licenseKey.ServerName.Trim();
                }
            }
            catch (Exception ex)
            {
                // Any failure inside the block becomes one FormatException, with the cause kept as
                // its inner exception.
                throw new FormatException("License key is not of the correct format", ex);
            }

            // The link-time read and the server check run outside the try, so their exceptions
            // reach the caller unwrapped.
            DateTime now = RetrieveLinkerTimestamp();
            // Adds an hour when the link time falls within daylight saving time for its year.
            if (TimeZone.IsDaylightSavingTime(now, TimeZone.CurrentTimeZone.GetDaylightChanges(now.Year)))
            {
                now = now.AddHours(1);
            }

            TimeSpan t = now.Subtract(licenseKey.GenerationDate);

            licenseKey._oldKey = t.TotalDays > 366;
            if (!string.IsNullOrEmpty(licenseKey.ServerName))
            {
                string currentMachineName;
                try
                {
                    // If the machine name cannot be read, an empty string is used, so only the
                    // Windows product ID can still match.
                    currentMachineName = Environment.MachineName;
                }
                catch
                {
                    currentMachineName = "";
                }

                // The bound name is compared case-insensitively with both the Windows product ID
                // and the machine name; a key bound to any other machine throws.
                bool isValid = licenseKey.ServerName.ToLowerInvariant() == Utility.GetWindowsProductID().ToLowerInvariant()
                    || licenseKey.ServerName.ToLowerInvariant() == currentMachineName.ToLowerInvariant();
                if (!isValid)
                {
                    throw new Exception("This license key can only be used on " + licenseKey.ServerName + 
                        ". Please apply the appropriate license key to this machine" +
                        " or contact administrator to get a new key.");
                }
            }

            return licenseKey;
        }
    }

    /// <summary>
    /// Provides functionality for managing license key.
    /// </summary>
    [Serializable]
    internal class LicenseManager
    {
        /// <summary>
        /// Cached processor count; -1 means it has not been read yet.
        /// </summary>
        private static int _numberOfProcessors = -1;
        /// <summary>
        /// Cached assembly version, computed as Major + Minor/10; 0 means it has not been computed
        /// yet.
        /// </summary>
        private static float _assemblyVersion = 0;
        private readonly License _license;
        
        /// <summary>
        /// Cache key under which the manager is stored in application or session scope.
        /// </summary>
        private const string LicenseKeyManagerKey = "LicenseManager";

        /// <summary>
        /// Decides whether a user's last request falls outside the current counting window of the
        /// license's user count model. Concurrent users expire after 90 minutes, daily users on a
        /// new calendar day, monthly users on a new month, weekly users after 7 days, and any other
        /// model always expires.
        /// </summary>
        internal static bool UserInfoExpired(UserInfo userInfo)
        {
            DateTime userTime = userInfo.LastRequestTime;
            DateTime now = DateTime.Now;
            switch (Current.License.UserCountModel)
            {
                case UsersCountModel.Concurrent:
                    return !(now - userTime < TimeSpan.FromMinutes(90));
                case UsersCountModel.Daily:
                    // The year is compared as well, so the same day of the year in a different
                    // year still counts as expired.
                    return now.Year != userTime.Year || !(now.DayOfYear == userTime.DayOfYear);
                case UsersCountModel.Monthly:
                    return now.Year != userTime.Year || !(now.Month == userTime.Month);
                case UsersCountModel.Weekly:
                    return !(now - userTime < TimeSpan.FromDays(7));
                default:
                    return true;
            }
        }

        /// <summary>
        /// Gets number of processors.
        /// </summary>
        internal static int GetNumberOfProcessors()
        {
            // Read once and then kept for the lifetime of the process.
            if (_numberOfProcessors < 0)
            {
                //  get number of available processors
                _numberOfProcessors = Environment.ProcessorCount;           
            }

            return _numberOfProcessors;
        }

        /// <summary>
        /// Gets current license manager.
        /// </summary>
        internal static LicenseManager Current
        {
            get
            {
                // Lookup order: first static storage, then the cache, and only then a newly built
                // manager.
                LicenseManager licenseManager = StaticSharedStorage.LicenseManager;
                if (licenseManager == null)
                {
                    licenseManager = (LicenseManager) Utility.FindCacheValue(LicenseKeyManagerKey);
                }

                if (licenseManager == null)
                {
                    // True only when a configured key was parsed; only then is the manager cached,
                    // in application scope and in static storage, or in session scope if static
                    // storage refuses it. A malformed key throws from here.
                    if (CreateLicenseManager(out licenseManager))
                    {
                        AdHocCache.SetValue(Scope.Application, LicenseKeyManagerKey, licenseManager);
                        if (!StaticSharedStorage.TrySetLicenseManager(licenseManager))
                        {
                            AdHocCache.SetValue(Scope.Session, LicenseKeyManagerKey, licenseManager);
                        }
                    }
                    else
                    {
                        // If no license key is set - allow SQL transactions
                        AdHocContext.UseSqlTransactions = 1;
                    }
                }

                // On the no-key path the returned manager was never stored, so the next access
                // builds another one.
                return licenseManager;
            }
        }

        /// <summary>
        /// Gets license data.
        /// </summary>
        public License License
        {
            get { return _license; }
        }

        /// <summary>
        /// Re-creates license current manager.
        /// </summary>
        internal static void OnLicenseKeyChanged()
        {
            // Any non-null key setting switches SQL transactions off before the rebuild; the
            // no-key branch below switches them back on.
            if (AdHocSettings.GetLicenseKey() != null)
            {
                AdHocContext.UseSqlTransactions = 0;
            }

            // Only the cache is checked here, so nothing is rebuilt until a manager has been
            // cached.
            var licenseManager = (LicenseManager) Utility.FindCacheValue(LicenseKeyManagerKey);
            // License manager was not initialized yet, do nothing
            if (licenseManager == null)
            {
                return;
            } 

            // Rebuilds from the current key setting and stores the result the same way Current
            // does.
            if (CreateLicenseManager(out licenseManager, licenseManager))
            {
                AdHocCache.SetValue(Scope.Application, LicenseKeyManagerKey, licenseManager);
                if (!StaticSharedStorage.TrySetLicenseManager(licenseManager))
                {
                    AdHocCache.SetValue(Scope.Session, LicenseKeyManagerKey, licenseManager);
                }
            }
            else
            {
                // If no license key is set - allow SQL transactions
                AdHocContext.UseSqlTransactions = 1;
            }
        }

        /// <summary>
        /// Returns true when the configured key was used and false when the mock key was
        /// substituted; the License is built either way.
        /// </summary>
        internal static bool InitializeLicense(out License license)
        {
            bool usingDefaultLicense = true;
            // A malformed key throws from here to the caller instead of falling back to the mock
            // key.
            LicenseKey licenseKey = GetCurrentLicenseKey();
            if (licenseKey == null)
            {
                licenseKey = CreateMockLicenseKey();
                usingDefaultLicense = false;
            }

            license = InitializeLicensePrivate(licenseKey);

            return usingDefaultLicense;
        }

        internal static LicenseKey GetCurrentLicenseKey()
        {
            string licenseKeyValue = AdHocSettings.GetLicenseKey();
            // Only a null setting leads to the mock key; an empty string reaches Parse, which
            // throws.
            return licenseKeyValue == null ? null : LicenseKey.Parse(licenseKeyValue);
        }

        /// <summary>
        /// Enterprise edition, unlimited limits, version 0 and an empty company, so
        /// InitializeLicensePrivate gives no expiry, no grace period and no feature flags.
        /// Localizations is the exception: it stays true while no key is set.
        /// </summary>
        internal static LicenseKey CreateMockLicenseKey()
        {
            return new LicenseKey
                {
                    Edition = TelteraAdHocEdition.Enterprise,
                    GenerationDate = DateTime.Now,
                    DesignersLimit = -1,
                    ViewerLimit = -1,
                    LicenseKeyVersion = 0.0f,
                    ProcessorsLimit = -1,
                    CompanyName = ""
                };
        }

        internal static License InitializeLicensePrivate(LicenseKey licenseKey)
        {
            License license = new License();
            license.LicenseKey = licenseKey;
            // Localhost-only when the company is exactly "Trial" or contains "LOCAL" anywhere; the
            // check is case-sensitive.
            if (licenseKey.CompanyName == "Trial" || licenseKey.CompanyName.IndexOf("LOCAL") != -1)
            {
                license.LocalHostOnly = true;
            }
            
            // "Trial" gives 90 days and a "TEMPORARY" prefix gives 120. Otherwise the first
            // space-separated word of the lowercased company is read as 't' plus a day count, so
            // "t45 X" gives 45, while "tom" fails to parse and stays -1.
            int licenseKeyExpirePeriod = -1;
            bool isExpress;
            if (licenseKey.CompanyName == "Trial")
            {
                licenseKeyExpirePeriod = 90;
            }
            else if (licenseKey.CompanyName.StartsWith("TEMPORARY"))
            {
                licenseKeyExpirePeriod = 120;
            }
            else
            {
                string companyName = licenseKey.CompanyName;
                if (!string.IsNullOrEmpty(companyName))
                {
                    string[] licenseSettings = companyName.ToLower().Split(' ');
                    if (licenseSettings.Length > 0)
                    {
                        if (licenseSettings[0].Length > 0 && licenseSettings[0][0] == 't')
                        {
                            string numberPart = licenseSettings[0].Substring(1);
                            try
                            {
                                licenseKeyExpirePeriod = int.Parse(numberPart);
                            }
                            catch
                            {
                                licenseKeyExpirePeriod = -1;
                            }
                        }
                    }
                }
            }

            license.LicenseKeyExpirePeriod = licenseKeyExpirePeriod;
            // Any expiry period found, including 0, marks the license as a trial through IsTrial
            // below.
            isExpress = licenseKeyExpirePeriod > -1;

            // Enterprise keys get no grace period; every other edition gets 30 days after expiry.
            if (licenseKey.Edition == TelteraAdHocEdition.Enterprise)
            {
                license.ExpiredLicenseKeyUsagePeriod = -1;
            }
            else
            {
                license.ExpiredLicenseKeyUsagePeriod = 30;
            }
                
            // A "NOLOGO" prefix, in any letter case, hides the logo.
            if (licenseKey.CompanyName.ToUpper().StartsWith("NOLOGO"))
            {
                license.HidePoweredByLogo = true;
            }

            license.LicenseKeyVersion = licenseKey.LicenseKeyVersion;

            if(_assemblyVersion == 0)
            {
                var version = Assembly.GetExecutingAssembly().GetName().Version;
                // Example: version 6.3 gives 6.3f; only the first call reads the assembly.
                _assemblyVersion = version.Major + (float)version.Minor / 10;
            }
            // Assemblies at or below this version clear the expiry period, but isExpress was taken
            // above, so IsTrial still reflects the key.
            if (_assemblyVersion <= 6.4)
            {
                license.LicenseKeyExpirePeriod = -1;
            }

            license.Edition = licenseKey.Edition;

            // The Academic edition fixes 1 designer, 1 viewer and unlimited processors, whatever
            // the key says.
            if (license.Edition == TelteraAdHocEdition.Academic)
            {
                license.DesignersLimit = 1;
                license.ViewersLimit = 1;
                license.ProcessorsLimit = -1;
            }
            else
            {
                license.DesignersLimit = licenseKey.DesignersLimit;
                license.ViewersLimit = licenseKey.ViewerLimit;
                license.ProcessorsLimit = licenseKey.ProcessorsLimit;
            }

            license.IsTrial = isExpress;
            license.DashboardAllowed = licenseKey.Dashboard;
            if (licenseKey.DevBuild)
            {
                License.DeveloperBuild = true;
            }
            license.FusionAllowed = licenseKey.Fusion;
            license.VisionAllowed = licenseKey.Vision;
            license.FormsAllowed = licenseKey.Forms;
            license.SqlAllowed = licenseKey.Sql;
            license.MaxFusionConnectionsAllowed = licenseKey.MaxFusionConnections;
            license.LocalizationsAllowed = licenseKey.Localizations;
            license.MapsAllowed = licenseKey.Maps;

            // "(N)" anywhere in the company field switches on UseCurrentUserNameProperty.
            license.UseCurrentUserNameProperty = licenseKey.CompanyName.IndexOf("(N)") >= 0;

            // Only a license past its grace period is rejected; within the grace period it is
            // returned with Expired true.
            if (license.CanExpire && license.DaysToTotalExpire < 0)
            {
                throw new Exception("Your License Key is expired.");
            }

            return license;
        }

        /// <summary>
        /// Passes InitializeLicense's flag through: true means a configured key was used.
        /// </summary>
        private static bool CreateLicenseManager(out LicenseManager licenseManager)
        {
            License license;
            bool usingDefaultNullLicense = InitializeLicense(out license);
            
            licenseManager = new LicenseManager(license);

            return usingDefaultNullLicense;
        }

        private static bool CreateLicenseManager(out LicenseManager licenseManager, LicenseManager prototype)
        {
            License license;
            bool usingDefaultNullLicense = InitializeLicense(out license);

            licenseManager = new LicenseManager(prototype, license);

            return usingDefaultNullLicense;
        }

        internal LicenseManager(License license)
        {
            _license = license;
        }

        internal LicenseManager(LicenseManager prototype, License license)
        {
            _license = license;
        }
    }
}
