/*
 * Calls the conversion service's Convert directly through Web.Convert, passing task AML and the
 * DB, AUTHUSER and AUTHPASSWORD headers. A good call must give exactly one result built by the
 * test converter and leave no sandbox behind. Bad headers, an unknown converter or a task id that
 * leads out of the temp folder must each give a fault, and the converter must not run.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

namespace ConversionFramework.Tests
{
	/// <summary>/ConversionServer's ConversionService.asmx over SOAP, with the tests' converter registered as TestReport.</summary>
	[Collection("TestReport")]
	public class ConversionServiceTests
	{
		[Fact]
		public void ConvertRunsTheRulesConverterLoggedInAsTheHeadersUserInASandboxFolder()
		{
			// The task id names the sandbox folder: the converter's status reports that folder's
			// name, and the final check looks for a folder of this id.
			var id = "T" + Guid.NewGuid().ToString("N");
			var response = new XmlDocument();
			response.LoadXml(Web.Convert(Web.TaskAml(id, "TestReport", "F1000000000000000000000000000001", "hello"), Web.Database, "admin", "innovator"));

			// local-name() matches the elements whatever SOAP namespace prefixes the response
			// uses.
			var results = response.SelectNodes("//*[local-name()='ConvertResult']/*[local-name()='FileConversionResult']");
			Assert.Equal(1, results.Count);
			Assert.Equal("F1000000000000000000000000000001", results[0].SelectSingleNode("*[local-name()='VaultFileId']").InnerText);
			// The file name came from /Server through the converter's connection; the sandbox existed while it ran.
			Assert.Equal("frame.pdf|True|" + id + "|hello", results[0].SelectSingleNode("*[local-name()='Status']").InnerText);
			// The sandbox must be gone once the call has returned.
			Assert.False(Directory.Exists(Path.Combine(Web.WebFolder, "ConversionServer", "temp", id)));
		}

		/// <summary>
		/// Each row passes its reason as user data. A null database leaves the DB header out.
		/// "../escaped" as the task id would place the sandbox outside temp. The last value is text
		/// the fault must contain.
		/// </summary>
		[Theory]
		[InlineData("missing database", null, "admin", "innovator", "T1", "TestReport", "dbName")]
		[InlineData("missing password", "InnovatorSolutions", "admin", "", "T2", "TestReport", "password")]
		[InlineData("wrong password", "InnovatorSolutions", "admin", "wrong", "T3", "TestReport", "Authentication")]
		[InlineData("unknown converter", "InnovatorSolutions", "admin", "innovator", "T4", "NoSuchConverter", "NoSuchConverter converter is not specified in config file")]
		[InlineData("task id outside temp", "InnovatorSolutions", "admin", "innovator", "../escaped", "TestReport", "inside the temp folder")]
		public void ConvertAnswersAFaultWhenItCannotRun(string reason, string database, string user, string password, string id, string converter, string expected)
		{
			var response = Web.Convert(Web.TaskAml(id, converter, "F1000000000000000000000000000001", reason), database, user, password);
			Assert.Contains("Fault", response);
			Assert.Contains(expected, response);
			// No Status element shows the converter never produced a result.
			Assert.DoesNotContain("<Status>", response);
		}
	}
}
