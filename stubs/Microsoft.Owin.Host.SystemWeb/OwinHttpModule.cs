// Stands in for Microsoft.Owin.Host.SystemWeb's OwinHttpModule: builds the pipeline of the
// appSetting "owin:appStartup" ("Type, Assembly"; its Configuration(IAppBuilder), static or not)
// once, runs it at AuthenticateRequest with the OWIN environment kept in
// HttpContext.Items["owin.Environment"], and ends the request with the middleware's status,
// headers and body when a middleware answered instead of passing the request on.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Owin.Builder;

namespace Microsoft.Owin.Host.SystemWeb
{
	using AppFunc = Func<IDictionary<string, object>, Task>;

	public sealed class OwinHttpModule : IHttpModule
	{
		private const string EnvironmentKey = "owin.Environment";
		private const string PassedKey = "host.SystemWeb.PassedThrough";

		private static readonly Lazy<AppFunc> Pipeline = new Lazy<AppFunc>(BuildPipeline, LazyThreadSafetyMode.ExecutionAndPublication);

		public void Init(HttpApplication context)
		{
			// The whole pipeline runs at AuthenticateRequest in this stub. Katana's module runs
			// middleware at PreHandlerExecute by default, unless stage markers move it earlier.
			context.AuthenticateRequest += (sender, e) => Run(((HttpApplication)sender));
		}

		public void Dispose()
		{
		}

		private static AppFunc BuildPipeline()
		{
			var startupName = ConfigurationManager.AppSettings["owin:appStartup"];
			// Without this appSetting the pipeline is null and every request passes through
			// untouched. Katana would also look for an OwinStartup attribute or a Startup class.
			if (string.IsNullOrEmpty(startupName))
				return null;
			var startupType = Type.GetType(startupName, true);
			var configuration = startupType.GetMethod("Configuration", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
			if (configuration == null)
				throw new MissingMethodException(startupType.FullName, "Configuration");
			var builder = new AppBuilder();
			builder.Properties["builder.DefaultApp"] = (AppFunc)(env => { env[PassedKey] = true; return Task.FromResult(0); });
			var instance = configuration.IsStatic ? null : Activator.CreateInstance(startupType, true);
			try
			{
				configuration.Invoke(instance, new object[] { builder });
			}
			catch (TargetInvocationException ex)
			{
				throw ex.InnerException;
			}
			return (AppFunc)builder.Build(typeof(AppFunc));
		}

		private static void Run(HttpApplication application)
		{
			var pipeline = Pipeline.Value;
			if (pipeline == null)
				return;
			var context = application.Context;
			var request = context.Request;
			var requestHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
			foreach (string name in request.Headers)
				requestHeaders[name] = request.Headers.GetValues(name);
			var responseHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
			var responseBody = new MemoryStream();
			var pathBase = request.ApplicationPath == "/" ? string.Empty : request.ApplicationPath;
			var env = new Dictionary<string, object>(StringComparer.Ordinal)
			{
				{ "owin.Version", "1.0" },
				{ "owin.RequestMethod", request.HttpMethod },
				{ "owin.RequestScheme", request.Url.Scheme },
				{ "owin.RequestPathBase", pathBase },
				{ "owin.RequestPath", request.Path.Substring(pathBase.Length) },
				{ "owin.RequestQueryString", request.Url.Query.TrimStart('?') },
				{ "owin.RequestHeaders", requestHeaders },
				{ "owin.RequestBody", request.InputStream },
				{ "owin.ResponseHeaders", responseHeaders },
				{ "owin.ResponseBody", responseBody },
				{ "owin.ResponseStatusCode", 200 },
				{ "owin.CallCancelled", CancellationToken.None },
				{ "System.Web.HttpContextBase", new HttpContextWrapper(context) }
			};
			context.Items[EnvironmentKey] = env;

			// Run away from the request's synchronization context, so that the middleware's awaits
			// need no thread of ours.
			Task.Run(() => pipeline(env)).GetAwaiter().GetResult();

			var response = context.Response;
			foreach (var header in responseHeaders)
			{
				if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
					response.ContentType = header.Value[0];
				else
					foreach (var value in header.Value)
						response.AppendHeader(header.Key, value);
			}
			if (env.ContainsKey(PassedKey))
				return;
			response.StatusCode = (int)env["owin.ResponseStatusCode"];
			if (responseBody.Length > 0)
				response.OutputStream.Write(responseBody.GetBuffer(), 0, (int)responseBody.Length);
			application.CompleteRequest();
		}
	}
}
