// Stand-in for the PLM server core's authentication broker: file download tokens. A logged-in user
// gets a token for a File item; the vault validates it, or validates it and promotes it to a user
// token (sent back as the AUTHUSERTOKEN header) for the user who asked for it.
using System;
using System.Globalization;
using System.Web;
using Aras.Server.Core;

namespace Aras.IOME
{
	public class AuthenticationBrokerValidationException : Exception
	{
		public AuthenticationBrokerValidationException(string message) : base(message)
		{
		}
	}

	public sealed class AuthenticationBrokerImplementation : IDisposable
	{
		private static readonly TimeSpan TokenLifetime = TimeSpan.FromMinutes(5);
		private readonly string _databaseName;
		private readonly IErrorLookup _errorLookup = new ErrorLookup();

		public AuthenticationBrokerImplementation(string dbName)
		{
			_databaseName = dbName;
		}

		/// <summary>A parameter of the current request: dbName is its DATABASE header.</summary>
		public static string GetContextParam(string name)
		{
			var request = HttpContext.Current?.Request;
			if (request == null)
				return null;
			return name == "dbName" ? request.Headers["DATABASE"] : request.Headers[name];
		}

		private InnovatorStore Store
		{
			get
			{
				var store = InnovatorStore.Get(_databaseName);
				if (store == null)
					throw new AuthenticationBrokerValidationException(_errorLookup.Lookup("SOAP_DatabaseNotFound", _databaseName));
				return store;
			}
		}

		private static string Now(TimeSpan offset)
		{
			return DateTime.UtcNow.Add(offset).ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
		}

		private static string Read(object param, string name)
		{
			return param?.GetType().GetProperty(name)?.GetValue(param) as string;
		}

		/// <summary>A token for the file of param, for the user of the current request (checked by its headers).</summary>
		public string GetFileDownloadToken(object param)
		{
			var request = HttpContext.Current.Request;
			var userId = ValidateCaller(request.Headers["AUTHUSER"], request.Headers["AUTHPASSWORD"]);
			var fileId = Read(param, "fileId");
			var parameters = new InnovatorDBCommandParameterCollection();
			parameters.Add("@file", InnovatorDataType.String, fileId ?? "");
			if (Store.ExecuteSelectCommand("SELECT [id] FROM [innovator].[FILE] WHERE [id] = @file", parameters).Eof)
				throw new AuthenticationBrokerValidationException(_errorLookup.Lookup("Broker_FileNotFound", fileId));
			var token = InnovatorStore.NewId();
			parameters.Add("@token", InnovatorDataType.String, token);
			parameters.Add("@user", InnovatorDataType.String, userId);
			parameters.Add("@expires", InnovatorDataType.String, Now(TokenLifetime));
			Store.ExecuteSQL("INSERT INTO [innovator].[FILE_DOWNLOAD_TOKEN] ([token], [file_id], [user_id], [expires_on]) VALUES (@token, @file, @user, @expires)", parameters);
			return token;
		}

		public string[] GetFilesDownloadTokens(object[] parameters)
		{
			return Array.ConvertAll(parameters, GetFileDownloadToken);
		}

		/// <summary>The id of the user with this login and password hash; else a validation error.</summary>
		private string ValidateCaller(string userName, string userPassword)
		{
			try
			{
				return Startup.ValidateUser(_errorLookup, _databaseName, userName, userPassword ?? "");
			}
			catch (InnovatorServerException)
			{
				throw new AuthenticationBrokerValidationException(_errorLookup.Lookup("Broker_UserNotValid"));
			}
		}

		/// <summary>The user id of a token for this file that has not expired; else a validation error.</summary>
		private string Validate(string token, object param)
		{
			var parameters = new InnovatorDBCommandParameterCollection();
			parameters.Add("@token", InnovatorDataType.String, token ?? "");
			parameters.Add("@file", InnovatorDataType.String, Read(param, "fileId") ?? "");
			parameters.Add("@now", InnovatorDataType.String, Now(TimeSpan.Zero));
			var rows = Store.ExecuteSelectCommand("SELECT [user_id] FROM [innovator].[FILE_DOWNLOAD_TOKEN] WHERE [token] = @token AND [file_id] = @file AND [expires_on] > @now", parameters);
			if (rows.Eof)
				throw new AuthenticationBrokerValidationException(_errorLookup.Lookup("Broker_TokenNotValid"));
			return (string)rows["user_id"];
		}

		public void ValidateFileDownloadToken(string token, object param)
		{
			Validate(token, param);
		}

		/// <summary>Checks the caller (user name and password hash) and the file token, which is used up; returns a user token of the token's user.</summary>
		public string ValidateFileDownloadTokenAndPromote(string token, object param, string userName, string userPassword)
		{
			ValidateCaller(userName, userPassword);
			var userId = Validate(token, param);
			var parameters = new InnovatorDBCommandParameterCollection();
			parameters.Add("@token", InnovatorDataType.String, token);
			Store.ExecuteSQL("DELETE FROM [innovator].[FILE_DOWNLOAD_TOKEN] WHERE [token] = @token", parameters);
			var userToken = InnovatorStore.NewId();
			parameters.Add("@user_token", InnovatorDataType.String, userToken);
			parameters.Add("@user", InnovatorDataType.String, userId);
			parameters.Add("@expires", InnovatorDataType.String, Now(TokenLifetime));
			Store.ExecuteSQL("INSERT INTO [innovator].[USER_TOKEN] ([token], [user_id], [expires_on]) VALUES (@user_token, @user, @expires)", parameters);
			return userToken;
		}

		/// <summary>The user of a promoted user token (AUTHUSERTOKEN header); else an authentication fault.</summary>
		internal static string ValidateUserToken(IErrorLookup errorLookup, string database, string userToken)
		{
			var store = InnovatorStore.Get(database);
			if (store == null)
				throw new InnovatorServerException("SOAP-ENV:Server.Authentication", errorLookup.Lookup("SOAP_DatabaseNotFound", database));
			var parameters = new InnovatorDBCommandParameterCollection();
			parameters.Add("@token", InnovatorDataType.String, userToken);
			parameters.Add("@now", InnovatorDataType.String, Now(TimeSpan.Zero));
			var rows = store.ExecuteSelectCommand("SELECT [user_id] FROM [innovator].[USER_TOKEN] WHERE [token] = @token AND [expires_on] > @now", parameters);
			if (rows.Eof)
				throw new InnovatorServerException("SOAP-ENV:Server.Authentication", errorLookup.Lookup("SOAP_AuthenticationFailed", "user token"));
			return (string)rows["user_id"];
		}

		public void Dispose()
		{
		}
	}
}
