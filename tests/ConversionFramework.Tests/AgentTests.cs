using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace ConversionFramework.Tests
{
	/// <summary>
	/// The agent program (017) from its start in console mode, beside its exe a conversion.config with one
	/// cycle; it logs in to /Server with an impersonation token and converts the pending tasks of its rule.
	/// </summary>
	[Collection("TestReport")]
	public class AgentTests
	{
		[Fact]
		public void TheAgentInConsoleModeRunsItsCycleAndAnswersStatusNotificationAndQuitOnItsEndpoint()
		{
			var items = new ConversionItems();
			var rule = items.AddRule("TestReport");
			var task = items.AddTask(rule, "agent");

			string endpoint;
			var folder = PrepareFolder(out endpoint);
			File.WriteAllText(Path.Combine(folder, "conversion.config"), "<?xml version=\"1.0\"?><configuration><configSections><section name=\"Innovator\" "
				+ "type=\"Aras.Server.Configuration.InnovatorConfigurationSection, Aras.Server.Agent\"/></configSections><Innovator><Conversion><ProcessingCycles>"
				+ "<cycle DB=\"" + Web.Database + "\" User=\"admin\" Password=\"innovator\" Interval=\"60000\" MaxBatch=\"5\" ConversionRuleName=\"" + rule + "\"/>"
				+ "</ProcessingCycles></Conversion></Innovator></configuration>");

			using (var agent = Start(folder))
			{
				try
				{
					var status = "";
					for (var i = 0; i < 60 && status != "Succeeded"; i++)
					{
						Thread.Sleep(1000);
						status = items.GetTask(task).getProperty("status");
					}
					Assert.Equal("Succeeded", status);
					Assert.Contains("frame.pdf|True|" + task + "|agent", items.GetTask(task).getRelationships("ConversionTaskResult").getItemByIndex(0).getProperty("status"));

					var answer = CallAgent(endpoint, "Status", "<task>Conversion</task>");
					Assert.Contains("cycle db_name=\"" + Web.Database + "\" state=\"false\"", WebUtility.HtmlDecode(answer));

					// The next run is a minute away: a notification of the rule's new task runs the cycle at once.
					var next = items.AddTask(rule, "notified");
					CallAgent(endpoint, "Notification", "<message i:type=\"a:OnCreateConversionTaskMessage\" xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\" "
						+ "xmlns:a=\"http://schemas.datacontract.org/2004/07/Aras.ConversionFramework.Messages\"><a:ConversionRuleName>" + rule + "</a:ConversionRuleName></message>");
					status = "";
					for (var i = 0; i < 20 && status != "Succeeded"; i++)
					{
						Thread.Sleep(500);
						status = items.GetTask(next).getProperty("status");
					}
					Assert.Equal("Succeeded", status);

					// Quit answers, then the agent stops: its console loop ends once input has ended.
					Assert.Contains("<QuitResult>true</QuitResult>", CallAgent(endpoint, "Quit", ""));
					agent.StandardInput.Close();
					Assert.True(agent.WaitForExit(20000), "The agent did not stop after Quit.");
					Assert.Equal(0, agent.ExitCode);
				}
				finally
				{
					if (!agent.HasExited)
						agent.Kill();
					Directory.Delete(folder, true);
				}
			}
		}

		/// <summary>A folder with the agent's files and an exe.config naming /Server and a free port for the endpoint.</summary>
		private static string PrepareFolder(out string endpoint)
		{
			var folder = Path.Combine(Path.GetTempPath(), "cf-agent-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			var source = Path.GetDirectoryName(new Uri(typeof(AgentTests).Assembly.CodeBase).LocalPath);
			foreach (var file in Directory.GetFiles(source))
				if (file.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) || Path.GetFileName(file) == "OAuth.config")
					File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
			endpoint = "http://127.0.0.1:" + FreePort() + "/InternalAgent";
			File.WriteAllText(Path.Combine(folder, "Aras.Server.Agent.Service.exe.config"), "<?xml version=\"1.0\"?><configuration><appSettings>"
				+ "<add key=\"InnovatorServer\" value=\"" + Web.BaseUrl + "/Server/InnovatorServer.aspx\"/></appSettings><system.serviceModel><services>"
				+ "<service name=\"Aras.Server.Agent.Service.InternalAgent\" behaviorConfiguration=\"b\"><endpoint address=\"" + endpoint
				+ "\" binding=\"basicHttpBinding\" contract=\"Aras.Server.Agent.IInternalAgent\"/></service></services>"
				+ "<behaviors><serviceBehaviors><behavior name=\"b\"/></serviceBehaviors></behaviors></system.serviceModel></configuration>");
			return folder;
		}

		private static Process Start(string folder)
		{
			return Process.Start(new ProcessStartInfo("mono", "Aras.Server.Agent.Service.exe -teststart")
			{
				WorkingDirectory = folder, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
			});
		}

		[Fact]
		public void AnEnabledReplicationNodeGetsAThreadThatLogsInAndSendsItsQueueRequest()
		{
			// A transaction of a File whose content no vault holds, from the default vault to the second one.
			var innovator = Web.Login();
			var file = innovator.applyAML("<AML><Item type='File' action='add'><filename>none.txt</filename></Item></AML>").getID();
			var txn = innovator.applyAML("<AML><Item type='ReplicationTxn' action='add'><file_id>" + file + "</file_id><from_vault>67BBB9204FE84A8981ED8313049BA06C</from_vault>"
				+ "<to_vault>9D2C4B6A8E0F41A3B5C7D9E1F3A5B7C9</to_vault><replication_type>Copy</replication_type><replication_status>Pending</replication_status></Item></AML>").getID();
			string endpoint;
			var folder = PrepareFolder(out endpoint);
			File.WriteAllText(Path.Combine(folder, "replication.config"), "<replication status=\"enabled\"><rnode db=\"" + Web.Database + "\" user=\"admin\" interval=\"1\"/></replication>");
			using (var agent = Start(folder))
			{
				try
				{
					var status = "Pending";
					for (var i = 0; i < 30 && status == "Pending"; i++)
					{
						Thread.Sleep(1000);
						status = innovator.getItemById("ReplicationTxn", txn).getProperty("replication_status");
					}
					// The server had the target vault carry the queue out: the source vault has no such file.
					Assert.Equal("Failed", status);
					Assert.Contains("<thread name=\"Vault Replication - " + Web.Database + "\"", WebUtility.HtmlDecode(CallAgent(endpoint, "Status", "<task>Replication</task>")));
				}
				finally
				{
					// The replication threads are foreground threads: the agent does not end on a key while they run.
					agent.Kill();
					agent.WaitForExit(10000);
					Directory.Delete(folder, true);
				}
			}
		}

		private static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		private static string CallAgent(string endpoint, string operation, string arguments)
		{
			var body = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><" + operation
				+ " xmlns=\"http://tempuri.org/\">" + arguments + "</" + operation + "></s:Body></s:Envelope>");
			var request = (HttpWebRequest)WebRequest.Create(endpoint);
			request.Method = "POST";
			request.ContentType = "text/xml; charset=utf-8";
			request.Headers["SOAPAction"] = "\"http://tempuri.org/IInternalAgent/" + operation + "\"";
			using (var stream = request.GetRequestStream())
				stream.Write(body, 0, body.Length);
			using (var response = request.GetResponse())
			using (var reader = new StreamReader(response.GetResponseStream()))
				return reader.ReadToEnd();
		}
	}
}
