/*
 * Serves one vault HTTP request from start to finish. VaultServerMain first loads the vault
 * configuration into application state under the application lock. VaultServerMainImplementation
 * then gets a controller for the HTTP method. That controller fills the shared request state
 * (database, credentials or token info, SOAP action and transaction) and receives the dispatch on
 * the SOAP action. The helper methods forward AML to the server at InnovatorServerUrl with extra
 * headers and a shared cookie container, keep transactions in HttpRuntime.Cache and move uploaded
 * files into place. Any SoapFaultException or other exception is caught at the top and written out
 * as a SOAP fault response.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Formatters.Soap;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Xml;
using Aras.Cryptography;
using Aras.Diagnostics;
using Aras.Net;
using Aras.OAuth.Model;
using Aras.OAuth.TokenClient;
using Aras.OAuth.TokenValidation;
using Aras.Server.Vault.Configuration;
using Aras.Server.Vault.Cryptography;
using Aras.Server.Vault.Exceptions;
using Aras.Server.Vault.HttpMethodController;
using Aras.Server.Vault.Interface;
using Aras.Server.Vault.Transaction;
using Aras.Server.Vault.Utils;
using Aras.Utils;
using Aras.Web.Configuration;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Veracode.Attributes;

namespace Aras.Server.Vault
{
    public class VaultServer
    {
        /// <summary>
        /// Application-state keys. InitApplicationBehavior writes them and
        /// BaseHttpMethodControllerInitVariablesBehavior reads them on each request, so the two
        /// sides must keep the same strings.
        /// </summary>
        internal const string AppFailedReasonFlag = "Fail Reason";
        internal const string InitAppFailedFlag = "Init failed";
        internal const string InnServerUrlAppVar = "AppServerURL";
        /// <summary>
        /// Static, so MoveFilesToPermanentContainer serializes file moves across every VaultServer
        /// instance in the process, not only within one request.
        /// </summary>
        static object _syncLock = new object();

        /// <summary>
        /// Caches one token endpoint per server URL for the life of the process, so discovery runs
        /// at most once per URL apart from races where GetOrAdd may run the factory more than once.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Uri> _oauthServerByInnServer
            = new ConcurrentDictionary<string, Uri>();

        internal readonly IDirectoryInfoFactory DirectoryFactory;
        internal readonly IFileStreamFactory FileStreamFactory;
        internal readonly IHttpMethodControllerInitVariablesBehaviorFactory HttpMethodControllerInitVariableBehaviorFactory;
        internal readonly IHttpRequest Request;
        internal readonly IHttpResponse Response;

        private readonly IHttpApplicationState _application;
        private readonly BaseInitApplicationBehavior _applicationInitBehavior;
        private readonly IAuthenticationBrokerFactory _authenticationBrokerFactory;
        private readonly IXmlLoader _xmlLoader;
        internal IHttpContext Context;
        internal string DatabaseName;
        /// <summary>
        /// Holds the parsed request body. GetTransactionFilesForProcessing edits the File items in
        /// place before the document is forwarded.
        /// </summary>
        internal XmlDocument InDom;
        internal string InnovatorServerUrl;
        /// <summary>
        /// The last fault document written by either SendErrorAndStop overload, kept after the
        /// response is written.
        /// </summary>
        internal XmlDocument LastXMLErrorResponse;
        private Aras.Net.ICookieContainerProvider _ccProvider;
        private string _fileToken;
        private IHttpMethodController _httpMethodController;
        /// <summary>
        /// Set by SetHeadersCallback after any non-logoff request goes out; CloseInnovatorSession
        /// sends a logoff only while it is true.
        /// </summary>
        private bool _innovatorSessionStarted;
        private XmlDocument _systemCreateLocatedRelationship;
        /// <summary>
        /// The transaction for this request, either created by BeginTransaction or looked up from
        /// the cache by the TRANSACTIONID header or form field.
        /// </summary>
        internal VaultTransaction Transaction;
        private string _userName;
        private string _userPassword;
        private TokenValidationInfo _tokenValidationInfo;

        /// <summary>
        /// Public entry point: wraps the ASP.NET context and uses the default factories through the
        /// private constructor.
        /// </summary>
        public VaultServer(HttpContext callingContext) : this(new WrappedHttpContext(callingContext))
        {
        }

        /// <summary>
        /// Injection constructor. A non-null requestSender is used as given; a null one makes
        /// RequestSender build a sender lazily from the credentials known at first use.
        /// </summary>
        internal VaultServer(IHttpContext callingContext, IDirectoryInfoFactory dirFactory,
            IFileStreamFactory fsFactory,
            IHttpMethodControllerInitVariablesBehaviorFactory httpMethodControllerInitVariableBehaviorFactory,
            IAuthenticationBrokerFactory authenticationBrokerFactory,
            VaultServer.BaseInitApplicationBehavior appInitBehavior,
            IXmlLoader xmlLoader, Aras.IOM.IRequestSender requestSender)
        {
            if (callingContext == null)
            {
                // Fails before any field is set, because each other field is read from the
                // context.
                throw new ArgumentException("Constructor can't be called with Null argument");
            }

            Context = callingContext;
            _application = Context.Application;
            Request = Context.Request;
            Response = Context.Response;
            DirectoryFactory = dirFactory;
            FileStreamFactory = fsFactory;
            _applicationInitBehavior = appInitBehavior;
            HttpMethodControllerInitVariableBehaviorFactory = httpMethodControllerInitVariableBehaviorFactory;
            _authenticationBrokerFactory = authenticationBrokerFactory;
            _xmlLoader = xmlLoader;
            // Both documents start empty so later code can load into them or add to them without
            // null checks.
            InDom = XmlUtils.CreateXmlDocument();
            OutDom = XmlUtils.CreateXmlDocument();
            _requestSender = requestSender;
        }

        private VaultServer(IHttpContext callingContext)
            : this(callingContext
                , new WrappedDirectoryFactory()
                , new FileStreamFactory()
                , new HttpMethodControllerInitVariablesBehaviorFactory()
                , new AuthenticationBrokerFactory()
                , new InitApplicationBehavior(callingContext.Application), new XmlLoader(), null)
        {
        }

        internal string SoapAction { get; set; }
        /// <summary>
        /// Resolves the OAuth token endpoint by asking the server at InnovatorServerUrl for its
        /// discovery info, then caches the result in the static dictionary under that URL.
        /// </summary>
        private Uri TokenEndpoint
        {
            get
            {
                return _oauthServerByInnServer.GetOrAdd(InnovatorServerUrl, (innovatorServerUrl) =>
                {
                    var provider = new ServerDiscoveryInfoProvider(innovatorServerUrl);
                    var info = provider.Get();

                    return info.TokenEndpoint;
                });
            }
        }
        private Aras.IOM.IRequestSender _requestSender;
        /// <summary>
        /// Built once on first use and then reused. Changing the credentials afterwards has no
        /// effect unless _requestSender is reset, which is why ValidateAdminUserPwd saves and
        /// restores it.
        /// </summary>
        internal Aras.IOM.IRequestSender RequestSender
        {
            get
            {
                if (_requestSender == null)
                {
                    Aras.IOM.IAuthenticator authenticator = null;
                    // With validated token info the sender presents the caller's bearer token and
                    // can obtain an impersonation token for the same user and database from
                    // TokenEndpoint; otherwise it sends user name, password and database as auth
                    // headers.
                    if (_tokenValidationInfo != null)
                    {
                        var user = _tokenValidationInfo.User;
                        var database = _tokenValidationInfo.Database;

                        var accessToken = _tokenValidationInfo.Token;
                        var protocolType = _tokenValidationInfo.ProtocolType;

                        var tokenProvider = Aras.OAuth.TokenClient.TokenProviderFactory
                            .CreateImpersonateTokenProvider(TokenEndpoint, user, database);

                        authenticator = new Aras.IOM.BearerTokenAuthenticator(accessToken, tokenProvider, protocolType);
                    }
                    else
                    {
                        authenticator = new Aras.IOM.AuthHeadersAuthenticator(_userName, _userPassword, DatabaseName);
                    }

                    _requestSender = new Aras.IOM.AuthenticatedRequestSender(authenticator);
                }

                return _requestSender;
            }
        }
        internal XmlDocument OutDom { get; private set; }

        /// <exception cref="SoapFaultException">Authentication failed</exception>
        private void AuthenticateUser(bool mustBeVAdmin)
        {
            // The administrative SOAP actions call this with true unless a VREPLICATION header is
            // present, so only the exact, case-sensitive user name vadmin passes that path.
            if (mustBeVAdmin && !string.Equals(_userName, "vadmin", StringComparison.Ordinal))
            {
                throw new SoapFaultException("Authentication failed");
            }

            var validateUserRequest = XmlUtils.CreateXmlDocument();
            MakeResponseMessage(validateUserRequest, "ValidateUser");
            SendRequestToInnovatorServer(validateUserRequest, "ValidateUser", OutDom);
            // On success the session opened by the check is closed in the background; a fault
            // throws before this line, so no logoff is sent in that case.
            CloseInnovatorSession(true);
        }

        /// <exception cref="SoapFaultException">Missing argument</exception>
        internal static void SendErrorAndStopMissing(string missingThing)
        {
            throw new SoapFaultException(missingThing + " is not specified.", HttpStatusCode.NotFound);
        }

        /// <summary>
        /// Returns true for names that cannot serve as one path component: empty, ".", "..", or any
        /// name containing a backslash, slash or colon. Example: "report.pdf" is false and "a/b" is
        /// true.
        /// </summary>
        private static bool Nastynamep(string str)
        {
            if (Operators.CompareString(str, string.Empty, false) == 0)
            {
                return true;
            }

            if (Operators.CompareString(str, ".", false) == 0)
            {
                return true;
            }

            if (Operators.CompareString(str, "..", false) == 0)
            {
                return true;
            }

            if (str.IndexOf('\\') >= 0)
            {
                return true;
            }

            if (str.IndexOf('/') >= 0)
            {
                return true;
            }

            if (str.IndexOf(':') >= 0)
            {
                return true;
            }

            return false;
        }

        [FilePathCleanser]
        internal static string CheckFilePathComponent(string name, string str, HttpStatusCode httpStatus = 0)
        {
            if (Nastynamep(str))
            {
                throw new SoapFaultException("Illegal characters in " + name, httpStatus);
            }

            return str;
        }

        /// <summary>
        /// Parses the LocatedTemplate application value once per VaultServer instance and returns a
        /// deep clone each time. Every file therefore gets its own element, with action set to add,
        /// which the caller imports into InDom.
        /// </summary>
        private XmlElement CreateLocatedRelationship()
        {
            if (_systemCreateLocatedRelationship == null)
            {
                if (_application["LocatedTemplate"] == null)
                {
                    throw new SoapFaultException("CreateLocatedRelationship: Template for Located is absent");
                }

                _systemCreateLocatedRelationship = XmlUtils.CreateXmlDocument();
                XmlHelper.LoadXml(_systemCreateLocatedRelationship, Conversions.ToString(_application["LocatedTemplate"]));
            }

            var xmlElement = (XmlElement) _systemCreateLocatedRelationship.DocumentElement.CloneNode(true);
            xmlElement.SetAttribute("action", "add");
            return xmlElement;
        }

        internal string GetUserTokenForTransaction(VaultTransaction vaultTran, XmlDocument inDom)
        {
            // The XPath needs an action attribute that is neither add nor create, because an XPath
            // != test against a missing attribute is false, so items without an action are not
            // matched. Only the first matching File item is used.
            var xmlNode = inDom.SelectSingleNode("//*[self::ApplyItem or self::AML]/Item[@type='File' and @action!='add' and @action!='create']");
            if (xmlNode != null)
            {
                // Uses the comma-separated idlist when it is present, otherwise the single id.
                // Example: idlist="A,B" passes "A,B" on, and id="C" passes "C".
                var list = xmlNode.Attributes["idlist"] != null
                    ? xmlNode.Attributes["idlist"].Value.Split(',').ToList()
                    : new List<string>(new[] { xmlNode.Attributes["id"].Value });

                return GetUserTokenForTransaction(vaultTran, string.Join(",", list));
            }

            return null;
        }

        /// <exception cref="SoapFaultException"> User token validation fails.</exception>
        internal string GetUserTokenForTransaction(VaultTransaction vaultTransaction, string filesIds)
        {
            string soapFaultExceptionMessage = null;
            if (!string.IsNullOrEmpty(_fileToken))
            {
                var parameters = new FileDownloadParameters()
                {
                    fileId = filesIds,
                    dbName = DatabaseName
                };

                // The broker's base address is InnovatorServerUrl with its last 20 characters
                // removed, so that URL must be at least 20 characters long here.
                string serverUrl = InnovatorServerUrl.Remove(InnovatorServerUrl.Length - 20);

                using (var broker = _authenticationBrokerFactory.CreateBroker(new Uri(serverUrl), _ccProvider.CookieContainer))
                {
                    soapFaultExceptionMessage = broker.ValidateFileDownloadTokenAndPromote(_fileToken, parameters, _userName, _userPassword);
                }
            }
            else
            {
                // SecurityElement.Escape keeps quotes and angle brackets in the ids from breaking
                // the attribute in the AML string.
                var permissionsResponse = SendRequestToInnovatorServer($"<Item type='File' action='VaultServerCheckFilesPermissions' idlist='{SecurityElement.Escape(filesIds)}'/>", "ApplyItem");
                if (XmlUtils.HasFault(permissionsResponse))
                {
                    throw new SoapFaultException(permissionsResponse, HttpStatusCode.NotFound);
                }
            }

            // Example: "A,B" adds "A" and "B" to FilesIds; SendOnDemandEvent later reports these
            // ids.
            vaultTransaction.FilesIds.AddRange(filesIds.Split(','));
            return soapFaultExceptionMessage;
        }

        /// <summary>
        /// Creates a transaction under a new 32-hex-digit id and caches it with no expiry and
        /// NotRemovable priority. It stays cached until a CommitTransaction overload removes it,
        /// and later requests find it through TRANSACTIONID.
        /// </summary>
        internal string BeginTransaction()
        {
            var transactionId = SecureGuid.NewGuid().ToString("N");
            Transaction = new VaultTransaction(transactionId, DatabaseName);

            HttpRuntime.Cache.Add(
                transactionId,
                Transaction,
                null,
                Cache.NoAbsoluteExpiration,
                Cache.NoSlidingExpiration,
                CacheItemPriority.NotRemovable,
                null
            );
            return transactionId;
        }

        /// <summary>
        /// Deletes the transaction's folder under
        /// LocalPath/DatabaseName/.transactions/transactionId with its contents, then removes the
        /// .transactions folder as well if that left it with no files or subfolders.
        /// </summary>
        internal void RollbackTransation(string transactionId)
        {
            var transactionPath = Conversions.ToString(Context.Application["LocalPath"]);
            transactionPath = Path.Combine(transactionPath, DatabaseName, ".transactions", transactionId);
            var directoryInfo = new DirectoryInfo(transactionPath);
            if (directoryInfo.Exists)
            {
                directoryInfo.Delete(true);
                directoryInfo = directoryInfo.Parent;
                if (directoryInfo.GetFiles().Length == 0 && directoryInfo.GetDirectories().Length == 0)
                {
                    directoryInfo.Delete();
                }
            }
        }

        /// <summary>
        /// Maps file id to its latest File item. GetTransactionFilesForProcessing fills it from the
        /// request, and RefreshInformationAboutFilesAfterRequestToInnovatorServer overwrites
        /// entries with the server's reply, which UpdateFileInformationAfterVaultApplyItem then
        /// reads.
        /// </summary>
        readonly Dictionary<string, XmlNode> _informationAboutFilesAfterVaultApplyItem = new Dictionary<string, XmlNode>();

        private void RefreshInformationAboutFilesAfterRequestToInnovatorServer(XmlNode responseDom)
        {
            var xmlNodeList = responseDom.SelectNodes("//Message/Item[@type='File' and @id]");
            foreach (XmlElement xmlElement in xmlNodeList)
            {
                var attribute = xmlElement.GetAttribute("id");
                // Cloned, so later loads into the response document do not change what is stored
                // for the id.
                _informationAboutFilesAfterVaultApplyItem[attribute] = xmlElement.CloneNode(true);
            }
        }

        /// <summary>
        /// Forwards InDom under VaultApplyAml for an ApplyAML request and under VaultApplyItem for
        /// anything else, keeping the reply in OutDom and recording the returned File items.
        /// </summary>
        internal void VaultApplyAml(string soapAction)
        {
            var header = string.Equals(soapAction, "ApplyAML", StringComparison.Ordinal)
                ? "VaultApplyAml"
                : "VaultApplyItem";
            SendRequestToInnovatorServer(InDom, header, OutDom);
            RefreshInformationAboutFilesAfterRequestToInnovatorServer(OutDom);
        }

        /// <summary>
        /// Only new files (create or add) get a Located relationship, and only when the item has
        /// none yet; a Relationships element is created first if it is missing.
        /// </summary>
        private void AddLocatedRelationshipIfRequired(XmlNode fileNode, string fileAction)
        {
            if (!string.Equals(fileAction, "create", StringComparison.Ordinal) &&
                !string.Equals(fileAction, "add", StringComparison.Ordinal))
            {
                return;
            }

            var xmlNode = fileNode.SelectSingleNode("Relationships/Item[@type='Located']");
            if (xmlNode == null)
            {
                var xmlElement = (XmlElement) fileNode.SelectSingleNode("Relationships");
                if (xmlElement == null)
                {
                    xmlElement = InDom.CreateElement("Relationships");
                    fileNode.AppendChild(xmlElement);
                }

                xmlElement.AppendChild(InDom.ImportNode(CreateLocatedRelationship(), true));
            }
        }

        /// <exception cref="SoapFaultException">Unknown file action.</exception>
        internal virtual IReadOnlyCollection<TransactionDataStructure> GetTransactionFilesForProcessing(
            string transactionId)
        {
            var list = new List<TransactionDataStructure>();
            var xmlNodeList = InDom.SelectNodes("//Item[@type='File' and @id]");

            foreach (XmlElement elem in xmlNodeList)
            {
                var fileId = elem.GetAttribute("id");
                var action = elem.GetAttribute("action");
                // Registered before the switch so each id has an entry, including skipped ones,
                // for a later refresh from the server reply.
                _informationAboutFilesAfterVaultApplyItem[fileId] = elem;
                IVaultFile vaultFile;
                string fileName;
                string extension;
                string fileType;

                switch (action)
                {
                    case "":
                        elem.SetAttribute("action", "skip");
                        continue;
                    case "create":
                    case "add":
                        CheckFilePathComponent("fileID", fileId, 0);
                        // The first CreateFile, with a null name, supplies the name. That name
                        // must pass the path check before the second CreateFile uses it, so a name
                        // with a slash or ".." never reaches the vault file path.
                        vaultFile = VaultFactory.CreateFile(DatabaseName, fileId, this, null, transactionId, true);
                        fileName = vaultFile.Name;
                        CheckFilePathComponent("fileName", fileName);
                        vaultFile = VaultFactory.CreateFile(DatabaseName, fileId, this, fileName, transactionId, true);
                        AddLocatedRelationshipIfRequired(elem, action);
                        list.Add(new TransactionDataStructure(vaultFile));

                        fileType = XmlUtils.GetItemProperty(elem, "file_type");
                        var newFileName = XmlUtils.GetItemProperty(elem, "filename");
                        // The type lookup gets the item's filename property when present,
                        // otherwise the vault file's own name.
                        extension = string.IsNullOrEmpty(newFileName) ? fileName : newFileName;

                        break;
                    default:
                        throw new SoapFaultException("ProcessApplyItem: Vault Server currently does not support \"" +
                                                     action + "\" action of Files");
                    case "copyAsNew":
                        continue;
                }

                var contType = GetContType(extension, fileType);
                XmlUtils.SetItemProperty(InDom, elem, "mimetype", contType.MimeType);
                // When the lookup gives no file type id, any client-supplied file_type is removed
                // instead of being kept.
                if (string.IsNullOrEmpty(contType.FileTypeId))
                {
                    XmlUtils.RemoveItemProperty(elem, "file_type");
                }
                else
                {
                    XmlUtils.SetItemProperty(InDom, elem, "file_type", contType.FileTypeId);
                }

                SetIntegrityFileProperties(elem);
            }

            return list;
        }

        /// <summary>
        /// Commit for download-style transactions: fires the onDemand event for the collected ids,
        /// then drops the transaction from the cache.
        /// </summary>
        internal void CommitTransaction(string transactionId)
        {
            SendOnDemandEvent();
            HttpRuntime.Cache.Remove(transactionId);
        }

        /// <summary>
        /// Commit for saves: fires onChange for the saved ids, then drops the transaction from the
        /// cache.
        /// </summary>
        internal void CommitTransaction(string transactionId, List<string> savedFiles)
        {
            SendOnChangeEvent(savedFiles);
            HttpRuntime.Cache.Remove(transactionId);
        }

        /// <summary>
        /// Moves each file to the permanent container, recording a failure when a file with that id
        /// already exists there or when the move throws. Failures do not stop the loop; after all
        /// files are tried a single fault lists them. Files that moved stay moved.
        /// </summary>
        internal void MoveFilesToPermanentContainer(string transactionId, IEnumerable<TransactionDataStructure> transactionFilesForProcessing)
        {
            var failedFiles = new Dictionary<string, string>();

            lock (_syncLock)
            {
                foreach (var data in transactionFilesForProcessing)
                {
                    IVaultFile vaultFile = data.VaultFile;
                    var fileId = vaultFile.Id;
                    // A fresh lookup without name or transaction shows where the stored copy of
                    // this id currently lives.
                    IVaultFile storedFile = VaultFactory.CreateFile(DatabaseName, fileId, this, null, null, false);
                    if (storedFile.CurrentLocation == VaultFileContainer.PermanentContainer)
                    {
                        failedFiles.Add(fileId, "File with ID \"" + fileId + "\" already exists.");
                    }
                    else
                    {
                        try
                        {
                            vaultFile.Move(VaultFileContainer.PermanentContainer);
                        }
                        catch (Exception ex)
                        {
                            failedFiles.Add(fileId, vaultFile.Name + " saving to permanent directory failed (" + ex.Message + ")");
                        }
                    }
                }
            }

            if (failedFiles.Count > 0)
            {
                HandleFilesFailure(failedFiles);
            }
        }

        /// <summary>
        /// Renames a vault file when the latest known filename for its id is non-empty and differs,
        /// ordinally, from the current name. An id missing from the dictionary throws
        /// KeyNotFoundException.
        /// </summary>
        internal void UpdateFileInformationAfterVaultApplyItem(IEnumerable<TransactionDataStructure> transactionFilesForProcessing)
        {
            foreach (var data in transactionFilesForProcessing)
            {
                var newFilename = _informationAboutFilesAfterVaultApplyItem[data.VaultFile.Id].SelectSingleNode("filename")
                    ?.InnerText;
                if (!string.IsNullOrEmpty(newFilename)
                    && !string.Equals(data.VaultFile.Name, newFilename, StringComparison.Ordinal))
                {
                    data.VaultFile.Rename(newFilename);
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        internal void RollbackImplicitTransaction(IEnumerable<TransactionDataStructure> transactionFilesForProcessing)
        {
            foreach (var data in transactionFilesForProcessing)
            {
                try
                {
                    data.VaultFile.CleanContainer();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <exception cref="SoapFaultException">Physical save of Files failed</exception>
        internal static void HandleFilesFailure(IEnumerable failedFiles)
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("Physical save of following Files failed:");

            foreach (KeyValuePair<string, string> keyValuePair in failedFiles)
            {
                stringBuilder.AppendLine(keyValuePair.Value);
            }

            throw new SoapFaultException(stringBuilder.ToString());
        }


        /// <exception cref="SoapFaultException">Failed to send vault server event 'onDemand'</exception>
        private void SendOnDemandEvent()
        {
            try
            {
                var vaultServerEventManager = new VaultServerEventManager(this);
                var range = Request.Headers["Range"];
                // Fires only for a whole download or for a range request that starts at byte zero.
                // Example: "bytes=0-1023" sends the event and "bytes=1024-" does not, so a resumed
                // download does not report again.
                if (string.IsNullOrEmpty(range) || range.Contains("bytes=0-"))
                {
                    vaultServerEventManager.SendInitiatingEvent(
                        Transaction.FilesIds,
                        NotificationEventType.OnDemand,
                        Transaction.UserToken
                    );
                }
            }
            catch (Exception ex)
            {
                throw new SoapFaultException("Failed to send vault server event 'onDemand' for files with ids=" +
                                             string.Join(",", Transaction.FilesIds) + " " + ex.Message);
            }
        }

        /// <exception cref="SoapFaultException">Failed to send vault server event 'onChange'</exception>
        private void SendOnChangeEvent(List<string> savedFileIds)
        {
            var vaultServerEventManager = new VaultServerEventManager(this);

            try
            {
                vaultServerEventManager.SendInitiatingEvent(savedFileIds, NotificationEventType.OnChange);
            }
            catch (Exception ex)
            {
                throw new SoapFaultException("Failed to send vault server event 'onChange'", ex);
            }
        }

        /// <summary>
        /// A non-empty form field takes precedence over the request header of the same name;
        /// nothing is added when both are empty.
        /// </summary>
        private void CopySpecifiedHeader(HttpWebRequest httpWebRequest, string headerName)
        {
            var headerValue = string.IsNullOrEmpty(Request.Form.Get(headerName))
                ? Request.Headers.Get(headerName)
                : Request.Form.Get(headerName);

            if (!string.IsNullOrEmpty(headerValue))
            {
                httpWebRequest.Headers.Add(headerName, headerValue);
            }
        }

        /// <summary>
        /// Adds the headers to each upstream request. VAULTID is copied only for apply requests
        /// made inside a transaction, and VAULTTOKEN is generated anew for each request.
        /// </summary>
        private void SetRequestHeaders(HttpWebRequest httpWebRequest, string soapAction)
        {
            var headers = httpWebRequest.Headers;
            headers.Add("SOAPACTION", soapAction);
            if (string.Equals(soapAction, "VaultApplyAml", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(soapAction, "VaultApplyItem", StringComparison.OrdinalIgnoreCase))
            {
                if (Transaction != null )
                {
                    CopySpecifiedHeader(httpWebRequest, "VAULTID");
                }
            }

            CopySpecifiedHeader(httpWebRequest, "LOCALE");
            CopySpecifiedHeader(httpWebRequest, "TIMEZONE_NAME");
            headers.Add("LIKEVALIDATEUSER", "1");

            headers.Add("VAULTTOKEN", VaultServerTokenGenerator.GenerateToken());
        }

        /// <summary>
        /// Sends the AML, loads the reply into responseDom before checking for a fault, and only
        /// then throws, so callers can inspect the fault in responseDom. Only XmlException is
        /// wrapped here; other send errors propagate as they are.
        /// </summary>
        private void SendRequestToInnovatorServer(XmlDocument inDomXml, string soapAction, XmlDocument responseDom)
        {
            XmlDocument responseDomXml;
            try
            {
                responseDomXml = Utils.Utils.SendSyncRequest(RequestSender, new Uri(InnovatorServerUrl),
                    inDomXml.DocumentElement.OuterXml, _ccProvider, SetHeadersCallback, soapAction);

                XmlHelper.LoadXml(responseDom, responseDomXml.OuterXml);
            }
            catch (XmlException ex)
            {
                throw new SoapFaultException("SendRequestToInnovatorServer", ex);
            }
            if (XmlUtils.HasFault(responseDomXml))
            {
                throw new SoapFaultException(responseDomXml, 0);
            }
        }

        /// <exception cref="ArgumentException">Invalid file integrity provided.</exception>
        private void SetIntegrityFileProperties(XmlElement node)
        {
            if (node == null)
            {
                return;
            }

            var sourceFileId = node.Attributes["id"]?.Value;
            // Transaction must be non-null here; items without a session return unchanged after
            // this lookup.
            var session = Transaction.GetResumableFileUploadSession(sourceFileId);
            var checksum = XmlUtils.GetItemProperty(node, "checksum");
            var fileSize = XmlUtils.GetItemProperty(node, "file_size");
            if (session == null)
            {
                return;
            }
            var crc32 = session.FileChecksum.ToString();
            // Compared case-insensitively, so "ABCD" matches "abcd".
            if (!string.IsNullOrEmpty(checksum) && !checksum.Equals(crc32, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid client checksum");
            }

            XmlUtils.SetItemProperty(node.OwnerDocument, node, "checksum", crc32);
            var sessionFileSize = session.State.TotalBytes.ToString(CultureInfo.InvariantCulture);
            // Compared as invariant-culture strings, so a client "1024" matches 1024 bytes while
            // "01024" is rejected.
            if (!string.IsNullOrEmpty(fileSize) && !sessionFileSize.Equals(fileSize, StringComparison.Ordinal))
            {
                throw new ArgumentException("Invalid client file size");
            }

            XmlUtils.SetItemProperty(node.OwnerDocument, node, "file_size", sessionFileSize);
        }

        /// <summary>
        /// String overload: returns the reply as is, without a fault check, and wraps any send
        /// exception in a SoapFaultException.
        /// </summary>
        internal XmlDocument SendRequestToInnovatorServer(string inXml, string soapAction)
        {
            try
            {
                return Utils.Utils.SendSyncRequest(RequestSender, new Uri(InnovatorServerUrl), inXml, _ccProvider,
                    SetHeadersCallback, soapAction);
            }
            catch (Exception ex)
            {
                throw new SoapFaultException("SendRequestToInnovatorServer", ex);
            }
        }

        /// <summary>
        /// Serializes the cookie container with SoapFormatter and copies the buffer byte by byte
        /// into a StringBuilder; it runs only when tracing is enabled.
        /// </summary>
        private void TraceWriteSessionCookies()
        {
            using (var memoryStream = new MemoryStream())
            {
                var soapFormatter = new SoapFormatter();
                soapFormatter.Serialize(memoryStream, _ccProvider.CookieContainer);
                var stringBuilder = new StringBuilder();
                var buffer = memoryStream.GetBuffer();
                for (var i = 0; i <= buffer.Length - 1; i++)
                {
                    stringBuilder.Append(Convert.ToChar(buffer[i]));
                }
            }
        }

        /// <summary>
        /// Does nothing unless an upstream request other than a logoff has been sent, so a request
        /// that never reached the server sends no logoff.
        /// </summary>
        internal void CloseInnovatorSession(bool doAsync = false)
        {
            if (_innovatorSessionStarted)
            {
                if (Context.Trace.IsEnabled)
                {
                    TraceWriteSessionCookies();
                }

                CloseInnovatorSessionImplementation(doAsync);
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "logoffResult")]
        private void CloseInnovatorSessionImplementation(bool doAsync = false)
        {
            var url = InnovatorServerUrl;
            if (Operators.CompareString(Conversions.ToString(_application["VServerVersion"]), "5.7", false) == 0)
            {
                url = InnovatorServerUrl.ToUpperInvariant().Replace("innovatorserver.asp", "sessionClose.asp");
            }

            if (Operators.CompareString(url, string.Empty, false) == 0)
            {
                return;
            }

            // Both paths send the same logoff with skip_unlock='1'; the asynchronous one does not
            // wait for the reply.
            if (!doAsync)
            {
                try
                {
                    var logoffResult = Utils.Utils.SendSyncRequest(RequestSender, new Uri(url), "<logoff skip_unlock='1'/>", _ccProvider,
                        SetHeadersCallback, "Logoff");
                }
                catch (Exception ex)
                {
                    throw new SoapFaultException("CloseInnovatorSession failed: " + ex.Message);
                }
            }
            else
            {
                try
                {
                    Utils.Utils.SendAsyncRequest(RequestSender, new Uri(url), "<logoff skip_unlock='1'/>", _ccProvider,
                        OnLogoutComplete, SetHeadersCallback, "Logoff", 0);
                }
                catch (Exception ex)
                {
                    throw new SoapFaultException("CloseInnovatorSession failed: " + ex.Message);
                }
            }
        }

        private void OnLogoutComplete(AsyncResponseState result)
        {
        }

        /// <summary>
        /// Passed to every send as the header hook. The data argument is the SOAP action string,
        /// and the hook also marks the session as started for any non-empty action other than
        /// Logoff.
        /// </summary>
        internal void SetHeadersCallback(HttpWebRequest wReq, object data)
        {
            var soapAction = Conversions.ToString(data);
            SetRequestHeaders(wReq, soapAction);
            if (Operators.CompareString(soapAction, "Logoff", false) != 0 && !string.IsNullOrEmpty(soapAction))
            {
                _innovatorSessionStarted = true;
            }
        }

        /// <summary>
        /// Fetches the file type list for the name from the server. It prefers the entry whose id
        /// equals fileTypeId and otherwise falls back to the first entry, so the list must not be
        /// empty.
        /// </summary>
        internal ContentTypeInfo GetContType(string fileName, string fileTypeId = null)
        {
            ContentTypeInfo contentTypeInfo = null;
            var fileTypeInfo = Utils.Utils.GetFileTypeInfo(RequestSender, fileName, Context, _ccProvider,
                DatabaseName,
                SetHeadersCallback,
                "GetItem");
            if (!string.IsNullOrEmpty(fileTypeId))
            {
                contentTypeInfo = fileTypeInfo.FirstOrDefault(fileType =>
                    Operators.CompareString(fileType.FileTypeId, fileTypeId, false) == 0);
            }

            contentTypeInfo = contentTypeInfo ?? fileTypeInfo[0];
            return contentTypeInfo;
        }

        /// <summary>
        /// Appends a SOAP body holding an element named after SoapAction plus "Response", whose
        /// Result child carries msg. Example: SoapAction "RenameFile" with msg "OK" gives
        /// RenameFileResponse/Result "OK".
        /// </summary>
        internal void MakeResponseMessage(XmlDocument xmlDom, string msg)
        {
            if (xmlDom == null)
            {
                xmlDom = XmlUtils.CreateXmlDocument();
            }

            var xmlElement = XmlUtils.MakeBody(xmlDom);
            var xmlNode = xmlElement.AppendChild(xmlDom.CreateElement(SoapAction + "Response"));
            var resultNode = xmlNode.AppendChild(xmlDom.CreateElement("Result"));
            resultNode.InnerText = msg;
        }

        /// <summary>
        /// Writes a fault document received from the server. It copies its Envelope, whose
        /// namespace may be the SOAP envelope namespace or none, and adds a faultactor naming
        /// InnovatorServerUrl before any detail element.
        /// </summary>
        private void SendErrorAndStop(XmlDocument inXml, HttpStatusCode httpStatus)
        {
            // Status 0 means no status code was chosen; the response keeps its status and gets the
            // X-VAULT-DOWNLOAD-ERROR header instead.
            if (httpStatus != 0)
            {
                Response.StatusCode = (int)httpStatus;
            }
            else
            {
                Response.AddHeader("X-VAULT-DOWNLOAD-ERROR", "Error");
            }

            Response.Charset = "utf-8";
            var xmlDocument = XmlUtils.CreateXmlDocument();
            var xmlNode =
                xmlDocument.ImportNode(
                    inXml.SelectSingleNode(
                        "/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]"),
                    true);
            xmlDocument.AppendChild(xmlNode);
            var faultNode = xmlDocument.SelectSingleNode("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Fault' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]");
            if (faultNode != null)
            {
                var detailNode = faultNode.SelectSingleNode("detail");
                var xmlElement = xmlDocument.CreateElement("faultactor");
                xmlElement.InnerText = InnovatorServerUrl;
                if (detailNode != null)
                {
                    faultNode.InsertBefore(xmlElement, detailNode);
                }
                else
                {
                    faultNode.AppendChild(xmlElement);
                }
            }

            // Resetting OutDom to "<empty />" before closing means a second error write in the
            // same request does not send another logoff.
            if (OutDom != null && Operators.CompareString(OutDom.InnerXml, "<empty />", false) != 0)
            {
                XmlHelper.LoadXml(OutDom, "<empty />");
                CloseInnovatorSession(true);
            }

            XmlUtils.XmlDocumentToResponse(xmlDocument, Response);
            LastXMLErrorResponse = xmlDocument;
        }

        /// <summary>
        /// Builds a new fault from a message, adding the stack trace only when
        /// SetErrorMessageStackTrace was enabled in configuration.
        /// </summary>
        private void SendErrorAndStop(string errorMessage, HttpStatusCode httpStatus, string stackTrace)
        {
            // Swaps in a new per-instance cookie provider before the logoff below.
            _ccProvider = CookieContainerProviderFactory.GetPerInstanceCookieContainerProvider();

            if (httpStatus != 0)
            {
                Response.StatusCode = (int)httpStatus;
            }
            else
            {
                Response.AddHeader("X-VAULT-DOWNLOAD-ERROR", "Error");
            }

            Response.Charset = "utf-8";
            var xmldom = XmlUtils.MakeFault(errorMessage);
            var setStackTrace = Conversions.ToBoolean(_application["SetErrorMessageStackTrace"]);
            if (setStackTrace)
            {
                var xmlNode = xmldom.SelectSingleNode("//*[local-name()='legacy_faultactor']");
                if (xmlNode != null)
                {
                    xmlNode.InnerText = stackTrace;
                }
            }

            if (OutDom != null && Operators.CompareString(OutDom.InnerXml, "<empty />", false) != 0)
            {
                XmlHelper.LoadXml(OutDom, "<empty />");
                CloseInnovatorSession(true);
            }

            Response.ContentType = "text/xml";
            XmlUtils.XmlDocumentToResponse(xmldom, Response);
            LastXMLErrorResponse = xmldom;
        }

        /// <exception cref="SoapFaultException"> Unknown action specified.</exception>
        private void VaultServerMainImplementation()
        {
            // Each request gets its own cookie provider, into which the caller's cookies are
            // copied once InitGlobalVariables has set InnovatorServerUrl.
            _ccProvider = CookieContainerProviderFactory.GetPerInstanceCookieContainerProvider();
            Response.ContentType = "text/xml";
            Response.Expires = 0;

            _httpMethodController = HttpMethodControllerFactory.CreateHttpMethodController(Request.HttpMethod, this);
            // False means the request has nothing to process, for example a HEAD request without a
            // query string, so no dispatch or output happens.
            if (_httpMethodController.InitGlobalVariables() == false)
            {
                return;
            }
            _ccProvider.CookieContainer.Add(new Uri(InnovatorServerUrl), HttpUtilities.GetCookieCollectionFromRequest(Request.HttpRequest, true));
            var soapAction = SoapAction;
            switch (soapAction)
            {
                case "GetFile":
                    _httpMethodController.GetFile();
                    return;
                case "ApplyItem":
                case "ApplyAML":
                    _httpMethodController.ProcessApplyItem();
                    return;
                case "GetReplicatedFile":
                    _httpMethodController.GetReplicatedFile();
                    return;
                case "BeginTransaction":
                    _httpMethodController.ProcessBeginTransaction();
                    return;
                case "CommitTransaction":
                    _httpMethodController.ProcessCommitTransaction();
                    return;
                case "RollbackTransaction":
                    _httpMethodController.ProcessRollbackTransaction();
                    return;
                // Plain text is set before the upload runs, overriding the XML content type set
                // above.
                case "UploadFile":
                    Response.ContentType = "text/plain";
                    _httpMethodController.UploadFile();
                    return;
                default:
                    Response.Charset = "utf-8";
                    // Only the remaining actions read the body into InDom here; the named cases
                    // above are left to the controller.
                    _xmlLoader.Load(InDom, Request.InputStream);
                    // Replication transactions are dispatched without the ValidateUser check
                    // below.
                    if (Operators.CompareString(SoapAction, "ExecuteReplicationTxn", false) == 0)
                    {
                        _httpMethodController.ExecuteReplicationTxn(InDom, OutDom);
                    }
                    else if (Operators.CompareString(SoapAction, "PostReplicationTxn", false) == 0)
                    {
                        _httpMethodController.PostReplicationTxn();
                    }
                    else
                    {
                        var header = Request.Headers.Get("VREPLICATION");
                        // Without a VREPLICATION header the user must be vadmin; with one, any
                        // user whose credentials validate may continue.
                        AuthenticateUser(string.IsNullOrEmpty(header));
                        soapAction = SoapAction;
                        switch (soapAction)
                        {
                            case "PrepareDeleteFile":
                                _httpMethodController.PrepareDeleteFile(InDom, OutDom);
                                break;
                            case "ConfirmDeleteFile":
                                _httpMethodController.ConfirmDeleteFile(InDom, OutDom);
                                break;
                            case "RestoreFile":
                                _httpMethodController.RestoreFile(InDom, OutDom);
                                break;
                            case "CloneFile":
                                _httpMethodController.CloneFile(InDom, OutDom);
                                break;
                            case "DeleteClone":
                                _httpMethodController.DeleteClone(InDom, OutDom);
                                break;
                            case "RenameFile":
                                _httpMethodController.RenameFile(InDom, OutDom);
                                break;
                            case "ConfirmAddFile":
                                _httpMethodController.ConfirmAddFile(InDom, OutDom);
                                break;
                            default:
                                throw new SoapFaultException("Unknown action specified (" + SoapAction + ")");
                        }
                    }

                    // The administrative actions fill OutDom, which is written as the XML
                    // response.
                    XmlUtils.XmlDocumentToResponse(OutDom, Response);
                    return;
            }
        }

        /// <summary>
        /// Request entry point. Configuration is loaded under the application lock on each call; a
        /// load failure is recorded in application state and raised later by
        /// BaseHttpMethodControllerInitVariablesBehavior.
        /// </summary>
        public void VaultServerMain()
        {
            _application.Lock();
            InitApplication();
            _application.UnLock();

            try
            {
                VaultServerMainImplementation();
            }
            catch (SoapFaultException ex)
            {
                // Faults that carry a server XML document are forwarded as that document; the
                // others become new faults from their message and status.
                if (ex.XmlDoc == null)
                {
                    SendErrorAndStop(ex.Message, ex.Status, ex.StackTrace);
                }
                else
                {
                    SendErrorAndStop(ex.XmlDoc as XmlDocument, ex.Status);
                }
            }
            catch (Exception ex)
            {
                // Any other exception is reported as status 500 with its message.
                SendErrorAndStop(ex.Message, HttpStatusCode.InternalServerError, ex.StackTrace);
            }
        }

        internal bool InitApplication()
        {
            return _applicationInitBehavior.InitApplication();
        }

        #region private interfaces and classes
        internal interface IHttpMethodControllerInitVariablesBehaviorFactory
        {
            BaseInitVariablesBehavior CreateInitVariablesBehavior(string method, VaultServer server);
        }

        /// <summary>
        /// Gives the behavior classes read and write access to the server's private request state;
        /// the setters write straight into the VaultServer fields.
        /// </summary>
        internal abstract class BaseInitVariablesBehavior
        {
            protected readonly VaultServer Vault;

            protected BaseInitVariablesBehavior(VaultServer vaultServer)
            {
                Vault = vaultServer;
            }

            public abstract bool InitGlobalVariables();

            public abstract void InitVariablesFromForm();

            public abstract void CheckGlobalVariables();

            public string DatabaseName
            {
                get { return Vault.DatabaseName; }
                set { Vault.DatabaseName = value; }
            }

            public string FileToken
            {
                get { return Vault._fileToken; }
                set { Vault._fileToken = value; }
            }

            public string InnovatorServerUrl
            {
                get { return Vault.InnovatorServerUrl; }
                set { Vault.InnovatorServerUrl = value; }
            }

            public string SoapAction
            {
                get { return Vault.SoapAction; }
                set { Vault.SoapAction = value; }
            }

            public VaultTransaction Transaction
            {
                get { return Vault.Transaction; }
                set { Vault.Transaction = value; }
            }

            public string UserName
            {
                get { return Vault._userName; }
                set { Vault._userName = value; }
            }

            public string UserPassword
            {
                get { return Vault._userPassword; }
                set { Vault._userPassword = value; }
            }

            public TokenValidationInfo TokenValidationInfo
            {
                get { return Vault._tokenValidationInfo; }
                set { Vault._tokenValidationInfo = value; }
            }
        }

        /// <summary>
        /// For GET and HEAD. Without a SOAP action the request is treated as a plain GetFile
        /// download that reads the database and optional token from the query string and may fall
        /// back to the vault admin credentials.
        /// </summary>
        internal class GetHttpMethodControllerInitVariablesBehavior : BaseHttpMethodControllerInitVariablesBehavior
        {
            private const string authenticationSchemaSHA256 = "SHA256";

            public GetHttpMethodControllerInitVariablesBehavior(VaultServer server)
                : base(server)
            {
            }

            public override bool InitGlobalVariables()
            {
                base.InitGlobalVariables();

                if (string.IsNullOrEmpty(Vault.SoapAction))
                {
                    Vault.SoapAction = "GetFile";
                    Vault.DatabaseName = Vault.Request.QueryString["dbName"];
                    string token = Vault.Request.QueryString["token"];
                    // A request counts as anonymous when the user name or password is missing and
                    // no bearer token was validated.
                    bool isAnonymousRequest = (string.IsNullOrEmpty(Vault._userName) || string.IsNullOrEmpty(Vault._userPassword)) &&
                        Vault._tokenValidationInfo == null;

                    if (isAnonymousRequest)
                    {
                        var serverUserName = Vault._application["VAdminLogin"]?.ToString();
                        var md5Pwd = Vault._application["VAdminPwdMd5"]?.ToString();
                        var enforceUserCredentials = Conversions.ToString(Vault._application["enforce_user_credentials"]);

                        // With enforcement off ("0" or "false") anonymous callers run as the vault
                        // admin, with or without a token. With any other value, including a
                        // missing one, a token is required and its absence gives a 404 fault.
                        if (enforceUserCredentials == "0" || enforceUserCredentials == "false")
                        {
                            Vault._userName = serverUserName;
                            Vault._userPassword = md5Pwd;

                            if (!string.IsNullOrEmpty(token))
                            {
                                Vault._fileToken = Vault.Request.QueryString["token"];
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(token))
                            {
                                Vault._userName = serverUserName;
                                Vault._userPassword = md5Pwd;
                                Vault._fileToken = token;
                            }
                            else
                            {
                                throw new SoapFaultException(
                                    "Set enforce_user_credentials=0 in Vault Config to allow anonymous access.",
                                    HttpStatusCode.NotFound);
                            }
                        }

                        // The MD5 admin password set above may be replaced with the SHA-256 one,
                        // depending on what the server accepts for this database.
                        ValidateAdminUserPwd(Vault._application["VAdminPwdSHA256"]?.ToString());
                    }
                }
                else
                {
                    InitVariablesFromForm();
                }

                CheckGlobalVariables();
                return true;
            }

            /// <summary>
            /// An empty password takes the SHA-256 value directly. Otherwise the server's scheme is
            /// looked up in the cache, probed once per database when missing, and SHA-256 is used
            /// only when it is known to be true.
            /// </summary>
            private void ValidateAdminUserPwd(string sha256Pwd)
            {
                if (string.IsNullOrEmpty(Vault._userPassword))
                {
                    Vault._userPassword = sha256Pwd;
                    return;
                }

                var authSchemaSha256 = GetAuthSchemaFromCache();
                if (authSchemaSha256 == null)
                {
                    // The check builds the sender with the current password; keep only a sender
                    // that existed beforehand so a later one picks up the final password.
                    var previousSender = Vault._requestSender;
                    authSchemaSha256 = IsAuthSchemaSHA256OnServer();
                    SetAuthSchemaIntoCache(authSchemaSha256.Value);
                    Vault._requestSender = previousSender;
                }

                if (authSchemaSha256 == true)
                {
                    Vault._userPassword = sha256Pwd;
                }
            }

            /// <summary>
            /// Example: database "Prod" uses the cache key "Prod_isAuthSchemaSHA256".
            /// </summary>
            private string IsAuthSchemaSHA256Key { get { return Vault.DatabaseName + "_isAuthSchemaSHA256"; } }

            private void SetAuthSchemaIntoCache(bool isAuthSchemaSHA256)
            {
                // Cached with no expiration, so the probe result for a database is kept until the
                // cache entry is removed.
                Vault.Context.Cache.Insert(IsAuthSchemaSHA256Key, isAuthSchemaSHA256, null,
                    System.Web.Caching.Cache.NoAbsoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration);
            }

            private bool? GetAuthSchemaFromCache()
            {
                return (bool?)Vault.Context.Cache[IsAuthSchemaSHA256Key];
            }

            // Checks which authentication schema is supported by the server.
            // If schema is SHA256 function will return true.
            private bool IsAuthSchemaSHA256OnServer()
            {
                var isAuthSchemaSha256 = false;
                try
                {
                    Vault.AuthenticateUser(false);
                }
                catch (SoapFaultException)
                {
                    isAuthSchemaSha256 = XmlUtils.HasFault(Vault.OutDom) && String.Equals(
                                             XmlUtils.GetSupportedAuthenticationSchema(Vault.OutDom),
                                             authenticationSchemaSHA256, StringComparison.OrdinalIgnoreCase);
                }

                return isAuthSchemaSha256;
            }
        }

        /// <summary>
        /// For POST: always takes database and credentials from headers or form before the shared
        /// checks.
        /// </summary>
        internal class PostHttpMethodControllerInitVariablesBehavior : BaseHttpMethodControllerInitVariablesBehavior
        {
            public PostHttpMethodControllerInitVariablesBehavior(VaultServer server)
                : base(server)
            {
            }

            /// <exception cref="SoapFaultException">Database name not specified or login is empty.</exception>
            public override bool InitGlobalVariables()
            {
                base.InitGlobalVariables();
                InitVariablesFromForm();
                CheckGlobalVariables();
                return true;
            }
        }

        /// <summary>
        /// Same as GET, except that a HEAD with an empty query string returns false so nothing is
        /// dispatched.
        /// </summary>
        internal class HeadHttpMethodControllerInitVariablesBehavior : GetHttpMethodControllerInitVariablesBehavior
        {
            public HeadHttpMethodControllerInitVariablesBehavior(VaultServer server)
                : base(server)
            {
            }

            /// <exception cref="SoapFaultException">Database name not specified or login is empty.</exception>
            public override bool InitGlobalVariables()
            {
                if (Vault.Request.QueryString.Count == 0)
                {
                    return false;
                }

                base.InitGlobalVariables();
                return true;
            }
        }

        /// <summary>
        /// Common first step for every method. It resolves the server URL, stops on a recorded
        /// configuration failure, reads the SOAP action and credentials or token info, and loads
        /// any transaction named by the request.
        /// </summary>
        internal class BaseHttpMethodControllerInitVariablesBehavior : BaseInitVariablesBehavior
        {
            public BaseHttpMethodControllerInitVariablesBehavior(VaultServer server)
                : base(server)
            {
            }

            public override bool InitGlobalVariables()
            {
                // The configured URL is passed through TransformUrl together with the request's
                // server variables; an empty result means the vault is not set up correctly.
                Vault.InnovatorServerUrl =
                    Utils.Utils.TransformUrl(Conversions.ToString(Vault._application[InnServerUrlAppVar]),
                        Vault.Request.ServerVariables);

                if (string.IsNullOrEmpty(Vault.InnovatorServerUrl))
                {
                    throw new SoapFaultException(
                        "Your Vault Server is configured incorrectly.\r\n\r\nPlease, check the documentation.\r\n(Vault Server should be a separate IIS application.)");
                }

                if (Conversions.ToBoolean(Vault._application[InitAppFailedFlag]))
                {
                    throw new SoapFaultException("Initialization of Application Failed.\r\n" +
                                                 Conversions.ToString(Vault._application[AppFailedReasonFlag]));
                }

                // The SOAPACTION header wins; the form field is read only when the header is
                // empty.
                Vault.SoapAction = Vault.Request.ServerVariables["HTTP_SOAPACTION"];
                if (string.IsNullOrEmpty(Vault.SoapAction))
                {
                    Vault.SoapAction = Vault.Request.Form.Get("SOAPACTION");
                }

                // When token info is found, header credentials are not read, so the request sender
                // later uses the bearer token.
                Vault._tokenValidationInfo = TokenValidationInfo.Get(Vault.Request.RequestContext.HttpContext);
                if (Vault._tokenValidationInfo == null)
                {
                    Vault._userName = HttpUtility.UrlDecode(Vault.Request.ServerVariables["HTTP_AUTHUSER"]);
                    Vault._userPassword = Vault.Request.ServerVariables["HTTP_AUTHPASSWORD"];
                }

                // The header wins over the form field. An id that is given but no longer cached,
                // for example after a commit removed it, gives a 404 fault.
                var transactionId = Vault.Request.Headers["TRANSACTIONID"] ??
                                    Vault.Request.Form.Get("TRANSACTIONID");
                if (transactionId != null)
                {
                    Vault.Transaction = (VaultTransaction)HttpRuntime.Cache.Get(transactionId);
                    if (Vault.Transaction == null)
                    {
                        throw new SoapFaultException("Transaction " + transactionId + " was not found.", HttpStatusCode.NotFound);
                    }
                }

                return true;
            }

            /// <summary>
            /// With token info the database comes from the token. Otherwise the HTTP_DATABASE
            /// header is read, and the form's DATABASE, AUTHUSER and AUTHPASSWORD are used only
            /// when database, user and password are all empty.
            /// </summary>
            public override void InitVariablesFromForm()
            {
                if (Vault._tokenValidationInfo != null)
                {
                    Vault.DatabaseName = Vault._tokenValidationInfo.Database;
                    return;
                }

                Vault.DatabaseName = HttpUtility.UrlDecode(Vault.Request.ServerVariables["HTTP_DATABASE"]);
                if (string.IsNullOrEmpty(Vault.DatabaseName) &
                    string.IsNullOrEmpty(Vault._userName) &
                    string.IsNullOrEmpty(Vault._userPassword))
                {
                    Vault.DatabaseName = HttpUtility.UrlDecode(Vault.Request.Form.Get("DATABASE"));
                    Vault._userName = HttpUtility.UrlDecode(Vault.Request.Form.Get("AUTHUSER"));
                    Vault._userPassword = Vault.Request.Form.Get("AUTHPASSWORD");
                }
            }

            /// <exception cref="SoapFaultException">Database name not specified or login is empty.</exception>
            public override void CheckGlobalVariables()
            {
                if (string.IsNullOrEmpty(Vault.DatabaseName))
                {
                    SendErrorAndStopMissing("Database name");
                    return;
                }

                if (Vault._tokenValidationInfo == null)
                {
                    if (string.IsNullOrEmpty(Vault._userName))
                    {
                        SendErrorAndStopMissing("User name");
                        return;
                    }

                    if (string.IsNullOrEmpty(Vault._userPassword))
                    {
                        SendErrorAndStopMissing("User password");
                    }
                }
            }
        }

        internal class HttpMethodControllerInitVariablesBehaviorFactory : IHttpMethodControllerInitVariablesBehaviorFactory
        {
            /// <summary>
            /// Matches the method name case-sensitively; methods other than HEAD, GET and POST get
            /// null.
            /// </summary>
            public BaseInitVariablesBehavior CreateInitVariablesBehavior(string method, VaultServer server)
            {
                switch (method)
                {
                    case "HEAD":
                        return new HeadHttpMethodControllerInitVariablesBehavior(server);
                    case "GET":
                        return new GetHttpMethodControllerInitVariablesBehavior(server);
                    case "POST":
                        return new PostHttpMethodControllerInitVariablesBehavior(server);
                    default:
                        return null;
                }
            }
        }

        internal abstract class BaseInitApplicationBehavior
        {
            protected readonly IHttpApplicationState Application;

            public BaseInitApplicationBehavior(IHttpApplicationState applicationState)
            {
                Application = applicationState;
            }

            public abstract bool InitApplication();
        }

        internal class InitApplicationBehavior : BaseInitApplicationBehavior
        {
            public InitApplicationBehavior(IHttpApplicationState application)
                : base(application)
            {
            }

            /// <summary>
            /// Loads the vault configuration into application state. Failures are recorded in the
            /// InitAppFailedFlag and AppFailedReasonFlag entries and return false. Required
            /// parameters must all exist, optional ones get defaults, and the TreeConfig parts must
            /// add up to 32.
            /// </summary>
            public override bool InitApplication()
            {
                // Cleared first so a failure recorded by an earlier call does not block requests
                // once the configuration loads again.
                Application[InitAppFailedFlag] = false;
                VaultServerConfig serverConfig;
                try
                {
                    serverConfig = VaultServerConfig.GetServerConfig();
                    Application[InitAppFailedFlag] = false;
                    Application[AppFailedReasonFlag] = string.Empty;
                }
                catch (Exception exception)
                {
                    Application[InitAppFailedFlag] = true;
                    Application[AppFailedReasonFlag] =
                        "Unable to parse the InnovatorServerConfig.xml config file: \r\n" + exception.Message;
                    return false;
                }

                var innovatorServerUrl = serverConfig.GetParameter(InnServerUrlAppVar);
                var localPath = serverConfig.GetParameter("LocalPath");
                var vAdminLogin = serverConfig.GetParameter("login_name");
                var vAdminPassword = serverConfig.GetParameter("password");
                var vaultName = serverConfig.GetParameter("name");
                var version = serverConfig.GetParameter("version");

                // Each of these six parameters is required; a null for any of them marks the
                // configuration as wrong.
                if (innovatorServerUrl == null || localPath == null || version == null || vAdminLogin == null ||
                    vAdminPassword == null || vaultName == null)
                {
                    Application[InitAppFailedFlag] = true;
                    Application[AppFailedReasonFlag] = "Wrong format of Vault Server config file";
                    return false;
                }

                WebUnhandledErrorHandler.Init(localPath);

                Application[InnServerUrlAppVar] = innovatorServerUrl;
                Application["LocalPath"] = localPath;
                Application["VAdminLogin"] = vAdminLogin;
                Application["VServerVersion"] = version;
                Application["enforce_user_credentials"] = serverConfig.GetParameter("enforce_user_credentials");

                // Used when absent: cache_flush_interval 600, WriteFileMaxLength 17001007 and
                // SetErrorMessageStackTrace false; present values are converted and a bad value
                // throws.
                var setting = serverConfig.GetParameter("cache_flush_interval");
                if (setting == null)
                {
                    Application["cache_flush_interval"] = 600;
                }
                else
                {
                    Application["cache_flush_interval"] = Conversions.ToInteger(setting);
                }

                setting = serverConfig.GetParameter("WriteFileMaxLength");
                if (setting == null)
                {
                    Application["WriteFileMaxLength"] = 17001007;
                }
                else
                {
                    Application["WriteFileMaxLength"] = Conversions.ToInteger(setting);
                }

                setting = serverConfig.GetParameter("SetErrorMessageStackTrace");
                if (setting == null)
                {
                    Application["SetErrorMessageStackTrace"] = false;
                }
                else
                {
                    Application["SetErrorMessageStackTrace"] = Conversions.ToBoolean(setting);
                }

                // A password with the "###1#" prefix has the prefix removed and is passed through
                // VignereXor.Crypt before hashing; other passwords are hashed as written.
                if (vAdminPassword.StartsWith("###1#", StringComparison.Ordinal))
                {
                    vAdminPassword = vAdminPassword.Substring("###1#".Length);
                    vAdminPassword = VignereXor.Crypt(vAdminPassword, "/Envelope/Body/Result/Item", false);
                }

                // Both hashes are kept because ValidateAdminUserPwd picks one per database once
                // the server's scheme is known.
                Application["VAdminPwdMd5"] = Utils.Utils.GenerateMd5(vAdminPassword);
                Application["VAdminPwdSHA256"] = Utils.Utils.GenerateSHA256(vAdminPassword);
                // The vault name from configuration is placed into the template text, which
                // CreateLocatedRelationship later parses.
                Application["LocatedTemplate"] =
                    "<Item type='Located'>  <related_id>    <Item type='Vault' select='id' levels='0' action='get'>      <name>" +
                    vaultName + "</name>    </Item>  </related_id></Item>";

                var index = 0;
                string treeConfig = null;
                string[] treeParts = null;
                string configuredTreeConfig = serverConfig.GetParameter("TreeConfig") ?? string.Empty;
                if (string.IsNullOrEmpty(configuredTreeConfig))
                {
                    // Used when TreeConfig is missing or empty; 1 + 2 + 29 = 32 passes the check
                    // below.
                    treeConfig = "1,2,29";
                }
                else
                {
                    treeConfig = configuredTreeConfig;
                }

                treeParts = Strings.Split(treeConfig, ",");
                double partsTotal = 0;
                for (index = 0; index <= Information.UBound(treeParts); index++)
                {
                    // Each part is parsed as a short and written back in normal form, so " 02"
                    // becomes "2". A part that is not a number throws.
                    treeParts[index] = Conversions.ToString(Conversions.ToShort(treeParts[index]));
                    partsTotal += Convert.ToInt32(treeParts[index], CultureInfo.InvariantCulture);
                }

                // Example: "4,4,24" adds to 32 and is kept, while "4,4,4" adds to 12 and marks the
                // configuration as failed.
                if (partsTotal != 32.0)
                {
                    Application[InitAppFailedFlag] = true;
                    Application[AppFailedReasonFlag] = "VaultServer/TreeConfig sequence does not add to 32";
                    return false;
                }

                // A clone is stored so later changes to treeParts cannot change the stored
                // application value.
                Application["vault_tree_config"] = treeParts.Clone();

                return true;
            }
        }

        #endregion private interfaces and classes
    }
}
