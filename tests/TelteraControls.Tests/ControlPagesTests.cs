/*
 * Checks over HTTP, each with a fresh cookie session, that the settings page masks the stored
 * connection string and that the report list redirects to the settings page when no licence key is
 * set.
 */
using System;
using System.Net;
using System.Net.Http;
using Xunit;

namespace TelteraControls.Tests
{
    /// <summary>
    /// The pages of /Reporting that host the engine's controls (SettingsControl, ReportList), over
    /// HTTP. The application runs without a licence key.
    /// </summary>
    public class ControlPagesTests
    {
        /// <summary>
        /// Root of the /Reporting application: PLM_BASE_URL if set, else a local default; any
        /// trailing slash is trimmed and "/Reporting/" appended so relative page names resolve
        /// under it.
        /// </summary>
        private static readonly string BaseUrl = (Environment.GetEnvironmentVariable("PLM_BASE_URL") ?? "http://127.0.0.1:8780").TrimEnd('/') + "/Reporting/";

        private static HttpClient NewSession()
        {
            // Redirects are not followed, so the report-list test sees the 302 and its Location
            // header rather than the settings page it points to.
            var handler = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false };
            return new HttpClient(handler) { BaseAddress = new Uri(BaseUrl), Timeout = TimeSpan.FromMinutes(3) };
        }

        [Fact]
        public void SettingsPageOffersTheConnectionWithoutShowingIt()
        {
            using (var client = NewSession())
            using (var response = client.GetAsync("Settings.aspx").Result)
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                var html = response.Content.ReadAsStringAsync().Result;
                Assert.Contains("name=\"ConnectionString\" type=\"text\" value='******************************'", html);
                Assert.DoesNotContain("Pwd=", html);
            }
        }

        [Fact]
        public void WithoutALicenceKeyTheReportListSendsTheVisitorToTheSettings()
        {
            using (var client = NewSession())
            using (var response = client.GetAsync("ReportList.aspx").Result)
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.EndsWith("/Settings.aspx", response.Headers.Location.OriginalString);
            }
        }
    }
}
