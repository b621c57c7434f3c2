/*
 * A base web control that, during init, loads settings, rejects license keys that don't match the
 * DLL, may derive the response server path from the request URL, and loads a report, then calls
 * AfterReportLoaded if that succeeds. Rendering writes style and script references at most once
 * per request, forces a Gregorian calendar on the configured culture, renders the children, sends
 * a time zone detection script when no time zone is stored yet, and saves the design mode flag in
 * a hidden field. A "hideall" request parameter clears the response and ends the request instead.
 */
using Teltera.AdHoc;
using System;
using System.Globalization;
using System.Web;
using System.Web.UI;
namespace Teltera.Web.UI
{
    /// <summary>
    /// Base class of all AdHoc web service controls(WebPart, WebPage, Control) that render HTML.
    /// </summary>
    public abstract class AdHocControl : Control
    {
        /// <summary>
        /// Recursively sets DesignMode properties in the control tree.
        /// </summary>
        private void setDesignMode(Control control, bool mode)
        {
            // Recursion stops at each AdHocControl child, because setting its DesignMode runs its
            // own setter, which carries on down its subtree.
            foreach (Control c in control.Controls)
            {
                if (c is AdHocControl)
                {
                    ((AdHocControl)c).DesignMode = mode;
                }
                else
                    setDesignMode(c, mode);
            }
        }
        /// <summary>
        /// Gets/sets whether the control renders its design mode or not, by default this property's value 
        /// is determined by the "[ID]_DesignMode" request parameter value. Also, if this parameter is not present, it is set to 
        /// true, which means all controls will render their report design mode user interface.
        /// </summary>

        private object designMode;
        public bool DesignMode
        {
            get 
            {
                // The backing field is an object, so null means the value has not been resolved
                // for this request yet.
                if (designMode == null)
                {
                    object paramValue = Page.Request.Params[this.ID + "_DesignMode"];

                    if (paramValue == null)
                    {
                        // Goes through the setter rather than the field so nested controls get the
                        // same value.
                        this.DesignMode = true;
                    }
                    else
                    {
                        // bool.Parse accepts only "true" or "false", ignoring case and surrounding
                        // spaces; any other value throws FormatException.
                        this.DesignMode = bool.Parse(paramValue.ToString());
                    }
                }

                return (bool)designMode; 
            }
            set 
            { 
                this.designMode = value;
                setDesignMode(this, value);
            }
        }

        /// <summary>
        /// Do not remove this call to the base class.
        /// </summary>
        protected override void  OnInit(EventArgs e)
        {
            // Settings must be loaded first, because the checks and path handling below read
            // AdHocSettings.
            AdHocSettings.LoadOnce();

            this.EnableViewState = false;

            if (LicenseManager.GetCurrentLicenseKey() != null && LicenseManager.GetCurrentLicenseKey().OldKey)
            {
                throw new Exception("This version of the DLL requires a newer key.");
            }

            if (LicenseManager.GetCurrentLicenseKey() != null && LicenseManager.GetCurrentLicenseKey().OldDll)
            {
                throw new Exception("This version of the key requires a newer DLL.");
            }

            // Example: a request to /app/view.aspx gives everything before "/view.aspx" as the
            // root passed to Utility.SetAllPath.
            if (AdHocSettings.AutomaticalySetPath && AdHocSettings.ResponseServer == "rs.aspx")
            {
                string url = HttpContext.Current.Request.Url.ToString();
                int index = url.LastIndexOfAny(new char[] { '/', '\\' });
                if (index > 0)
                {
                    string rootUrl = url.Substring(0, index);
                    Utility.SetAllPath(rootUrl);
                }
            }

            base.OnInit(e);

            // Records in the request cache that a report is loaded when an "output" parameter is
            // present, before Utility.LoadReport runs.
            if (HttpContext.Current.Request["output"] != null)
            {
                AdHocCache.SetValue(Scope.Request, "ReportLoaded", "true");
            }

            if (Utility.LoadReport(Page))
            {
                this.AfterReportLoaded();
            }
        }

        /// <summary>
        /// Hook for subclasses, called from OnInit only when Utility.LoadReport returns true; it
        /// does nothing by default.
        /// </summary>
        protected virtual void AfterReportLoaded()
        {
            
        }

        /// <summary>
        /// Main function that creates all embedded controls and renders HTML.
        /// </summary>
        /// <param name="writer"></param>
        protected override void  Render(HtmlTextWriter writer)
        {
            this.EnsureChildControls();

            // With hideall=true, nothing is rendered: the content is cleared, the request is
            // completed and the page is hidden.
            if (this.Page != null && Page.Request["hideall"] == "true")
            {
                var oldReportSet = AdHocContext.CurrentReportSet;
                AdHocContext.CurrentReportSet = oldReportSet;
                Page.Response.ClearContent();
                HttpContext.Current.ApplicationInstance.CompleteRequest();
                Page.Visible = false;
                return;
            }

            var cacheKey = "Teltera.AdHoc.IsStartupScriptsRendered";
            var renderedState = AdHocCache.GetValue(Scope.Request, cacheKey);
            if (RegisterSripts)
            {
                // The request-scoped flag lets only the first control that renders in a request
                // write the shared styles and scripts.
                if (renderedState == null || !((bool)renderedState))
                {
                    Utility.RegisterResponseServerScript("Utility");
                    Utility.RegisterResponseServerScript("ReportingServices");

                    if (this.Page != null)
                    {
                        //register css and script references
                        writer.Write(Utility.RenderStyles());
                        writer.Write(AdHocContext.ScriptCollector.RenderScripts());

                        // The flag is set only when the output was actually written, so a control
                        // without a Page leaves the job to a later control.
                        AdHocCache.SetValue(Scope.Request, cacheKey, true);
                    }
                }
            }

            // This changes the shared culture object, not a copy local to this control.
            if (AdHocSettings.Culture.DateTimeFormat.Calendar.GetType() != typeof(GregorianCalendar))
            {
                AdHocSettings.Culture.DateTimeFormat.Calendar = new GregorianCalendar();
            }

            base.Render(writer);

            if (HttpContext.Current != null)
            {
                object uStorageTimeZone =
                    StaticSharedStorage.Entity("IZR_TimeZone");
                if (uStorageTimeZone == null)
                    uStorageTimeZone = AdHocContext.Storage["IZR_TimeZone"];

                if (uStorageTimeZone == null)
                {
                    string script = String.Format( @"
						<script language='javascript' type='text/javascript'>
							function GetTimeZone() {{
								if (typeof AjaxRequest !== 'function')
									return;
								var myDate = new Date(2000, 1, 1);
								var timeZone = -(myDate.getTimezoneOffset());
								var requestString = 'wscmd=settimezone&wsarg0=' + timeZone;
								AjaxRequest('{0}', requestString, null, null, 'SetTimezone');
								EBC_SetOffsetForSheduler(timeZone);
							}}
							window.onload = GetTimeZone;
						</script>", AdHocSettings.ResponseServer);
                    // Storing 0 marks the time zone as pending so the script is not sent again;
                    // the per-context storage is used when shared storage refuses the entry.
                    if (!StaticSharedStorage.TrySetEntity("IZR_TimeZone", 0))
                        AdHocContext.Storage["IZR_TimeZone"] = 0;

                    writer.Write(script);
                }
            }

            // Writes the field directly so an unread DesignMode defaults to true without being
            // pushed to the children; the hidden field carries the value back to the getter on the
            // next request.
            if (designMode == null) designMode = true;
            if (Page != null)
            {
                Utility.RegisterHiddenField(this, this.ID + "_DesignMode", designMode.ToString());
            }
        }
        /// <summary>
        /// Subclasses can set this to false to skip style and script registration in Render.
        /// </summary>
        protected bool RegisterSripts = true;
    }

}
