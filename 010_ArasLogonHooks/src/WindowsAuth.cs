/*
 * Decides, for each logon request, which username and password the client logon page receives,
 * whether the password is hidden and whether the form submits itself, and can trade those
 * credentials for an OAuth token. The host must call SetApplicationCfg first to capture the
 * current HTTP context and the ClientLogon settings element; Client_config then answers keyed
 * queries, and keys that need credentials call Setup, which runs SetupComputation once per
 * instance. SetupComputation takes either a query-string username matched against a pattern or the
 * Windows logon server variable filtered by domain and user patterns, deriving the password from a
 * shared secret through md5string16. RequestPasswordGrant posts those credentials to the token
 * endpoint through a lazily built static HttpClient.
 */
#define CODE_ANALYSIS
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Net.Http;
using Aras.Net;
using Aras.OAuth.Configuration;

namespace Aras.LogonHooks
{
    public class WindowsAuth : ILogonHooks
    {
        /// <summary>
        /// Dialog type codes for GetHtmlForUI and GetJSHandlerForUI; only VotingDialog produces
        /// output, so SessionExpiresDialog falls through to the empty-string default.
        /// </summary>
        private const int VotingDialog = 1;
        private const int SessionExpiresDialog = 2;

        /// <summary>
        /// Flags are kept as the strings "true"/"false" because Client_config hands them to the
        /// client unchanged.
        /// </summary>
        System.Web.HttpContext context;
        System.Xml.XmlDocument cfg_document;
        System.Xml.XmlElement cfg;
        /// <summary>
        /// Guards SetupComputation so it runs at most once per instance.
        /// </summary>
        bool setup_flag;
        /// <summary>
        /// Selects SHA-256 over MD5 both for hashing and for the expected hex length of a
        /// pre-hashed password.
        /// </summary>
        bool isShaHash;
        string login_username;
        string login_password;
        string login_hash_flag;
        string login_hide_flag;
        string login_noprompt_username;
        string login_ignore_cookies;

        /// <summary>
        /// These defaults stand whenever SetupComputation returns early without assigning: a
        /// placeholder user, empty password, hidden password field, no username prompt and cookies
        /// ignored.
        /// </summary>
        public WindowsAuth()
        {
            login_username = "NotValidUser";
            login_password = "";
            login_hash_flag = "false";
            login_hide_flag = "true";
            login_noprompt_username = "true";
            login_ignore_cookies = "true";
        }

        /// <summary>
        /// Must run before any other member, since context and cfg are used without null checks.
        /// When no ClientLogon node exists, an empty detached element is used, so every GetCfg
        /// lookup returns its default.
        /// </summary>
        public void SetApplicationCfg(System.Xml.XmlDocument config) {
            context = System.Web.HttpContext.Current;
            cfg_document = config;
            cfg = (System.Xml.XmlElement)cfg_document.SelectSingleNode("/Innovator/ClientLogon");
            if (cfg == null)
            {
                context.Trace.Write("Aras.LogonHooks.WindowsAuth", "No ClientLogon configured");
                cfg = cfg_document.CreateElement("ClientLogon");
            }
            isShaHash = string.Equals(cfg.GetAttribute("fipsMode"), "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Keys that read credential fields call Setup first; login_noprompt_username and
        /// login_ignore_cookies do not, so read before any such key they return the constructor
        /// values.
        /// </summary>
        public object Client_config(string key, object value) {
            switch (key) {
                case "setup_qs":
                    return value;
                case "hash_password_flag":
                    Setup();
                    return login_hash_flag;
                case "login_noprompt_username":
                    return login_noprompt_username;
                case "login_username":
                    Setup();
                    return login_username;
                case "login_ignore_cookies":
                    return login_ignore_cookies;
                case "login_hide_password":
                    Setup();
                    return login_hide_flag;
                case "login_password":
                    Setup();
                    return login_password;
                case "login_hide_database":
                    return value;
                case "login_database":
                    return value;
                case "login_onload_submit":
                    Setup();
                    // A query-string bypass_logon_form of "false" always disables auto-submit.
                    // Otherwise auto-submit is considered only when all three flags are "true",
                    // which holds on the domain path but not on direct access (password shown) or
                    // the allowed empty-logon-user path; then a query "true" wins, else the config
                    // value with default "false".
                    string bypassLogonForm = GetGs("bypass_logon_form", "NULL");
                    if (bypassLogonForm == "false") return "false";
                    else if (login_hide_flag == "true" & login_noprompt_username == "true" & login_ignore_cookies == "true")
                    {
                        if (bypassLogonForm == "true")
                            return "true";
                        else
                            return GetCfg("bypass_logon_form", "false");
                    }
                    else 
                        return value;
                case "bypass_logon_wait":
                    return GetCfg("bypass_logon_wait", "");
                // Tells the client to obtain its token through the request_password_grant key
                // below.
                case "use_logon_hook_password_grant":
                    return "true";
                // Uses the credentials computed by Setup plus the database named in the query
                // string, empty if absent.
                case "request_password_grant":
                    Setup();
                    string username = login_username;
                    string password = login_password;
                    string database = GetGs("database", "");
                    return RequestPasswordGrant(username, password, database);
                default:
                    // Unknown keys read the ClientLogon attribute of the same name, falling back
                    // to the passed value as a string; a null value stays null.
                    return GetCfg(key, value == null ? null : Convert.ToString(value));
            }
        }

        /// <summary>
        /// For the voting dialog the script keeps the password field only for login names matching
        /// allowed_direct_users; for others it removes the input and makes its label invisible,
        /// leaving the e-signature field.
        /// </summary>
        public string GetHtmlForUI(int dt) {
            switch (dt) {
                case VotingDialog:
                    // An unset attribute yields an empty pattern, which matches every login name,
                    // so every user keeps the password field.
                    string allowedDirectUsers = GetCfg("allowed_direct_users");
                    return @"<table cellpadding=""0"" cellspacing=""0"" border=""0"" width=""90%"" cols=""4"">
 <tr>
  <td align=""right"">
    <b aras_ui_resource_key=""inbasketvd.password""></b>&nbsp;</td>
  <td align=""left"">
    <input type=""password"" name=""password"" size=""25"" class=""dynamicBkColor"">
  </td>
  <td align=""right"">
    <b aras_ui_resource_key=""inbasketvd.e_signature""></b>&nbsp;</td>
  <td align=""left"">
    <input type=""password"" name=""esignature"" size=""30"" class=""dynamicBkColor"">
  </td>
 </tr>
</table>
<script>
(function() {
  var re = new RegExp(""" + allowedDirectUsers + @""");
  var uname = aras.getLoginName(); 
  if( !re.test(uname) ){
    var passwordInput = document.querySelector('input[name=password]');
    passwordInput.parentElement.removeChild(passwordInput);
    document.querySelector('b[aras_ui_resource_key=""inbasketvd.password""]').style.opacity = '0';
  }
}());
</script>";
                default:
                    return ""; 
            }
        }
        
        /// <summary>
        /// Returns JavaScript source run by the client: matching users get a SHA-256 or MD5 hash of
        /// the password field depending on fips_mode, while others have the Windows-auth password
        /// helper redefined via eval and called, yielding undefined if it throws.
        /// </summary>
        public string GetJSHandlerForUI(int dt) {
            switch (dt) {
                case VotingDialog:
                    string allowedDirectUsers = GetCfg("allowed_direct_users");
                    return @"function (){
  var re = new RegExp(""" + allowedDirectUsers + @""");
  var uname = aras.getLoginName(); 
  if( re.test(uname) ){
     if (aras.getVariable('fips_mode')) { return ArasModules.cryptohash.SHA256(password.value); } else { return calcMD5(password.value); }
  }
  else{
     var result,func;
func = 'func=' + aras.browserHelper.getUserPasswordViaWinAuth.toString(); eval(func);
     try{
      result = func();
     }
     catch(exc)
     {}
     return result;
  }
};";
                default:
                    return "";
            }
        }

        private void Setup() {
            if (!setup_flag)
            {
                SetupComputation();
                setup_flag = true;
            }
        }
        
        private string GetCfg(string key) {
            return GetCfg(key, "");
        }

        /// <summary>
        /// An empty attribute counts as missing, so configuration cannot replace a non-empty
        /// default with an empty string.
        /// </summary>
        private string GetCfg(string key, string defval) {
            string cv = cfg.GetAttribute(key);
            if (string.IsNullOrEmpty(cv))
            {
                return defval;
            }
            return cv;
        }

        /// <summary>
        /// Reads the request query string; an empty parameter counts as missing, like GetCfg.
        /// </summary>
        private string GetGs(string key, string defv) {
            string v = context.Request.QueryString[key];
            if (string.IsNullOrEmpty(v))
                {
                    return defv;
                }
                return v;
        }

        /// <summary>
        /// A non-empty username in the query string takes precedence and the server variable is
        /// then never consulted.
        /// </summary>
        private void SetupComputation() {
            string username = context.Request.QueryString["username"];
            string password = context.Request.QueryString["password"];
            string allowed_direct_users = GetCfg("allowed_direct_users");
            if (!(string.IsNullOrEmpty(username)))
            {
                context.Trace.Write("Aras.LogonHooks.WindowsAuth", "username=" + username + " allowed=" + allowed_direct_users);
                // Case-insensitive and unanchored unless the pattern anchors itself; an empty
                // allowed_direct_users matches every username.
                if ((new System.Text.RegularExpressions.Regex(allowed_direct_users, System.Text.RegularExpressions.RegexOptions.IgnoreCase)).IsMatch(username))
                {
                    if (password == null) {
                        password = "";
                    }
                    login_username = username;
                    login_password = password;
                    // A password of exactly the digest hex length (32, or 64 in FIPS mode) is
                    // taken as already hashed and the hash flag stays "false"; anything else, e.g.
                    // a six-character plain password, sets it to "true" so the client hashes it.
                    if (login_password.Length != (isShaHash ? 64 : 32))
                        login_hash_flag = "true";
                    login_hide_flag = "false";
                    context.Trace.Write("Aras.LogonHooks.WindowsAuth", "allowed direct access");
                }
                else
                {
                    context.Trace.Write("Aras.LogonHooks.WindowsAuth", "not allowed direct access");
                    // The rejected name is replaced by a marker string with a blank, hidden
                    // password rather than rejected here.
                    login_username = "Denied direct " + username;
                    login_password = "";
                    login_hash_flag = "true";
                    login_hide_flag = "true";
                }

                return;
            }
            // Server variable name is configurable and defaults to LOGON_USER.
            string var_name = GetCfg("logon_user_server_variable", "LOGON_USER");
            string var_value = context.Request.ServerVariables[var_name];
            if (string.IsNullOrEmpty(var_value))
            {
                // Only with empty_logon_user_allow_direct set does the form show with empty
                // fields, prompts and cookies; otherwise the constructor's placeholder user
                // remains.
                if (GetCfg("empty_logon_user_allow_direct") == "true")
                {
                    login_username = "";
                    login_password = "";
                    login_hash_flag = "true";
                    login_hide_flag = "false";
                    login_noprompt_username = "false";
                    login_ignore_cookies = "false";
                }
                return;
            }
            // With the default backslash and domain-first order, "CORP\jdoe" gives domain "CORP"
            // and user "jdoe"; with delimiter "@" and domain-first "false", "jdoe@corp" gives user
            // "jdoe" and domain "corp". The user or domain part starts one character after the
            // delimiter's position.
            string domain_delimiter = GetCfg("logon_user_domain_delimiter", @"\");
            int domain_index = var_value.IndexOf(domain_delimiter, System.StringComparison.Ordinal);
            string domain_name = "";
            string domain_user = "";
            // Without a delimiter the whole value is the user and the domain is empty, which must
            // still match allowed_domain_names.
            if (domain_index < 0)
            {
                domain_user = var_value;
            }
            else
            {
                if (GetCfg("logon_user_domain_first", "true") == "true")
                {
                    domain_name = var_value.Substring(0, domain_index);
                    domain_user = var_value.Substring(domain_index + 1);
                }
                else
                {
                    domain_user = var_value.Substring(0, domain_index);
                    domain_name = var_value.Substring(domain_index + 1);
                }
            }
            context.Trace.Write("Aras.LogonHooks.WindowsAuth", "domain_name=" + domain_name + " domain_user=" + domain_user);
            // Checked first and only when the pattern is non-empty, so a denied user is refused
            // even if allowed below; password and flags keep their defaults.
            if ("" != GetCfg("denied_domain_users") && (new System.Text.RegularExpressions.Regex(GetCfg("denied_domain_users"), System.Text.RegularExpressions.RegexOptions.IgnoreCase)).IsMatch(domain_user))
            {
                context.Trace.Write("Aras.LogonHooks.WindowsAuth", "not allowed domain user access");
                login_username = "Denied user " + var_value;
                return;
            }
            string allowed_domain_names = GetCfg("allowed_domain_names");
            // Unlike the denied check, these patterns are applied even when empty, and an empty
            // pattern matches any name.
            if (!((new System.Text.RegularExpressions.Regex(allowed_domain_names, System.Text.RegularExpressions.RegexOptions.IgnoreCase)).IsMatch(domain_name)))
            {
                context.Trace.Write("Aras.LogonHooks.WindowsAuth", "not in allowed domain names=" + allowed_domain_names);
                login_username = "Denied domain [" + domain_name + "]";
                return;
            }
            string allowed_domain_users = GetCfg("allowed_domain_users");
            if (!((new System.Text.RegularExpressions.Regex(allowed_domain_users, System.Text.RegularExpressions.RegexOptions.IgnoreCase)).IsMatch(domain_user)))
            {
                context.Trace.Write("Aras.LogonHooks.WindowsAuth", "not in allowed domain users=" + allowed_domain_users);
                login_username = "Denied user " + var_value;
                return;
            }

            login_username = domain_user;
            // A non-empty debugging_password replaces the derived one and is flagged for hashing
            // by the client.
            string debugging_password = GetCfg("debugging_password");
            if ("" != debugging_password)
            {
                login_hash_flag = "true";
                login_password = debugging_password;
                context.Trace.Write("Aras.LogonHooks.WindowsAuth", "using debugging_password value");
            }
            else
            {
                string shared_secret = GetCfg("shared_secret");
                // Lowercased with the invariant culture so the derived password does not depend on
                // the case in the logon name.
                string login_compute = domain_user.ToLower(System.Globalization.CultureInfo.InvariantCulture);
                login_hash_flag = "false";
                // Password is H(H(secret) + H(user) + user + secret), H being md5string16's
                // uppercase hex digest; it is already a digest, so the hash flag is "false".
                login_password = md5string16(md5string16(shared_secret, isShaHash) + md5string16(login_compute, isShaHash) + login_compute + shared_secret, isShaHash);
            }

            }

        /// <summary>
        /// Returns the uppercase hex digest of the ASCII bytes of input: 32 characters for MD5, 64
        /// for SHA-256. MD5 is used unless forceSha is set or creating the MD5 provider throws
        /// InvalidOperationException, as it does when the platform enforces FIPS-only algorithms.
        /// </summary>
        internal static string md5string16(string input, bool forceSha)
        {
            System.Security.Cryptography.HashAlgorithm hashAlgorithm = null;
            try
            {
                if (!forceSha) {
                try
                {
                    hashAlgorithm = new System.Security.Cryptography.MD5CryptoServiceProvider();
                }
                    catch (InvalidOperationException ex)
                    {
                        hashAlgorithm = null;
                    }
                }
                if (hashAlgorithm == null) {
                    hashAlgorithm = new System.Security.Cryptography.SHA256CryptoServiceProvider();
                }
                // ASCIIEncoding turns each non-ASCII character into '?', so such characters do not
                // change the digest individually.
                byte[] inputBytes = (new System.Text.ASCIIEncoding()).GetBytes(input);
                byte[] hash = hashAlgorithm.ComputeHash(inputBytes);
                System.Text.StringBuilder sb = new System.Text.StringBuilder(16);
                int i;
                for (i = 0; i <= (hash.Length - 1); i++)
                {
                    sb.AppendFormat("{0:X2}", hash[i]);
                }
                return (sb.ToString());
            }
            finally {
                // Disposes whichever algorithm was created, including when hashing throws.
                if (hashAlgorithm != null) {
                    hashAlgorithm.Dispose();
                }
            }
        }

        #region OAuth
        /// <summary>
        /// Shared across all instances; read from configuration on first access and reused
        /// afterwards.
        /// </summary>
        private static ClientConfiguration _clientConfiguration;
        private static ClientConfiguration ClientConfiguration
        {
            get
            {
                return _clientConfiguration ?? (_clientConfiguration = ((IConfigurationReader)new ConfigurationReader()).GetClientConfiguration());
            }
        }

        /// <summary>
        /// The trailing slash makes "connect/token" append to the path: base "server/oauth" would
        /// otherwise resolve to "server/connect/token" instead of "server/oauth/connect/token".
        /// </summary>
        private static Uri ServerLocationUri
        {
            get
            {
                string serverLocationUrl = ClientConfiguration.ServerLocationUrl;
                if (!serverLocationUrl.EndsWith("/", StringComparison.Ordinal))
                {
                    serverLocationUrl += "/";
                }
                return new Uri(new Uri(serverLocationUrl), "connect/token");
            }
        }

        /// <summary>
        /// Created once on first use with a handler bound to the token URI and a per-instance
        /// cookie container, then reused for every request.
        /// </summary>
        private static HttpClient _tokenClient;
        private static HttpClient TokenClient
        {
            get
            {
                if (_tokenClient == null)
                {
                    var webRequestHandler = ApplicationRequestProvider.Instance.GetWebRequestHandler(ServerLocationUri, CookieContainerProviderFactory.GetPerInstanceCookieContainerProvider());
                    _tokenClient = new HttpClient(webRequestHandler);
                }
                return _tokenClient;
            }
        }

        /// <summary>
        /// Posts an OAuth password-grant form and blocks until the reply arrives. Any status,
        /// success or not, comes back as a dictionary of statusCode, contentType and body for the
        /// caller to interpret. The trace masks a non-empty password and shows an empty one as
        /// empty.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "RequestPasswordGrant")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Web.TraceContext.Write(System.String,System.String)")]
        private Dictionary<string, object> RequestPasswordGrant(string username, string password, string database)
        {
            context.Trace.Write(
                "Aras.LogonHooks.WindowsAuth",
                string.Format(
                    CultureInfo.InvariantCulture,
                    "Call {0}({1}={2}, {3}={4}, {5}={6})",
                    "RequestPasswordGrant",
                    "username", username,
                    "password", string.IsNullOrEmpty(password) ? password : "******",
                    "database", database
                    )
                );

            var loginData = new Dictionary<string, string>();
            loginData.Add("grant_type", "password");
            loginData.Add("client_id", ClientConfiguration.Id);
            // offline_access asks the token server for a refresh token along with the access
            // token.
            loginData.Add("scope", "Innovator offline_access");
            loginData.Add("username", username);
            loginData.Add("password", password);
            loginData.Add("database", database);

            using (var content = new FormUrlEncodedContent(loginData))
            using (var req = new HttpRequestMessage(HttpMethod.Post, ServerLocationUri))
            {
                req.Content = content;
                // Blocks the request thread on the asynchronous send through Result.
                HttpResponseMessage res = TokenClient.SendAsync(req).Result;
                int statusCode = (int)res.StatusCode; 
                string contentType = res.Content.Headers.ContentType.ToString();
                string body = res.Content.ReadAsStringAsync().Result;
                Dictionary<string, object> result = new Dictionary<string, object>();
                result.Add("statusCode", statusCode);
                result.Add("contentType", contentType);
                result.Add("body", body);


                context.Trace.Write(
                    "Aras.LogonHooks.WindowsAuth",
                    string.Format(CultureInfo.InvariantCulture, "=> {0}", res.StatusCode)
                    );

                return result;
            }
        }

        #endregion OAuth
    }
}
