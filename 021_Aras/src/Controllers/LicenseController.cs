/*
 * Holds a rendered license form in session between two requests. A POST renders the posted data
 * into the "LicenseForm" view and stores the output under a key built from the action name and the
 * activation key. A later GET with the same pair returns that HTML once and then deletes it, so
 * the POST must come first.
 */
using Aras.Client.Core;
using Aras.Cryptography;
using Aras.OAuth.Configuration;
using Aras.Web.Configuration;
using Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.ComponentModel.DataAnnotations;

namespace Controllers
{
    public class LicenseController : Controller
    {
        [AcceptVerbs(HttpVerbs.Post)]
        [Aras.Client.Core.ActionSessionState(System.Web.SessionState.SessionStateBehavior.Required)]
        public ActionResult PostLicenseForm([Bind(Include = "ActionName,ActivationKey" + ",PostData")] LicenseFormModelPost model)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            if (!ModelState.IsValid)
            {
                throw new ValidationException(string.Join(", ", ModelState.Values.SelectMany(error => error.Errors.Select(message => message.ErrorMessage))));
            }

            // The key is the two values joined by a semicolon: action "A" and activation key "k1"
            // give "A;k1". The GET must send exactly the same pair to find the entry.
            string cacheKey = GetCacheKey(model.ActionName, model.ActivationKey);

            Session[cacheKey] = this.ViewRender<object>("LicenseForm", model.PostData);
            // Returns null, so the POST sends back no view content; its only effect is the session
            // entry.
            return null;
        }
        [AcceptVerbs(HttpVerbs.Get)]
        [Aras.Client.Core.ActionSessionState(System.Web.SessionState.SessionStateBehavior.Required)]
        public ActionResult GetLicenseForm(LicenseFormModelGet model)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            string cacheKey = GetCacheKey(model.ActionName, model.ActivationKey);
            object htmlObj = Session[cacheKey];

            // A missing entry returns 404 before the model state is checked. The entry is missing
            // when there was no prior POST, when the form was already fetched, or when the request
            // comes from another session.
            if (htmlObj == null)
            {
                return new HttpNotFoundResult();
            }

            if (!ModelState.IsValid)
            {
                throw new ValidationException(string.Join(", ", ModelState.Values.SelectMany(error => error.Errors.Select(message => message.ErrorMessage))));
            }

            // The entry is removed before the content is returned, so each stored form can be
            // fetched only once.
            Session.Remove(cacheKey);

            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            Response.ContentEncoding = System.Text.Encoding.UTF8;
            Response.ContentType = "text/html";
            return Content(htmlObj.ToString());
        }

        private static string GetCacheKey(string actionName, string activationKey)
        {
            return actionName + ";" + activationKey;
        }
    }
}
