/*
 * Runs the JalraNia program under mono as a child process and checks its console output in three
 * cases: with no arguments, against a one-shot HttpListener on a free loopback port that records
 * the query string and replies with <br>-separated lines, and against a port where nothing
 * listens.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace BaseParts.Tests
{
	// 001 JalraNia, run as "mono JalraNia.exe ...", against a local listener standing for rs.aspx.
	public class SchedulerTests
	{
		/// <summary>
		/// Every argument and the exe path are quoted, so Run("a b", "5") gives mono
		/// "&lt;dir&gt;/JalraNia.exe" "a b" "5". Standard output is read to the end before
		/// WaitForExit, so a full output pipe cannot block the child.
		/// </summary>
		private static string Run(params string[] args)
		{
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JalraNia.exe");
			var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true
			};
			using (Process process = Process.Start(info))
			{
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}

		/// <summary>
		/// Port 0 lets the system pick an unused loopback port, which is read back and released so
		/// the test can bind it or leave it unbound.
		/// </summary>
		private static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		[Fact]
		public void WithoutArgumentsPrintsUsage()
		{
			Assert.StartsWith("Usage: JalraNia ResponseServerPath [Minutes]", Run());
		}

		[Fact]
		public void SendsRunScheduledReportsAndPrintsTheReply()
		{
			string prefix = "http://127.0.0.1:" + FreePort() + "/Reporting/";
			using (var listener = new HttpListener())
			{
				listener.Prefixes.Add(prefix);
				listener.Start();
				string query = null;
				Task serve = Task.Run(() =>
				{
					HttpListenerContext context = listener.GetContext();
					query = context.Request.Url.Query;
					byte[] body = Encoding.UTF8.GetBytes("Report 1 sent<br>Report 2 sent<br/>");
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				});

				// The izu:, izp: and t: arguments become izUser, izPassword and tenants in the
				// query; the space is sent as +, the & as %26 and the comma as is.
				string output = Run(prefix + "rs.aspx", "5", "izu:John Doe", "izp:p&w", "t:a,b");

				serve.Wait(10000);
				Assert.Equal("?run_scheduled_reports=5&izUser=John+Doe&izPassword=p%26w&tenants=a,b", query);
				Assert.Equal("Report 1 sent" + Environment.NewLine + "Report 2 sent" + Environment.NewLine, output);
			}
		}

		[Fact]
		public void ReportsAFailedRequest()
		{
			Assert.StartsWith("Can not schedule reports: ", Run("http://127.0.0.1:" + FreePort() + "/rs.aspx"));
		}
	}
}
