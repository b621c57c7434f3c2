/*
 * Shared helpers for the running web applications: Url prefixes a path with the base URL from the
 * environment or the loopback default, and Get and Post block on one shared HttpClient.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace BaseParts.Tests
{
	// The web applications started by web/start.sh, at PLM_BASE_URL (default http://127.0.0.1:8780).
	internal static class Web
	{
		internal static readonly HttpClient Client = new HttpClient();

		internal static string Url(string path)
		{
			string baseUrl = Environment.GetEnvironmentVariable("PLM_BASE_URL");
			return (string.IsNullOrEmpty(baseUrl) ? "http://127.0.0.1:8780" : baseUrl.TrimEnd('/')) + path;
		}

		internal static HttpResponseMessage Get(string path)
		{
			return Client.GetAsync(Url(path)).Result;
		}

		internal static string Post(string path, params string[] form)
		{
			var fields = new List<KeyValuePair<string, string>>();
			// form holds name, value pairs; an odd count throws at form[i + 1].
			for (int i = 0; i < form.Length; i += 2)
			{
				fields.Add(new KeyValuePair<string, string>(form[i], form[i + 1]));
			}
			return Client.PostAsync(Url(path), new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
		}
	}
}
