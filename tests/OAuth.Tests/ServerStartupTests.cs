/*
 * Builds the server's OWIN start-up by reflection, with no OAuth.config in the test folder, into a
 * pipeline that ends in a stub app which sets test.Passed. It then sends one Basic and one Bearer
 * request through it. The Basic request must reach the stub. The Bearer request must be stopped
 * and answered with a text/xml SOAP fault that names the missing OAuth.config.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Owin.Builder;
using Xunit;

namespace OAuth.Tests
{
	using AppFunc = Func<IDictionary<string, object>, Task>;

	/// <summary>023's OWIN start-up, built as the OWIN host builds it, with no OAuth.config beside it.</summary>
	public class ServerStartupTests
	{
		[Fact]
		public void FailedSetUpTurnsBearerRequestsIntoSoapFaults()
		{
			// The test only means something when OAuth.config is absent from the output folder, so
			// that is asserted first.
			Assert.False(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OAuth.config")));
			var app = new AppBuilder();
			app.Properties["builder.DefaultApp"] = (AppFunc)(env => { env["test.Passed"] = true; return Task.FromResult(0); });
			// Loaded by name with throwOnError set, so a missing assembly fails the test at once.
			// The nonpublic flag lets Activator create the instance even if its constructor is not
			// public.
			var startup = Type.GetType("Aras.Web.Server.Startup, Aras.Server", true);
			startup.GetMethod("Configuration").Invoke(Activator.CreateInstance(startup, true), new object[] { app });
			var pipeline = (AppFunc)app.Build(typeof(AppFunc));
			Func<string, IDictionary<string, object>> request = auth => new Dictionary<string, object>
			{
				{ "owin.RequestHeaders", new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase) { { "Authorization", new[] { auth } } } },
				{ "owin.ResponseHeaders", new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase) },
				{ "owin.ResponseBody", new MemoryStream() }
			};

			var plain = request("Basic YTpi");
			pipeline(plain).GetAwaiter().GetResult();
			var bearer = request("Bearer abc");
			pipeline(bearer).GetAwaiter().GetResult();

			Assert.True(plain.ContainsKey("test.Passed"));
			Assert.False(bearer.ContainsKey("test.Passed"));
			Assert.Equal("text/xml", ((IDictionary<string, string[]>)bearer["owin.ResponseHeaders"])["Content-Type"][0]);
			var body = Encoding.UTF8.GetString(((MemoryStream)bearer["owin.ResponseBody"]).ToArray());
			Assert.Contains("Fault", body);
			Assert.Contains("OAuth.config", body);
		}
	}
}
