/*
 * Shows a password prompt and, on every load, compares the posted "SecurityKey" value with
 * AdHocSettings.AdHocUserKey. On a match it stores the key in AdHocContext.Storage and may
 * redirect to a "lastUrl" parameter, but only when IsLocalUrl accepts it.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Teltera.AdHoc;

namespace Teltera.Web.UI
{
    internal class LoginControl : AdHocControl
    {
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            var label = new Label { Text = Teltera.AdHoc.ManagedResources.Instance["PleaseEnterASecurityKey"] };
            Controls.Add(label);
            Controls.Add(new LiteralControl("<br>"));
            // OnLoad reads the posted value under this same "SecurityKey" name.
            var pass = new TextBox { TextMode = TextBoxMode.Password, ID = "SecurityKey" };
            Controls.Add(pass);
            var btn = new Button { Text = Teltera.AdHoc.ManagedResources.Instance["Accept"] };
            btn.Click += new EventHandler(Btn_Click);
            Controls.Add(btn);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Building the child controls in OnInit means the text box and button already exist
            // when postback data and events are processed later in the page cycle.
            EnsureChildControls();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var key = Page.Request.Params["SecurityKey"];
            // The comparison uses string equality, which is ordinal and case-sensitive.
            if (Teltera.AdHoc.AdHocSettings.AdHocUserKey == key)
            {
                AdHocContext.Storage["AdHocUserKeyInputed"] = key;
                // The "lastUrl" value is URL-decoded first, and the redirect happens only if
                // IsLocalUrl accepts the decoded form.
                var url = HttpUtility.UrlDecode(HttpContext.Current.Request.Params["lastUrl"]);
                if (url != null && IsLocalUrl(url, HttpContext.Current.Request.Url))
                {
                    HttpContext ctx = HttpContext.Current;
                    // Passing false to Redirect avoids aborting the thread. CompleteRequest then
                    // skips the rest of the pipeline, and hiding the page stops its content from
                    // rendering.
                    ctx.Response.Redirect(url, false);
                    ctx.ApplicationInstance.CompleteRequest();
                    Page.Visible = false;
                }
            }
        }

        private void Btn_Click(object sender, EventArgs e)
        {
        }

        private static bool IsLocalUrl(string url, Uri current)
        {
            if (string.IsNullOrEmpty(url) || current == null)
                return false;
            foreach (char c in url)
            {
                if (char.IsControl(c))
                    return false;
            }
            // Values starting with "//", "/\" or "\" are refused before parsing, so a value such
            // as "//b/x" cannot point to a different host.
            if (url.StartsWith("//") || url.StartsWith("/\\") || url.StartsWith("\\"))
                return false;
            Uri target;
            // If url is already absolute, TryCreate keeps its own host, and the authority check
            // below rejects any other host.
            if (!Uri.TryCreate(current, url, out target))
                return false;
            return (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps)
                && string.Equals(target.Authority, current.Authority, StringComparison.OrdinalIgnoreCase);
        }
    }
}
