/*
 * Handles vault POST requests. One part is a transaction lifecycle: uploaded files are saved into
 * a transaction directory, moved to the permanent container, applied through AML, and then
 * committed or rolled back. Another part is SOAP-driven operations that move, clean, copy,
 * download or rename vault files, plus replication requests. The handlers share VaultServer state:
 * Request, Response, the parsed input in InDom, the reply in OutDom, and the current Transaction.
 * With an explicit transaction, ProcessBeginTransaction returns the id, ProcessApplyItem only
 * stages files under it, and ProcessCommitTransaction or ProcessRollbackTransaction finishes it;
 * without one, ProcessApplyItem runs the whole flow itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Xml;
using System.Xml.XPath;
using Aras.Net;
using Aras.Server.Core;
using Aras.Server.Vault.Interface;
using Aras.Server.Vault.Transaction;
using Aras.Server.Vault.Utils;

namespace Aras.Server.Vault.HttpMethodController
{
	internal class PostHttpMethodController : BaseHttpMethodController
	{
		public PostHttpMethodController(VaultServer vault, VaultServer.BaseInitVariablesBehavior initVariablesBehavior)
			: base(vault, initVariablesBehavior)
		{
			HttpMethod = "POST";
		}

		/// <summary>
		/// Each key of the uploaded-file collection is used as the vault file id, and the file is
		/// created under the current transaction id, so Vault.Transaction must be set before this
		/// runs. If a save fails, it is wrapped in a SoapFaultException naming the file, and files
		/// saved earlier in the loop stay where they are.
		/// </summary>
		private void SaveFilesIntoVaultFilesContainer(HttpFileCollectionBase httpFileCollection, Interface.VaultFileContainer containerType)
		{
			var vaultFilesKeys = httpFileCollection.AllKeys;
			for (int fileInd = 0; fileInd <= vaultFilesKeys.GetUpperBound(0); fileInd++)
			{
				string fileId = vaultFilesKeys[fileInd];
				var httpFile = httpFileCollection.Get(fileId);
				string httpFileName = httpFile.FileName;
				// Strips any client-side path up to the last backslash: "C:\docs\a.txt" gives
				// LastIndexOf 7 and keeps "a.txt". A name with no backslash gives -1 + 1 = 0 and
				// is kept whole. Forward slashes are not stripped here, so such names reach the
				// path-component check below.
				string vaultFileName = httpFileName.Substring(httpFileName.LastIndexOf(@"\", StringComparison.Ordinal) + 1);
				VaultServer.CheckFilePathComponent("fileID", fileId, default(HttpStatusCode));
				VaultServer.CheckFilePathComponent("fileName", vaultFileName, default(HttpStatusCode));
				var vaultFile = VaultFactory.CreateFile(Vault.DatabaseName, fileId, Vault, vaultFileName, Vault.Transaction.Id, true);
				try
				{
					vaultFile.Save(httpFile, containerType);
				}
				catch (Exception exception)
				{
					throw new Exceptions.SoapFaultException("Saving file " + vaultFileName +
															" to transaction directory failed.", exception);
				}
			}
		}

		/// <summary>
		/// Parses the "XMLdata" form field into Vault.InDom. A parse error becomes a
		/// SoapFaultException prefixed with the caller's name.
		/// </summary>
		private void InitVaultInDomUsingRequest(string scriptName)
		{
			try
			{
				XmlHelper.LoadXml(Vault.InDom, Vault.Request.Form.Get("XMLdata"));
			}
			catch (XmlException exception)
			{
				throw new Exceptions.SoapFaultException(scriptName + ": Invalid xml data (" + exception.Message + ")");
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public override void ProcessApplyItem()
		{
			InitVaultInDomUsingRequest("ProcessApplyItem");

			// Without a transaction, one is begun here and the whole save, move, apply and commit
			// sequence runs in this request. Otherwise the files are only staged under the
			// existing transaction, and ProcessCommitTransaction finishes the work later.
			bool isImplicitTransaction = false;
			if (Vault.Transaction == null)
			{
				Vault.BeginTransaction();
				isImplicitTransaction = true;
			}

			SaveFilesIntoVaultFilesContainer(Vault.Request.Files, Interface.VaultFileContainer.TransactionDirectory);
			
			if (isImplicitTransaction)
			{
				string transactionId = Vault.Transaction.Id;
				// The staged files are moved to the permanent container before the AML is applied.
				// Their ids are captured now so that CommitTransaction receives them on both the
				// success and failure paths.
				var transactionDataStructures = Vault.GetTransactionFilesForProcessing(transactionId);
                Vault.MoveFilesToPermanentContainer(transactionId, transactionDataStructures);
				List<string> savedFilesIds = transactionDataStructures
					.Select(transactionData => transactionData.VaultFile.Id).ToList();
				try
				{
					Vault.VaultApplyAml(Vault.SoapAction);
					Vault.UpdateFileInformationAfterVaultApplyItem(transactionDataStructures);
				}
				catch (Exceptions.SoapFaultException)
				{
                    // A SOAP fault rolls back the implicit transaction, using the same file
                    // structures, and is then rethrown unchanged.
                    Vault.RollbackImplicitTransaction(transactionDataStructures);
					throw;
				}
				catch (Exception)
				{
					// Any other error moves the files to the failed-transactions directory on a
					// best-effort basis. Move errors are swallowed so that the original exception
					// is the one rethrown. The transaction is still committed with the saved ids
					// before rethrowing.
					try
					{
						foreach (var transactionData in transactionDataStructures)
						{
							transactionData.VaultFile.Move(Interface.VaultFileContainer.FailedTransactionsDirectory);
						}
					}
					catch (Exception)
					{
					}
                    Vault.CommitTransaction(transactionId, savedFilesIds);
					throw;
				}

                Vault.CommitTransaction(transactionId, savedFilesIds);
			}
			else
			{
				// With an explicit transaction, the files stay in the transaction directory, and
				// the reply only acknowledges that they were received.
				Vault.MakeResponseMessage(Vault.OutDom, "OK");
			}
			// The Innovator session is closed before Vault.OutDom is serialized to the response;
			// the other transaction handlers end the same way.
			Vault.CloseInnovatorSession(true);
			Utils.XmlUtils.XmlDocumentToResponse(Vault.OutDom, Vault.Response);
		}

		public override void ProcessBeginTransaction()
		{
			// The transaction is begun before any XML is read. XMLData is optional: when it is
			// absent or empty, InDom is left as it is when the user token is derived. The reply
			// carries the new transaction id, which later commit and rollback requests rely on.
			string transactionId = Vault.BeginTransaction();
			string xmlData = Vault.Request.Form.Get("XMLData");
			if (!string.IsNullOrEmpty(xmlData))
			{
				XmlHelper.LoadXml(Vault.InDom, xmlData);
			}
			Vault.Transaction.UserToken = Vault.GetUserTokenForTransaction(Vault.Transaction, Vault.InDom);
			Vault.MakeResponseMessage(Vault.OutDom, transactionId);
			Vault.CloseInnovatorSession(true);
			Utils.XmlUtils.XmlDocumentToResponse(Vault.OutDom, Vault.Response);
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public override void ProcessCommitTransaction()
		{
			InitVaultInDomUsingRequest("ProcessCommitTransaction");
			string transactionId = Vault.Transaction.Id;
			// The presence of any AML element picks the action and its marker path. A document
			// containing <AML> gives "ApplyAML" and checks //AML/empty; otherwise the result is
			// "ApplyItem" and //ApplyItem/empty.
			string soapAction = (Vault.InDom.SelectSingleNode("//AML") == null) ? "ApplyItem" : "ApplyAML";
			object selXpath = (String.Equals(soapAction, "ApplyItem")) ? "//ApplyItem/empty" : "//AML/empty";

			// An "empty" marker means there is nothing to apply, so the else branch commits
			// without moving files or applying AML.
			if (Vault.InDom.SelectSingleNode(selXpath as string) == null)
			{
				// ToArray fixes the set of files once, so the move, the commit ids and the failure
				// cleanup all work on the same structures.
				var transactionDataStructures = Vault.GetTransactionFilesForProcessing(transactionId).ToArray();
				// The inner handler turns any non-SOAP exception into a SoapFaultException
				// carrying its message. The outer handler then moves the files to the
				// failed-transactions directory, ignores move errors, and rethrows. Unlike the
				// implicit path in ProcessApplyItem, a failed commit here does not call
				// CommitTransaction.
				try
				{
					try
					{
						Vault.MoveFilesToPermanentContainer(transactionId, transactionDataStructures);
						List<string> savedFilesIds = transactionDataStructures
							.Select(transactionData => transactionData.VaultFile.Id).ToList();
						Vault.VaultApplyAml(soapAction);
						Vault.UpdateFileInformationAfterVaultApplyItem(transactionDataStructures);
						Vault.CommitTransaction(transactionId, savedFilesIds);
					}
					catch (Exceptions.SoapFaultException)
					{
						throw;
					}
					catch (Exception exception)
					{
						throw new Exceptions.SoapFaultException(String.Format(CultureInfo.InvariantCulture,"Commit transaction failure due the following error: {0}", exception.Message));
					}
				}
				catch (Exception)
				{
					try
					{
						foreach (var transactionData in transactionDataStructures)
						{
							transactionData.VaultFile.Move(Interface.VaultFileContainer.FailedTransactionsDirectory);
						}
					}
					catch (Exception)
					{
					}
					throw;
				}
			}
			else
			{
				Vault.CommitTransaction(transactionId);
			}
			Vault.CloseInnovatorSession(true);
			Utils.XmlUtils.XmlDocumentToResponse(Vault.OutDom, Vault.Response);
		}

		public override void ProcessRollbackTransaction()
		{
			string xmlData = Vault.Request.Form.Get("XMLData");
			if (!string.IsNullOrEmpty(xmlData))
			{
				XmlHelper.LoadXml(Vault.InDom, xmlData);
			}

			// Only the //ApplyItem/empty marker skips the file rollback; an //AML/empty marker
			// does not. Rollback errors are wrapped in a SoapFaultException and leave before the
			// cache cleanup below.
			if (Vault.InDom.SelectSingleNode("//ApplyItem/empty") == null)
			{
				try
				{
					Vault.RollbackTransation(Vault.Transaction.Id);
				}
				catch (Exception exception)
				{
					throw new Exceptions.SoapFaultException(String.Format(CultureInfo.InvariantCulture, "Rollback transaction failure due the following error: {0}", exception.Message));
				}
			}

			// Drops the HttpRuntime cache entry keyed by the transaction id. This is reached when
			// the rollback succeeded or was skipped.
			System.Web.HttpRuntime.Cache.Remove(Vault.Transaction.Id);
			Vault.CloseInnovatorSession(true);
			Utils.XmlUtils.XmlDocumentToResponse(Vault.OutDom, Vault.Response);
		}
		
        // =============================================================================
        // Replication support
        // =============================================================================

        // post request for replicated transaction.
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public override void ExecuteReplicationTxn(XmlDocument inXml, XmlDocument outXml)
        {
			// Starts as an empty document and is replaced by a fault document if processing
			// throws. The callback receives one of the two, and outXml gets "Ok" in either case,
			// so a failure is reported only through the callback.
			XmlDocument pushReplicationResult = XmlUtils.CreateXmlDocument();
			ReplicationTaskManager replicationTaskManager = new ReplicationTaskManager(Vault);
            try
            {
                replicationTaskManager.ProcessExecuteReplicationTxnRequest();
            }
            catch (Exception ex)
            {
                pushReplicationResult = XmlUtils.MakeFault(ex.Message, true);
            }
			replicationTaskManager.VaultResponseCallback(pushReplicationResult);
			Vault.MakeResponseMessage(outXml, "Ok");
        }

        // this vault will be the target of replication
        // post this transaction to the other vault
        public override void PostReplicationTxn()
        {
			// Issues the replication request and writes "Ok" to OutDom. Unlike the transaction
			// handlers, it does not close the session or write the response here.
			ReplicationTaskManager replicationTaskManager = new ReplicationTaskManager(Vault);
			replicationTaskManager.IssueExecuteReplicationTxnRequest();
			Vault.MakeResponseMessage(Vault.OutDom, "Ok");
        }

        public override void UploadFile()
        {
            // All the upload work is delegated to UploadFileAction, with a context built from the
            // current request.
            var action = new UploadFileAction(Vault);
            var actionContext = new ActionContext(Vault.Request);
            action.Execute(actionContext);
        }

        // called by upload-mgr when uploading a file (the old file version)
        // which is explicitly deleted by user from client (e.g. by call of
        // DeleteFile method of Innovator)
        // also called by upload-mgr in case of roll-back of new file adding, if
        // client called AddFile method of Innovator
		public override void PrepareDeleteFile(XmlDocument inXml, XmlDocument outXml)
		{
			string id = null;
			// Matches Envelope and Body by local name, in either the SOAP 1.1 envelope namespace
			// or no namespace, then the unqualified PrepareDeleteFile/Item. The other SOAP
			// handlers below use the same pattern with their own element name.
			const string itemXPath = "/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]" +
									   @"/PrepareDeleteFile/Item";
			var items = inXml.SelectNodes(itemXPath);
			XmlElement item = null;
			// Each item's id is validated and its file moved to the recycle bin. The first failure
			// throws, leaving earlier files already moved. With no matching items, the method only
			// answers "Ok".
			foreach (XmlElement p in items)
			{
				item = p;
				id = item.GetAttribute("id");
				VaultServer.CheckFilePathComponent("fileID", id, default(HttpStatusCode));
				var vaultFile = VaultFactory.CreateFile(Vault.DatabaseName, id, Vault, null, null, true);
				try
				{
					vaultFile.Move(Interface.VaultFileContainer.RecycleBin);
				}
				catch (Exception exception)
				{
					throw new Exceptions.SoapFaultException(exception.Message);
				}
			}
			Vault.MakeResponseMessage(outXml, "Ok");
		}

        // called by upload-mgr when uploading a new file
        // used only when Innovator client modifies an item and sets new file
        // version name
        // the newly uploaded version number should be added to DocumentFile item
		public override void ConfirmAddFile(XmlDocument inXml, XmlDocument outXml)
		{
			string id = null;
			const string itemXPath = "/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]" +
									   @"/ConfirmAddFile/Item";
			var items = inXml.SelectNodes(itemXPath);
			XmlElement item = null;
			var filesNotFound = new Dictionary<string, string>();
			foreach (XmlElement p in items)
			{
				item = p;
				id = item.GetAttribute("id");
				VaultServer.CheckFilePathComponent("fileID", id, default(HttpStatusCode));
				// An IOException from creating the file, or one thrown when the file is found
				// outside the permanent container, is recorded rather than aborting the loop.
				try
				{
					var vaultFile = VaultFactory.CreateFile(Vault.DatabaseName, id, Vault, null, null, true);
					if (vaultFile.CurrentLocation != Interface.VaultFileContainer.PermanentContainer)
					{
						throw new IOException();
					}
				}
				catch (IOException)
				{
					// Dictionary.Add throws ArgumentException for a duplicate id, so two failing
					// items with the same id escape this handler.
					filesNotFound.Add(id, "File with ID \"" + id + "\" is not exists in the permanent container.");
				}
			}
			// All items are checked first, and every missing file is then passed to
			// HandleFilesFailure together.
			if (filesNotFound.Count > 0)
			{
				VaultServer.HandleFilesFailure(filesNotFound);
			}
			Vault.MakeResponseMessage(outXml, "Ok");
		}

        // called by upload-mgr when uploading a file (the old file version)
        // which is implicitly deleted by user from client (e.g. by call of
        // AddFile method of Innovator with another file version name).
        // Usually if you do not explicitly delete a file then such files are not
        // deleted at this moment.
        // If old file is explicitly set for removing
        // then PrepareDeleteFile/ConfirmDeleteFile methods are used.
		public override void ConfirmDeleteFile(XmlDocument inXml, XmlDocument outXml)
		{
			string id = null;
			const string itemXPath = "/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]" +
									   @"/ConfirmDeleteFile/Item";
			var items = inXml.SelectNodes(itemXPath);
			XmlElement item = null;
			foreach (XmlElement p in items)
			{
				item = p;
				id = item.GetAttribute("id");
				VaultServer.CheckFilePathComponent("fileID", id, default(HttpStatusCode));
				var vaultFile = VaultFactory.CreateFile(Vault.DatabaseName, id, Vault, null, null, true);
				try
				{
					// Cleans the container of each listed file in turn; the first failure stops
					// the loop as a SoapFaultException.
					vaultFile.CleanContainer();
				}
				catch (Exception exception)
				{
					throw new Exceptions.SoapFaultException(exception.Message);
				}
			}
			Vault.MakeResponseMessage(outXml, "Ok");
		}

        // restore file from recycle-bin
		public override void RestoreFile(XmlDocument inXml, XmlDocument outXml)
		{
			string id = null;
			const string itemXPath = "/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]" +
									   @"/RestoreFile/Item";
			var items = inXml.SelectNodes(itemXPath);
			XmlElement item = null;
			foreach (XmlElement p in items)
			{
				item = p;
				id = item.GetAttribute("id");
				VaultServer.CheckFilePathComponent("fileID", id, default(HttpStatusCode));
				var vaultFile = VaultFactory.CreateFile(Vault.DatabaseName, id, Vault, null, null, true);
				try
				{
					// Restoring moves the file from the recycle bin back into the permanent
					// container.
					vaultFile.Move(Interface.VaultFileContainer.PermanentContainer);
				}
				catch (Exception exception)
				{
					throw new Exceptions.SoapFaultException(exception.Message);
				}
			}
			Vault.MakeResponseMessage(outXml, "Ok");
		}

        // make a new clone of the file
        // clone could be the local one (fully on this vault), partial-local (created
        // with the specified file name) or foreign (full copy from another vault)
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public override void CloneFile(XmlDocument inXml, XmlDocument outXml)
		{
			string oldId = null;
			string newId = null;
			string sourceVault = null;
			string targetVault = null;
			const string itemXPath = "/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]" +
									   @"/CloneFile/Item";
			var items = inXml.SelectNodes(itemXPath);
			XmlElement item = null;
			foreach (XmlElement p in items)
			{
				item = p;
				oldId = item.GetAttribute("oldId");
				newId = item.GetAttribute("newId");
				var node = item.SelectSingleNode("source_vault");
				sourceVault = (node != null) ? node.InnerText : null;
				node = item.SelectSingleNode("target_vault");
				targetVault = (node != null) ? node.InnerText : null;
				node = item.SelectSingleNode("old_file_name");
				string oldFileName = (node != null) ? node.InnerText : null;
				node = item.SelectSingleNode("new_file_name");
				string newFileName = (node != null) ? node.InnerText : null;
				// A missing new_file_name defaults to the old name, so a clone without renaming
				// keeps the original file name.
				if (newFileName == null) newFileName = oldFileName;
				VaultServer.CheckFilePathComponent("oldId", oldId, default(HttpStatusCode));
				VaultServer.CheckFilePathComponent("newId", newId, default(HttpStatusCode));
				// Names are checked only when present; the ids are checked unconditionally above.
				if (oldFileName != null) VaultServer.CheckFilePathComponent("oldFileName", oldFileName, default(HttpStatusCode));
				if (newFileName != null) VaultServer.CheckFilePathComponent("newFileName", newFileName, default(HttpStatusCode));

				// The new file is created before the branch, because it is either the download
				// target or the copy destination.
				IVaultFile newFile = VaultFactory.CreateFile(Vault.DatabaseName, newId, Vault, newFileName, null, true);
				// A foreign clone needs both vaults given and different. If either is missing or
				// they match, the file is copied locally from oldId.
				if (sourceVault != null && targetVault != null && sourceVault != targetVault)
				{
					if (string.IsNullOrEmpty(oldFileName))
					{
						throw (new ArgumentException("File name must be specified for downloading a file from another vault."));
					}
					// The source vault URL gets the database, old id and escaped file name as
					// query parameters; for example, a name "a b.txt" is sent as "a%20b.txt".
					Uri url = new Uri(string.Format(CultureInfo.InvariantCulture, "{0}?dbName={1}&fileId={2}&fileName={3}", sourceVault,
						Vault.DatabaseName, oldId, Uri.EscapeDataString(oldFileName)));
					try
					{
                        Utils.Utils.DownloadFile(Vault.RequestSender, url, newFile, Vault.SetHeadersCallback, "GetReplicatedFile");
                    }
					catch (Exception exception)
					{
						// A download failure does not throw. The fault is loaded into
						// Vault.OutDom, and the method returns before any later items or the "Ok"
						// message.
						XmlHelper.LoadXml(Vault.OutDom, Utils.XmlUtils.MakeFault(exception.Message, false).OuterXml);
						return;
					}
				}
				else
				{
					var fileOriginal = VaultFactory.CreateFile(Vault.DatabaseName, oldId, Vault, oldFileName, null, true);
					try
					{
						newFile.CopyFrom(fileOriginal);
					}
					catch (Exception exception)
					{
						throw new Exceptions.SoapFaultException(exception.Message);
					}
				}
			}
			Vault.MakeResponseMessage(outXml, "Ok");
		}

        // delete the clone of the file
        // could be local or partial-local or foreign
        // there could be situation that file does not exist when you are going
        // to delete - it is not an error - the original document file Id might have 
        // been changed before item is saved
		public override void DeleteClone(XmlDocument inXml, XmlDocument outXml)
		{
			string id = null;
			const string itemXPath = "/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]" +
									   @"/DeleteClone/Item";
			var items = inXml.SelectNodes(itemXPath);
			XmlElement item = null;
			foreach (XmlElement p in items)
			{
				item = p;
				// The clone is identified by the item's newId attribute, not by id.
				id = item.GetAttribute("newId");
				VaultServer.CheckFilePathComponent("fileID", id, default(HttpStatusCode));
				var file = VaultFactory.CreateFile(Vault.DatabaseName, id, Vault, null, null, true);
				try
				{
					// The file is moved to the recycle bin first and then cleaned; an exception
					// from either step is wrapped as a SoapFaultException.
					file.Move(Interface.VaultFileContainer.RecycleBin);
					file.CleanContainer();
				}
				catch (Exception exception)
				{
					throw new Exceptions.SoapFaultException(exception.Message);
				}
			}
			Vault.MakeResponseMessage(outXml, "Ok");
		}

        // renames file (updates it meta-data only)
        // used to update file name in DMS if user has changed original document
        // name on the client-side
		public override void RenameFile(XmlDocument inXml, XmlDocument outXml)
		{
			string id = null;
			string oldName = null;
			string newName = null;
			const string itemXPath = "/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]" +
									   @"/RenameFile/Item";
			var items = inXml.SelectNodes(itemXPath);
			XmlElement item = null;
			foreach (XmlElement p in items)
			{
				item = p;
				id = item.GetAttribute("id");
				oldName = item.GetAttribute("oldName");
				newName = item.GetAttribute("newName");
				VaultServer.CheckFilePathComponent("fileID", id, default(HttpStatusCode));
				VaultServer.CheckFilePathComponent("oldName", oldName, default(HttpStatusCode));
				VaultServer.CheckFilePathComponent("newName", newName, default(HttpStatusCode));
				var oldFile = VaultFactory.CreateFile(Vault.DatabaseName, id, Vault, oldName, null, true);
				try
				{
					// The file is looked up under its old name, and a missing file is turned into
					// an error. That error and any rename failure both reach the caller as a
					// SoapFaultException prefixed with "RenameFile".
					if (!oldFile.Exists)
					{
						throw new FileNotFoundException("Source file (Id=" + id + "; Name=" + oldName + ") not found");
					}
					
					oldFile.Rename(newName);
				}
				catch (Exception exception)
				{
					throw new Exceptions.SoapFaultException("RenameFile (" + exception.Message + ")");
				}
			}
			Vault.MakeResponseMessage(outXml, "Ok");
		}
	}
}
