/*
 * Tells the Innovator server about a vault event for a list of file ids. SendInitiatingEvent reads
 * the vault id, credentials and database from the current request and builds a VaultServerEvent
 * Item. It copies the request cookies into a per-instance cookie container and sends the Item
 * asynchronously with auto-authentication. When that request completes, the callback sends a
 * synchronous logoff using the same data object and cookies. SetHeaders serves both requests, and
 * InitiatingEventData's mutable fields switch the action and header between them.
 */
using Aras.Net;
using Aras.Server.Vault.Utils;
using Aras.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using IomRequestSender = Aras.IOM.IRequestSender;

namespace Aras.Server.Vault
{
    internal class VaultServerEventManager
    {
        private readonly IHttpContext _context;
        private readonly IomRequestSender _requestSender;
        private readonly string _innovatorServerUrl;

        /// <summary>
        /// Copies the server URL, HTTP context and request sender from the vault server once, at
        /// construction.
        /// </summary>
        internal VaultServerEventManager(VaultServer vaultServer)
        {
            _innovatorServerUrl = vaultServer.InnovatorServerUrl;
            _context = vaultServer.Context;
            _requestSender = vaultServer.RequestSender;
        }

        internal void SendInitiatingEvent(List<string> idlist, NotificationEventType notificationType, string userToken = null)
        {
            // An empty id list sends nothing.
            if(!idlist.Any())
            {
                return;
            }

            var httpRequest = _context.Request;
            string vaultId = null;
            string userName = null;
            string password = null;
            string dataBase = null;

            // OnDemand prefers the header and falls back to the form. OnChange prefers the form and
            // falls back to the header. Any other event type leaves vaultId null, and nothing is
            // sent.
            if (notificationType == NotificationEventType.OnDemand)
            {
                vaultId = httpRequest.Params.Get("VAULTID");
                userName = httpRequest.Headers.Get("AUTHUSER") ?? httpRequest.Form.Get("AUTHUSER");
                password = httpRequest.Headers.Get("AUTHPASSWORD") ?? httpRequest.Form.Get("AUTHPASSWORD");
                dataBase = httpRequest.Params.Get("dbName") ?? httpRequest.Params.Get("DATABASE");
            }
            else if (notificationType == NotificationEventType.OnChange)
            {
                vaultId = httpRequest.Form.Get("VAULTID") ?? httpRequest.Headers.Get("VAULTID");
                userName = httpRequest.Form.Get("AUTHUSER") ?? httpRequest.Headers.Get("AUTHUSER");
                password = httpRequest.Form.Get("AUTHPASSWORD") ?? httpRequest.Headers.Get("AUTHPASSWORD");
                dataBase = httpRequest.Form.Get("DATABASE") ?? httpRequest.Headers.Get("DATABASE");
            }

            // With no vault id, nothing is sent.
            if (string.IsNullOrEmpty(vaultId))
            {
                return;
            }

            // The vault id is XML-escaped before insertion, and the ids are joined with commas;
            // for example, A and B give idlist='A,B'.
            var soap = string.Format(CultureInfo.InvariantCulture,
                "<Item type='File' action='VaultServerEvent' idlist='{0}' event='{1}'>" +
                "\t<Relationships>" +
                "\t\t<Item type='Located'>" +
                "\t\t\t<related_id>" +
                "\t\t\t\t<Item type='Vault' id='{2}'/>" +
                "\t\t\t</related_id>" +
                "\t\t</Item>" +
                "\t</Relationships>" +
                "</Item>",
                string.Join(",", idlist),
                NotificationEventHelper.EventName(notificationType),
                System.Security.SecurityElement.Escape(vaultId));

            var cookieContainerProvider = CookieContainerProviderFactory.GetPerInstanceCookieContainerProvider();
            // The incoming request's cookies go into this container. The event call and the later
            // logoff share the container, so both send them.
            cookieContainerProvider.CookieContainer.Add(HttpUtilities.GetCookieCollectionFromRequest(httpRequest.HttpRequest, true));

            // The first request uses SOAP action "ApplyItem" with AutoAuth on.
            // OnCompleteInitiatingEvent runs when it completes.
            Utils.Utils.SendAsyncRequest(_requestSender, new Uri(_innovatorServerUrl), soap, cookieContainerProvider, OnCompleteInitiatingEvent, SetHeaders, new InitiatingEventData(cookieContainerProvider, "ApplyItem", userName, password, dataBase, true, userToken));
        }

        /// <summary>
        /// Used for both requests. The LIKEVALIDATEUSER header is added only while AutoAuth is
        /// true, which is never the case for the logoff.
        /// </summary>
        private static void SetHeaders(HttpWebRequest wReq, Object data)
        {
            InitiatingEventData headerData = (InitiatingEventData)data;
            Utils.Utils.SetStandardHeaders(wReq, headerData.SoapAction, headerData.UserToken);
            if (headerData.AutoAuth)
            {
                wReq.Headers.Add("LIKEVALIDATEUSER", "1");
            }
        }

        /// <summary>
        /// Reuses the same data object, switching it to "Logoff" with AutoAuth off. The logoff goes
        /// out synchronously on the callback's thread with skip_unlock='1'.
        /// </summary>
        private void OnCompleteInitiatingEvent(AsyncResponseState result)
        {
            InitiatingEventData data = (InitiatingEventData)result.Data;
            data.SoapAction = "Logoff";
            data.AutoAuth = false;
            Uri uri = new Uri(_innovatorServerUrl);
            Utils.Utils.SendSyncRequest(_requestSender, uri, "<logoff skip_unlock='1'/>", data.CookieContainerProvider, SetHeaders, data);
        }

        /// <summary>
        /// Header data plus the shared cookie container and user token. AutoAuth is the only
        /// mutable member, so the logoff can turn it off.
        /// </summary>
        private class InitiatingEventData : HttpHeaderData
        {
            internal readonly ICookieContainerProvider CookieContainerProvider;
            internal readonly string UserToken;
            internal bool AutoAuth;

            internal InitiatingEventData(ICookieContainerProvider cookieContainerProvider, string soapAction, string user, string pwd, string db, bool autoAuth, string userToken)
                : base(soapAction, user, pwd, db)
            {
                CookieContainerProvider = cookieContainerProvider;
                AutoAuth = autoAuth;
                UserToken = userToken;
            }
        }
    }
}
