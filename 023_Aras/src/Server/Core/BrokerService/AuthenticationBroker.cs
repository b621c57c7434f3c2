/*
 * Exposes file download token operations as SOAP and script web methods that delegate to
 * AuthenticationBrokerImplementation. Each method rejects a null parameter set, creates an
 * implementation bound to a database name, and calls the matching method inside a using block.
 * Errors are turned into SoapException faults. Validation failures keep their own message, and any
 * other error is replaced by a generic message. Both kinds carry the same fault code and keep the
 * original exception as the inner exception.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.Script.Services;
using System.Xml;
using Aras.IOME;

namespace Aras.Server.Core.BrokerService
{
	[WebServiceAttribute]
	[ScriptService]
	public class AuthenticationBroker : WebService
	{
		/// <summary>
		/// Fault code shared by every fault this class throws, so clients can tell broker faults
		/// apart by code rather than by message text.
		/// </summary>
		private static XmlQualifiedName GetCodeForException()
		{
			return new System.Xml.XmlQualifiedName("AuthenticationBrokerValidation");
		}

		/// <summary>
		/// Builds "Unknown exception on AuthenticationBroker" from the type name, so the text of
		/// unexpected errors is not passed on to the client.
		/// </summary>
		private static string GetGeneralExceptionMessage()
		{
			return "Unknown exception on " + typeof(AuthenticationBroker).Name;
		}

		[WebMethod(EnableSession = true)]
		[ScriptMethod()]
		public string GetFileDownloadToken(global::FileDownloadParameters param)
		{
			if (param == null)
			{
				throw new SoapException("Parameters list is empty", GetCodeForException());
			}

			string dbName = param.dbName;
			// Only this method falls back to a context parameter when the caller sends a null or
			// empty database name; the other methods pass param.dbName on as received.
			if (string.IsNullOrEmpty(dbName))
			{
				dbName = AuthenticationBrokerImplementation.GetContextParam("dbName");
			}

			using (AuthenticationBrokerImplementation fileTokenStorage = new AuthenticationBrokerImplementation(dbName))
			{
				try
				{
					return fileTokenStorage.GetFileDownloadToken(param);
				}
                catch (AuthenticationBrokerValidationException ex)
                {
                    // Throwing from inside the using block still disposes fileTokenStorage before
                    // the fault leaves the method.
                    throw new SoapException(ex.Message, GetCodeForException(), ex);
                }
				catch (Exception ex)
				{
					throw new SoapException(GetGeneralExceptionMessage(), GetCodeForException(), ex);
				}
			}

		}

		[WebMethod(EnableSession = true)]
		[ScriptMethod()]
		public void ValidateFileDownloadToken(string token, global::FileDownloadParameters param)
		{
			if (param == null)
			{
				throw new SoapException("Parameters list is empty", GetCodeForException());
			}

			using (var fileTokenStorage = new AuthenticationBrokerImplementation(param.dbName))
			{
				try
				{
					fileTokenStorage.ValidateFileDownloadToken(token, param);
				}
                catch (AuthenticationBrokerValidationException ex)
                {
                    throw new SoapException(ex.Message, GetCodeForException(), ex);
                }
                catch (Exception ex)
				{
					throw new SoapException(GetGeneralExceptionMessage(), GetCodeForException(), ex);
				}
			}
		}

		[WebMethod(EnableSession = true)]
		[ScriptMethod()]
		public string ValidateFileDownloadTokenAndPromote(string token, global::FileDownloadParameters param, string userName, string userPassword)
		{
			if (param == null)
			{
				throw new SoapException("Parameters list is empty", GetCodeForException());
			}
			using (var fileTokenStorage = new AuthenticationBrokerImplementation(param.dbName))
			{
				try
				{
					return fileTokenStorage.ValidateFileDownloadTokenAndPromote(token, param, userName, userPassword);
				}
                catch (AuthenticationBrokerValidationException ex)
                {
                    throw new SoapException(ex.Message, GetCodeForException(), ex);
                }
                catch (Exception ex)
				{
					throw new SoapException(GetGeneralExceptionMessage(), GetCodeForException(), ex);
				}
			}
		}

		[WebMethod(EnableSession = true)]
		[ScriptMethod()]
		public string[] GetFilesDownloadTokens(global::FileDownloadParameters[] parameters)
		{
			if (parameters == null || parameters.Length == 0)
			{
				throw new SoapException("Parameters list is empty", GetCodeForException());
			}

			// All tokens are issued against the database named by the first entry. A null or empty
			// array is rejected above, so index 0 always exists here.
			using (var fileTokenStorage = new AuthenticationBrokerImplementation(parameters[0].dbName))
			{
				try
				{
					return fileTokenStorage.GetFilesDownloadTokens(parameters);
				}
                catch (AuthenticationBrokerValidationException ex)
                {
                    throw new SoapException(ex.Message, GetCodeForException(), ex);
                }
                catch (Exception ex)
				{
					throw new SoapException(GetGeneralExceptionMessage(), GetCodeForException(), ex);
				}
			}
		}
	}
}
