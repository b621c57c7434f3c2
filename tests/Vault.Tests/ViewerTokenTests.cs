/*
 * Tests file-token promotion with a viewer login and password read from the pdftron_user operating
 * parameter, written as login|password. The fake broker records every login:password pair it
 * receives and refuses the first call with a SOAP fault unless AcceptMd5 is set. The test expects
 * an MD5 hex attempt first, then a SHA-256 hex attempt. It calls GetPdfTronUserInfo with the
 * config before promoting the token.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using Aras.Client.Core;
using Aras.PDFTron;
using Aras.PDFTron.BrokerService;
using Xunit;

namespace Vault.Tests
{
	/// <summary>
	/// Part 013, before its licence step: the viewer user (operating parameter pdftron_user) promotes a
	/// file token through the broker, with the MD5 of its password first and SHA-256 after a SOAP fault.
	/// </summary>
	public class ViewerTokenTests
	{
		private sealed class Config : IClientConfig
		{
			private readonly string _user;

			public Config(string user)
			{
				_user = user;
			}

			public object GetOperatingParameter(string parameterName)
			{
				// Answers only pdftron_user and returns null for any other name, so the
				// two-argument overload falls back to its default.
				return parameterName == "pdftron_user" ? _user : null;
			}

			public object GetOperatingParameter(string parameterName, object defaultValue)
			{
				return GetOperatingParameter(parameterName) ?? defaultValue;
			}
		}

		private sealed class Broker : IAuthenticationBroker
		{
			public readonly List<string> Passwords = new List<string>();
			public bool AcceptMd5;

			public string ValidateFileDownloadTokenAndPromote(string token, FileDownloadParameters param, string userName, string userPassword)
			{
				Passwords.Add(userName + ":" + userPassword);
				// Only the first recorded call can fail; with AcceptMd5 false it throws, so a
				// token comes back only if the caller tries again.
				if (Passwords.Count == 1 && !AcceptMd5)
					throw new SoapException("md5 refused", XmlQualifiedName.Empty);
				// Token and fileId are built into the result so the test can check it, e.g. T1 and
				// F1 give user-token-for-T1-F1.
				return "user-token-for-" + token + "-" + param.fileId;
			}

			public void Dispose()
			{
			}
		}

		private static string Hex(HashAlgorithm algorithm, string text)
		{
			// Uppercase hex with no dashes, built from the ASCII bytes of the text.
			return BitConverter.ToString(algorithm.ComputeHash(Encoding.ASCII.GetBytes(text))).Replace("-", "");
		}

		[Fact]
		public void FileToken_PromotedWithMd5ThenSha256OfTheViewerPassword()
		{
			XODConverter.GetPdfTronUserInfo(new Config("viewer|secret"));
			var broker = new Broker();

			var userToken = XODConverter.GetUserTokenByFileToken("T1", "F1", "db", () => broker);

			Assert.Equal("user-token-for-T1-F1", userToken);
			// Order matters: the MD5 pair is the refused first call and the SHA-256 pair is the
			// retry.
			Assert.Equal(new[] { "viewer:" + Hex(MD5.Create(), "secret"), "viewer:" + Hex(SHA256.Create(), "secret") }, broker.Passwords);
		}

		[Theory]
		[InlineData("viewer|se|cret", typeof(FormatException))]
		[InlineData("|secret", typeof(ArgumentException))]
		[InlineData(null, typeof(NotSupportedException))]
		public void ViewerUser_MustBeLoginBarPassword(string value, Type error)
		{
			// An extra bar gives FormatException, an empty login gives ArgumentException, and an
			// unset parameter gives NotSupportedException.
			Assert.Throws(error, () => XODConverter.GetPdfTronUserInfo(new Config(value)));
		}
	}
}
