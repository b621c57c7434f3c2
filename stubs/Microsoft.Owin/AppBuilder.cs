// Stands in for Microsoft.Owin.Builder.AppBuilder: composes middleware given as a type
// (constructor taking the next AppFunc and the Use arguments, with Invoke(environment)) or as a
// Func<AppFunc, AppFunc>, into one AppFunc ending in the given terminal.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Owin;

namespace Microsoft.Owin.Builder
{
	using AppFunc = Func<IDictionary<string, object>, Task>;

	public class AppBuilder : IAppBuilder
	{
		private readonly List<Tuple<object, object[]>> _middleware = new List<Tuple<object, object[]>>();

		public AppBuilder() : this(new Dictionary<string, object>(StringComparer.Ordinal)) { }

		private AppBuilder(IDictionary<string, object> properties) { Properties = properties; }

		public IDictionary<string, object> Properties { get; }

		public IAppBuilder Use(object middleware, params object[] args)
		{
			if (middleware == null) throw new ArgumentNullException(nameof(middleware));
			_middleware.Add(Tuple.Create(middleware, args ?? new object[0]));
			return this;
		}

		public IAppBuilder New() => new AppBuilder(Properties);

		/// <summary>Builds an AppFunc; requests that pass every middleware reach the terminal
		/// from Properties["builder.DefaultApp"] (404 when none is set).</summary>
		public object Build(Type returnType)
		{
			object terminal;
			AppFunc app = Properties.TryGetValue("builder.DefaultApp", out terminal) && terminal is AppFunc
				? (AppFunc)terminal
				: env => { env["owin.ResponseStatusCode"] = 404; return Task.FromResult(0); };
			for (var i = _middleware.Count - 1; i >= 0; i--)
				app = Wrap(_middleware[i].Item1, _middleware[i].Item2, app);
			return app;
		}

		private static AppFunc Wrap(object middleware, object[] args, AppFunc next)
		{
			var factory = middleware as Func<AppFunc, AppFunc>;
			if (factory != null)
				return factory(next);

			var type = middleware as Type;
			if (type == null)
				throw new NotSupportedException("Middleware of kind " + middleware.GetType() + " is not supported.");

			var ctorArgs = new object[] { next }.Concat(args).ToArray();
			var instance = Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, ctorArgs, null);
			var invoke = type.GetMethod("Invoke", BindingFlags.Instance | BindingFlags.Public, null, new[] { typeof(IDictionary<string, object>) }, null);
			if (invoke == null)
				throw new MissingMethodException(type.FullName, "Invoke");
			return (AppFunc)Delegate.CreateDelegate(typeof(AppFunc), instance, invoke);
		}
	}
}

namespace Microsoft.Owin.Extensions
{
	public enum PipelineStage
	{
		Authenticate,
		PostAuthenticate,
		Authorize,
		PostAuthorize,
		ResolveCache,
		PostResolveCache,
		MapHandler,
		PostMapHandler,
		AcquireState,
		PostAcquireState,
		PreHandlerExecute,
	}
}

namespace Owin
{
	public static class AppBuilderUseExtensions
	{
		public static IAppBuilder Use<T>(this IAppBuilder app, params object[] args)
		{
			return app.Use(typeof(T), args);
		}
	}

	public static class StageMarkerExtensions
	{
		/// <summary>The System.Web host stand-in runs the whole pipeline at AuthenticateRequest,
		/// so the marker only records the stage.</summary>
		public static IAppBuilder UseStageMarker(this IAppBuilder app, Microsoft.Owin.Extensions.PipelineStage stage)
		{
			app.Properties["integratedpipeline.StageMarker"] = stage;
			return app;
		}
	}
}
