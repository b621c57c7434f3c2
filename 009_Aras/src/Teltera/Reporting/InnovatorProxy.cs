/*
 * Wraps an Innovator IOM connection for reporting; the connection is created lazily and reopened
 * after too long without use. Every call that reaches the server first runs EnsureAliveConnection.
 * Under a lock, that method logs out a connection idle longer than the configured limit, logs in
 * again with an impersonation bearer token and an optional ASP.NET session cookie, and then
 * records the time of activity. The class also serves as an ILicenseDataConsumer: it fetches
 * self-reporting license data and redirects to a license page when none is found.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Xml;
using Aras.IOM;
using Aras.IOME;
using Aras.OAuth.Configuration;
using Aras.OAuth.Model;
using Aras.OAuth.TokenClient;
using Aras.OAuth.TokenValidation;
using HttpContext = System.Web.HttpContext;

namespace Aras.Teltera.Reporting
{
    /// <summary>
    /// Supplies the license item, a display name for the license type, and the action to take when
    /// the server reports that no license exists.
    /// </summary>
    public interface ILicenseDataConsumer
    {
        Item RetrieveLicenseData();
        string LicenseTypeFriendlyName { get; }
        void NoLicenseDataAction();
    }

    public class InnovatorProxy:ILicenseDataConsumer
    {
        private Innovator innovator;
        private DateTime lastActivity;
        private readonly string serverUrl;
        private readonly TokenValidationInfo tokenValidationInfo;
        private readonly string userSession;
        private readonly TimeSpan maxInactivityTimeSpan;
        /// <summary>
        /// Static, so one instance is shared by every proxy in the app domain. The first proxy that
        /// reads it fetches it from its own serverUrl, and later proxies reuse that result even if
        /// their URL differs.
        /// </summary>
        private static ServerDiscoveryInfo _serverDiscoveryInfo;
        private readonly ClientConfiguration clientConfiguration;
        internal string Locale { get; set; }
        internal string TimeZoneName { get; private set; }

        private ServerDiscoveryInfo ServerDiscoveryInfo
        {
            get
            {
                if (_serverDiscoveryInfo == null)
                {
                    _serverDiscoveryInfo = new ServerDiscoveryInfoProvider(serverUrl).Get();
                    return _serverDiscoveryInfo;
                }
                return _serverDiscoveryInfo;
            }
        }

        /// <summary>
        /// maxInactivityMinutes must be positive, or ArgumentOutOfRangeException is thrown after
        /// the connection settings have been stored.
        /// </summary>
        internal InnovatorProxy(string serverUrl, TokenValidationInfo tokenValidationInfo, ClientConfiguration clientConfiguration,
                                 string userSession, int maxInactivityMinutes, string culture, string timeZone)
        {
            this.serverUrl = serverUrl;
            this.tokenValidationInfo = tokenValidationInfo;
            this.clientConfiguration = clientConfiguration;
            this.userSession = userSession;

            if (maxInactivityMinutes <= 0)
            {
                throw new ArgumentOutOfRangeException("maxInactivityMinutes");
            }
            maxInactivityTimeSpan = TimeSpan.FromMinutes(maxInactivityMinutes);
            Locale = culture;
            TimeZoneName = timeZone;
        }

        private void EnsureAliveConnection()
        {
            lock (this)
            {
                // Before the first login innovator is null, so the idle check is skipped while
                // lastActivity still holds its default value.
                if (innovator != null && InactivityTimeSpan > maxInactivityTimeSpan)
                {
                    Logout();
                }

                if (innovator == null)
                {
                    var securityTokenProvider =
                        TokenProviderFactory.CreateImpersonateTokenProvider(ServerDiscoveryInfo.TokenEndpoint, tokenValidationInfo.User, tokenValidationInfo.Database, clientConfiguration);
                    var authenticator = new BearerTokenAuthenticator(tokenValidationInfo.Token, securityTokenProvider, ProtocolType.Server);
                    var connection = new HttpServerConnection(serverUrl, tokenValidationInfo.Database, authenticator, Locale, TimeZoneName);
                    // The cookie ties the server connection to the user's ASP.NET session; its
                    // domain is the host part of serverUrl.
                    if (!String.IsNullOrEmpty(userSession))
                    {
                        var cookies = new CookieCollection();
                        cookies.Add(new Cookie("ASP.NET_SessionId", userSession, "/", new Uri(serverUrl).Host));
                        connection.AppendCookies(cookies);
                    }
                    // On a failed login innovator stays null, so the next call tries to log in
                    // again.
                    if (connection.Login().isError())
                    {
                        throw new UnauthorizedAccessException();
                    }
                    innovator = IomFactory.CreateInnovator(connection);
                }
            }
            // Set after every wrapped call, so idle time counts from the last operation. If the
            // last call was 25 minutes ago and the limit is 20, the next call logs out and
            // reconnects.
            lastActivity = DateTime.UtcNow;
        }

        internal TimeSpan InactivityTimeSpan
        {
            get
            {
                return DateTime.UtcNow.Subtract(lastActivity);
            }
        }

        /// <summary>
        /// Exceptions thrown by this method are caught, traced by trace listeners and swallowed
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal void Logout()
        {
            if (innovator == null)
            {
                return;
            }
            try
            {
                ((HttpServerConnection)innovator.getConnection()).Logout();
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Exception while Innovator Logout: {0}", exc);
            }
            finally
            {
                // Cleared even when logout fails, so the next EnsureAliveConnection always builds
                // a new connection.
                innovator = null;
            }
        }

        public Item newItem(string itemTypeName, string action)
        {
            EnsureAliveConnection();
            return innovator.newItem(itemTypeName, action);
        }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public I18NSessionContext getI18NSessionContext()
        {
            EnsureAliveConnection();
            return innovator.getI18NSessionContext();
        }

        public virtual Item applyAML(string aml)
        {
            EnsureAliveConnection();
            return innovator.applyAML(aml);
        }

        internal XmlDocument newXMLDocument()
        {
            EnsureAliveConnection();
            return innovator.newXMLDocument();
        }


        /// <summary>
        /// Unlike the other wrappers, which return error items unchanged, this method turns an
        /// error result into ItemErrorException.
        /// </summary>
        public virtual Item applyMethod(string methodName, string body)
        {
            EnsureAliveConnection();
            var result = innovator.applyMethod(methodName, body);
            if (result.isError())
            {
                throw new ItemErrorException(result);
            }
            return result;
        }

        public virtual Item getItemById(string itemTypeName, string id)
        {
            EnsureAliveConnection();
            return innovator.getItemById(itemTypeName, id);
        }

        public Item RetrieveLicenseData()
        {
            // Goes through newItem, so the license request also keeps the connection alive and
            // shares its idle timer.
            return newItem("ItemType", "GetSelfReportingLicenseData").apply();
        }

        public string LicenseTypeFriendlyName
        {
            get { return "Self-Reporting"; }
        }
        public void NoLicenseDataAction()
        {
            // The session's config was stored before the licence was asked for: dropped, later
            // requests of the session without a token are refused as well.
            HttpContext.Current.Session.Remove(Config.SessionConfigKey);
            HttpContext.Current.Response.Clear();
            // The relative path is resolved against the URL of the current request.
            HttpContext.Current.Response.Redirect("../Client/Modules/aras.innovator.Teltera/Views/GetLicense.html");
        }
    }
}
