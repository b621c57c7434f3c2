// Stands in for Microsoft.Owin's OwinContext, OwinRequest, OwinResponse and their collections,
// over an OWIN environment dictionary.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Owin.Security;

namespace Microsoft.Owin
{
	public interface IOwinContext
	{
		IDictionary<string, object> Environment { get; }
		IOwinRequest Request { get; }
		IOwinResponse Response { get; }
		IAuthenticationManager Authentication { get; }
		T Get<T>(string key);
		IOwinContext Set<T>(string key, T value);
	}

	public class OwinContext : IOwinContext
	{
		public OwinContext() : this(new Dictionary<string, object>(StringComparer.Ordinal)) { }

		public OwinContext(IDictionary<string, object> environment)
		{
			if (environment == null) throw new ArgumentNullException(nameof(environment));
			Environment = environment;
		}

		public IDictionary<string, object> Environment { get; }
		public IOwinRequest Request => new OwinRequest(Environment);
		public IOwinResponse Response => new OwinResponse(Environment);
		public IAuthenticationManager Authentication => new AuthenticationManager(this);

		public T Get<T>(string key)
		{
			object value;
			return Environment.TryGetValue(key, out value) && value is T ? (T)value : default(T);
		}

		public IOwinContext Set<T>(string key, T value)
		{
			Environment[key] = value;
			return this;
		}
	}

	public interface IOwinRequest
	{
		IDictionary<string, object> Environment { get; }
		string Method { get; }
		PathString Path { get; }
		IHeaderDictionary Headers { get; }
		IReadableStringCollection Query { get; }
	}

	public class OwinRequest : IOwinRequest
	{
		public OwinRequest(IDictionary<string, object> environment) { Environment = environment; }
		public IDictionary<string, object> Environment { get; }
		private T Get<T>(string key) { object v; return Environment.TryGetValue(key, out v) && v is T ? (T)v : default(T); }
		public string Method => Get<string>("owin.RequestMethod");
		public PathString Path => new PathString(Get<string>("owin.RequestPath"));
		public IHeaderDictionary Headers => new HeaderDictionary(Get<IDictionary<string, string[]>>("owin.RequestHeaders") ?? new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase));
		public IReadableStringCollection Query => new ReadableStringCollection(ParseQuery(Get<string>("owin.RequestQueryString")));

		private static IDictionary<string, string[]> ParseQuery(string query)
		{
			var values = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
			// Only '&' separates pairs here, whereas Katana's query parser also splits on ';'.
			foreach (var pair in (query ?? string.Empty).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
			{
				var i = pair.IndexOf('=');
				var name = Uri.UnescapeDataString((i < 0 ? pair : pair.Substring(0, i)).Replace('+', ' '));
				var value = i < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(i + 1).Replace('+', ' '));
				List<string> list;
				if (!values.TryGetValue(name, out list)) values[name] = list = new List<string>();
				list.Add(value);
			}
			var result = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
			foreach (var entry in values) result[entry.Key] = entry.Value.ToArray();
			return result;
		}
	}

	public interface IOwinResponse
	{
		IDictionary<string, object> Environment { get; }
		int StatusCode { get; set; }
		string ContentType { get; set; }
		IHeaderDictionary Headers { get; }
		Stream Body { get; }
		Task WriteAsync(string text);
	}

	public class OwinResponse : IOwinResponse
	{
		public OwinResponse(IDictionary<string, object> environment) { Environment = environment; }
		public IDictionary<string, object> Environment { get; }

		public int StatusCode
		{
			get { object v; return Environment.TryGetValue("owin.ResponseStatusCode", out v) && v is int ? (int)v : 200; }
			set { Environment["owin.ResponseStatusCode"] = value; }
		}

		public IHeaderDictionary Headers
		{
			get
			{
				object v;
				if (!Environment.TryGetValue("owin.ResponseHeaders", out v) || v == null)
					Environment["owin.ResponseHeaders"] = v = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
				return new HeaderDictionary((IDictionary<string, string[]>)v);
			}
		}

		public string ContentType
		{
			get { return Headers.Get("Content-Type"); }
			set { Headers.Set("Content-Type", value); }
		}

		public Stream Body
		{
			get
			{
				object v;
				// A missing body gets a new MemoryStream, which is stored in the environment.
				// Katana's OwinResponse returns whatever the environment holds, which is null when
				// no body is set.
				if (!Environment.TryGetValue("owin.ResponseBody", out v) || v == null)
					Environment["owin.ResponseBody"] = v = new MemoryStream();
				return (Stream)v;
			}
		}

		public Task WriteAsync(string text)
		{
			// Null text is written as nothing here, whereas Katana's WriteAsync throws on null.
			var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
			return Body.WriteAsync(bytes, 0, bytes.Length);
		}
	}

	public struct PathString
	{
		/// <summary>
		/// Any value is accepted here, whereas Katana's PathString throws ArgumentException when
		/// the value does not start with '/'.
		/// </summary>
		public PathString(string value) { Value = value; }
		public string Value { get; }
		public bool HasValue => !string.IsNullOrEmpty(Value);
		public override string ToString() => Value ?? string.Empty;
	}

	public interface IHeaderDictionary : IDictionary<string, string[]>
	{
		string Get(string key);
		void Set(string key, string value);
	}

	public class HeaderDictionary : DictionaryView, IHeaderDictionary
	{
		public HeaderDictionary(IDictionary<string, string[]> store) : base(store) { }
		public string Get(string key) { string[] v; return Store.TryGetValue(key, out v) && v != null ? string.Join(",", v) : null; }
		/// <summary>
		/// A null or empty value is stored as a one-element array, whereas Katana's Set removes the
		/// header instead.
		/// </summary>
		public void Set(string key, string value) { Store[key] = new[] { value }; }
	}

	public interface IReadableStringCollection
	{
		string this[string key] { get; }
	}

	public class ReadableStringCollection : IReadableStringCollection
	{
		private readonly IDictionary<string, string[]> _store;
		public ReadableStringCollection(IDictionary<string, string[]> store) { _store = store; }
		public string this[string key] { get { string[] v; return _store.TryGetValue(key, out v) && v != null ? string.Join(",", v) : null; } }
	}

	/// <summary>An IDictionary that forwards to another one.</summary>
	public class DictionaryView : IDictionary<string, string[]>
	{
		protected readonly IDictionary<string, string[]> Store;
		public DictionaryView(IDictionary<string, string[]> store) { Store = store; }
		public string[] this[string key] { get { return Store[key]; } set { Store[key] = value; } }
		public ICollection<string> Keys => Store.Keys;
		public ICollection<string[]> Values => Store.Values;
		public int Count => Store.Count;
		public bool IsReadOnly => Store.IsReadOnly;
		public void Add(string key, string[] value) => Store.Add(key, value);
		public void Add(KeyValuePair<string, string[]> item) => Store.Add(item);
		public void Clear() => Store.Clear();
		public bool Contains(KeyValuePair<string, string[]> item) => Store.Contains(item);
		public bool ContainsKey(string key) => Store.ContainsKey(key);
		public void CopyTo(KeyValuePair<string, string[]>[] array, int arrayIndex) => Store.CopyTo(array, arrayIndex);
		public IEnumerator<KeyValuePair<string, string[]>> GetEnumerator() => Store.GetEnumerator();
		public bool Remove(string key) => Store.Remove(key);
		public bool Remove(KeyValuePair<string, string[]> item) => Store.Remove(item);
		public bool TryGetValue(string key, out string[] value) => Store.TryGetValue(key, out value);
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => Store.GetEnumerator();
	}
}
