// Stand-in for the maker's Aras.Net library: web requests that share a cookie container.
using System;
using System.Net;
using System.Net.Http;
using System.Web;

namespace Aras.Net
{
	public interface ICookieContainerProvider
	{
		CookieContainer CookieContainer { get; }
	}

	internal sealed class PerInstanceCookieContainerProvider : ICookieContainerProvider
	{
		public CookieContainer CookieContainer { get; } = new CookieContainer();
	}

	/// <summary>Keeps one cookie container per target URI in the current HTTP context (a new one outside a request).</summary>
	internal sealed class ContextBasedCookieContainerProvider : ICookieContainerProvider
	{
		private readonly string _key;
		private readonly CookieContainer _own = new CookieContainer();

		public ContextBasedCookieContainerProvider(Uri uri)
		{
			_key = "Aras.Net.CookieContainer:" + uri.GetLeftPart(UriPartial.Authority);
		}

		public CookieContainer CookieContainer
		{
			get
			{
				var context = HttpContext.Current;
				if (context == null)
					return _own;
				var container = context.Items[_key] as CookieContainer;
				if (container == null)
					context.Items[_key] = container = new CookieContainer();
				return container;
			}
		}
	}

	public static class CookieContainerProviderFactory
	{
		public static ICookieContainerProvider GetPerInstanceCookieContainerProvider()
		{
			return new PerInstanceCookieContainerProvider();
		}

		public static ICookieContainerProvider GetContextBasedCookieContainerProvider(Uri uri)
		{
			return new ContextBasedCookieContainerProvider(uri);
		}
	}

	public sealed class ApplicationRequestProvider
	{
		public static ApplicationRequestProvider Instance { get; } = new ApplicationRequestProvider();

		private ApplicationRequestProvider()
		{
		}

		public HttpWebRequest GetWebRequest(Uri uri, ICookieContainerProvider cookieContainerProvider)
		{
			var request = (HttpWebRequest)WebRequest.Create(uri);
			request.CookieContainer = cookieContainerProvider?.CookieContainer ?? new CookieContainer();
			return request;
		}

		public HttpMessageHandler GetWebRequestHandler(Uri uri, ICookieContainerProvider cookieContainerProvider)
		{
			return new HttpClientHandler { CookieContainer = cookieContainerProvider?.CookieContainer ?? new CookieContainer(), UseCookies = true };
		}
	}
}
