using System;
using System.Web;
using AdHoc.DataStorage;

namespace Teltera.AdHoc.Toolkits
{
    internal static class SecurityToolkit
    {
        internal static bool IsRedirectionPossible
        {
            get
            {
                // Redirections are not possible for some circumstancies. For instance, redirection
                // due to logging page dirving because of login issue, returning query resultset from
                // Report Server, etc. Certainly, there can be additional cases to add.
                // If it is required to raise an exception, then the sent HTTP response status should
                // not be 302 or warning shows up about AJAX call failed due to authentication issue.
                HttpContext context = HttpContext.Current;
                if (context == null)
                    return false;

                HttpRequest request = context.Request;
                if (request == null)
                    return false;

                // FA-1427 - Remove possible known redirection causers.
                string rawUrl = request.RawUrl ?? "";
                string loginUrlLowered = AdHocSettings.LoginUrl.ToLower();
                string rsUrlLowered = AdHocSettings.ResponseServerWithDelimiter.ToLower();
                string settingUrlLowered = AdHocSettings.SettingsPageUrl.ToLower();

                string rawUrlLowered = rawUrl.ToLower();

                // Actually, it shouldn't have loginUrl in "HttpContext.Current.RawUrl".
                // It is always a different raw url after redirection. Former default setting
                // on custom project is "LoginUrl=~/login".
                if (rawUrlLowered.Contains(loginUrlLowered))
                    return false;

                // An exception can happen when text parsing in the server during HTTP GET call from
                // the client to access result set from the server. Accessing results is carried out
                // by the same way as one in web services, i.e. how to communicate requests/replies
                // between clients and back-end server.
                if (rawUrlLowered.Contains(rsUrlLowered) && request.Params["login"] == "1")
                    return false;

                if (rawUrlLowered.Contains(settingUrlLowered))
                    return false;

                return true;
            }
        }

        internal static bool IsLicenseKeyInvalid
        {
            get
            {
                // LicenseKey is considered as optional to be configured (since FA-8563)
                // So we need to make sure the key is not empty, otherwise the settings
                // page will be infinitely re-loaded.
                object licenseKey = Utility.FindCacheValue("LicenseKey");
                string d = null;
                if (licenseKey is string)
                    d = licenseKey.ToString();
                if (!string.IsNullOrEmpty(d))
                    return false;

                return true;
            }
        }

        internal static bool IsUserUnauthenticated
        {
            get
            {
                if (!AdHocSettings.RequireLogin)
                    return false;

                string loggedInUserName = AdHocSettings.CurrentUserName;
                if (!string.IsNullOrEmpty(loggedInUserName) && 
                    loggedInUserName != AdHocSettings.DefaultUserName)
                    return false;

                return true;
            }
        }

        internal static bool IsAdHocUserKeyMissing
        {
            get
            {
                string key = AdHocSettings.AdHocUserKey;
                if (string.IsNullOrEmpty(key))
                    return false;

                string inputedKey = HttpContext.Current.Request.Params["securityAdHockey"];
                if (!string.IsNullOrEmpty(inputedKey))
                    AdHocContext.Storage["AdHocUserKeyInputed"] = inputedKey;


                return (StorageUtility.GetStringValue("AdHocUserKeyInputed") != key);
            }
        }
    }
}
