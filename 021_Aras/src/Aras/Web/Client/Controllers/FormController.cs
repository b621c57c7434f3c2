/*
 * Serves rendered form markup and PDF content through a post-then-get exchange, with Session as a
 * one-time store between the two requests. PostForm builds a FormRenderModel from AML and JSON
 * strings, renders the FormInstance view and stores it under a key made from the JSInfo fields.
 * GetForm rebuilds the same key from its own arguments, returns the stored markup once and removes
 * it. The two PDF actions do the same for base64 data under a key the caller chooses. PostField
 * renders one field directly and keeps no state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using Aras.Client.Core;
using Models;
using Models.AML.ItemTypes;
using Models.AML.ItemTypes.Custom;
using Models.Helpers;

namespace Aras.Web.Client.Controllers
{
    public class FormController : Controller
    {
        [HttpGet]
        public ActionResult Index()
        {
            return View("Index");
        }

        /// <summary>
        /// The Required session mode is read by CustomControllerFactory when that factory creates
        /// this controller. A null or invalid argument is reported as ArgumentNullException.
        /// </summary>
        [HttpGet]
        [ActionSessionState(SessionStateBehavior.Required)]
        public ActionResult GetForm(JSInfo arguments)
        {
            if (arguments == null || !ModelState.IsValid)
            {
                throw new ArgumentNullException("arguments");
            }

            if (string.IsNullOrEmpty(arguments.FormId))
            {
                return new HttpNotFoundResult("Form ID is not specified. Please check input data.");
            }

            var keyInCacheForForm = GetCacheKey(arguments);

            // A missing entry gives a 404 with no message; this includes one already fetched,
            // because each fetch removes it.
            object cachedForm = Session[keyInCacheForForm];
            if (cachedForm == null)
            {
                return new HttpNotFoundResult();
            }

            Session.Remove(keyInCacheForForm);
            // Edit and view forms are never cached. Other modes may be cached privately for a
            // year, and the arguments that make up the key carry the form and item type
            // modification dates.
            switch (arguments.Mode)
            {
                case "edit_form":
                case "view_form":
                    Response.Cache.SetCacheability(HttpCacheability.NoCache);
                    break;
                default:
                    // http://www.ietf.org/rfc/rfc2616.txt
                    // max-age = 31536000, 'max-age' is expressed in seconds, and 31536000 seconds is (60 * 60 * 24 * 365) == one year
                    Response.Cache.SetCacheability(HttpCacheability.Private);
                    Response.Cache.AppendCacheExtension(string.Format(System.Globalization.CultureInfo.InvariantCulture, "max-age={0}", 31536000));
                    break;
            }

            return this.Content(cachedForm.ToString());
        }

        /// <summary>
        /// Stores the rendered form for a later GetForm. Bind limits binding to the listed string
        /// properties, and ValidateInput(false) lets their AML and markup through request
        /// validation.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        [ActionSessionState(SessionStateBehavior.Required)]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        public ActionResult PostForm([Bind(Include = "JSInfo,FormInfo,AllLanguages,ItemTypeInfo,ListInfo,FilterListInfo,ForeignInfo,ResourceInfo")]FormPostModel arguments)
        {
            if (arguments == null || !ModelState.IsValid)
            {
                throw new ArgumentNullException("arguments");
            }

            // The key comes from the JSInfo inside the posted AML, so GetForm must send the same
            // seven values to find this entry.
            var jSInfo = SerializeUtils.GetItemFromAml<JSInfo>(arguments.JSInfo);

            var viewModelForForm = new FormRenderModel
            {
                FormInfo = SerializeUtils.GetItemFromAml<Form>(arguments.FormInfo),
                AllLanguages = SerializeUtils.GetItemFromAml<Item>(arguments.AllLanguages).Relationships.Items.Select(item => (Language)item).ToList(),
                ItemTypeInfo = string.IsNullOrEmpty(arguments.ItemTypeInfo) ? new ItemType { IsNull = true } : SerializeUtils.GetItemFromAml<ItemType>(arguments.ItemTypeInfo),
                ListInfo = SerializeUtils.GetItemFromAml<Item>(arguments.ListInfo).Relationships.Items.ToList(),
                FilterListInfo = SerializeUtils.GetItemFromAml<Item>(arguments.FilterListInfo).Relationships.Items.ToList(),
                ForeignInfo = JsonDictionary<Property>.ParseDictionary(arguments.ForeignInfo),
                ResourceInfo = JsonDictionary<string>.ParseDictionary(arguments.ResourceInfo),
                JSInfo = jSInfo
            };

            var keyInCacheForForm = GetCacheKey(jSInfo);
            // A later post with the same key overwrites the earlier rendering.
            Session[keyInCacheForForm] = this.ViewRender("FormInstance", viewModelForForm);

            // The client only gets an acknowledgment; it fetches the markup itself through
            // GetForm.
            return Json("ok");
        }

        /// <summary>
        /// Accepts any HTTP verb and carries no session attribute. It renders the FieldMain partial
        /// for one field from the same kinds of AML and JSON inputs PostForm uses, taking the mode
        /// from the posted JSInfo.
        /// </summary>
        [ValidateInput(false)]
        public ActionResult PostField(FieldPostModel arguments)
        {
            if (arguments == null || !ModelState.IsValid)
            {
                throw new ArgumentNullException("arguments");
            }

            var jSInfo = SerializeUtils.GetItemFromAml<JSInfo>(arguments.JSInfo);

            var field = SerializeUtils.GetItemFromAml<Field>(arguments.FieldInfo);

            var property = string.IsNullOrEmpty(arguments.PropInfo) ? new Property { IsNull = true } : SerializeUtils.GetItemFromAml<Property>(arguments.PropInfo);

            var mode = jSInfo.Mode;

            var itemtype = string.IsNullOrEmpty(arguments.ItemTypeInfo) ? new ItemType { IsNull = true } : SerializeUtils.GetItemFromAml<ItemType>(arguments.ItemTypeInfo);

            var commonInfoToDrawField = new FieldToDrawCommonInfo
            {
                AllLanguages = SerializeUtils.GetItemFromAml<Item>(arguments.AllLanguages).Relationships.Items.Select(item => (Language)item).ToList(),
                ForeignInfo = JsonDictionary<Property>.ParseDictionary(arguments.ForeignInfo),
                JSInfo = jSInfo,
                FilterListInfo = SerializeUtils.GetItemFromAml<Item>(arguments.FilterListInfo).Relationships.Items.ToList(),
                ListInfo = SerializeUtils.GetItemFromAml<Item>(arguments.ListInfo).Relationships.Items.ToList(),
                ResourceInfo = JsonDictionary<string>.ParseDictionary(arguments.ResourceInfo)
            };

            var fieldToDraw = new FieldToDraw(field.FieldType, 0, 0, field, itemtype, property, mode, commonInfoToDrawField);

            var result = this.View("Partial/FieldMain", fieldToDraw);

            return result;
        }

        /// <summary>
        /// Joins FormId, Mode, ItemTypeId, LanguageCode, DatabaseHash and both modification dates
        /// with semicolons in invariant culture. F1, edit_form, IT1, en, H, D1, D2 give
        /// F1;edit_form;IT1;en;H;D1;D2, and a null field becomes an empty segment.
        /// </summary>
        private static string GetCacheKey(JSInfo arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException("arguments");
            }

            var cacheKey = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                         "{0};{1};{2};{3};{4};{5};{6}",
                                         arguments.FormId,
                                         arguments.Mode,
                                         arguments.ItemTypeId,
                                         arguments.LanguageCode,
                                         arguments.DatabaseHash,
                                         arguments.FormLastModifiedDate,
                                         arguments.ItemTypeLastModifiedDate);
            return cacheKey;
        }

        /// <summary>
        /// Keeps the posted base64 PDF in session under the caller's CacheKey, overwriting any
        /// earlier value. Invalid model state is thrown as a ValidationException that lists every
        /// error message.
        /// </summary>
        [HttpPost]
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames",MessageId = "string")]
        [ValidateInput(false)]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly")]
        [ActionSessionState(SessionStateBehavior.Required)]
        public ActionResult PostPdfFromBase64([Bind(Include = "Base64String,CacheKey")] PdfFromBase64ModelPost pdfFromBase64Model)
        {
            if (pdfFromBase64Model == null)
            {
                throw new ArgumentNullException("pdfFromBase64Model");
            }

            if (!ModelState.IsValid)
            {
                throw new System.ComponentModel.DataAnnotations.ValidationException(string.Join(", ", ModelState.Values.SelectMany(error => error.Errors.Select(message => message.ErrorMessage))));
            }

            Session[pdfFromBase64Model.CacheKey] = pdfFromBase64Model.Base64String;
            // A null result from an MVC action sends an empty response.
            return null;
        }

        /// <summary>
        /// Returns the stored PDF once, as a download named OutputFileName. The entry is removed
        /// before decoding, and a missing or empty entry gives a 404.
        /// </summary>
        [HttpGet]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly")]
        [ActionSessionState(SessionStateBehavior.Required)]
        public ActionResult GetPdfFromBase64(PdfFromBase64ModelGet pdfFromBase64Model)
        {
            if (pdfFromBase64Model == null)
            {
                throw new ArgumentNullException("pdfFromBase64Model");
            }

            if (!ModelState.IsValid)
            {
                throw new System.ComponentModel.DataAnnotations.ValidationException(string.Join(", ", ModelState.Values.SelectMany(error => error.Errors.Select(message => message.ErrorMessage))));
            }

            var cachedPdf = Session[pdfFromBase64Model.CacheKey];
            if (cachedPdf != null)
            {
                Session.Remove(pdfFromBase64Model.CacheKey);
                var base64 = cachedPdf.ToString();
                if (!string.IsNullOrEmpty(base64))
                {
                    //Prevent caching of pdf files for Chrome v.61+.
                    //Cache-Control: private directive is not enough.
                    //Chrome cache partially loaded and saved pdf content.
                    Response.Cache.SetCacheability(HttpCacheability.NoCache);
                    // Strips a data URL prefix so that only base64 text remains.
                    base64 = base64.Replace("data:application/pdf;base64,", string.Empty);
                    // Turns spaces back into plus signs, since form or URL encoding may turn them
                    // into spaces; malformed base64 makes FromBase64String throw.
                    base64 = base64.Replace(' ', '+');
                    var bytes = System.Convert.FromBase64String(base64);
                    return File(bytes, "application/pdf", pdfFromBase64Model.OutputFileName);
                }
            }

            return new HttpNotFoundResult();
        }
    }
}
