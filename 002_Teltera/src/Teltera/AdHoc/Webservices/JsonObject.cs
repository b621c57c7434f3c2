using System;
using System.Collections.Generic;

namespace Teltera.AdHoc.Webservices
{
	/// <summary>
	/// Wrapper around Dictionary&lt;string, object&gt; providing strongly typed accessors to inner values.
	/// Used to easy access to json objects proper values. 
	/// </summary>
	internal class JsonObject : Dictionary<string, object>
	{
		#region Utils methods

		/// <summary>
		/// Cast object to JsonObject.
		/// </summary>
		/// <param name="obj">The object to cast.</param>
		/// <returns>Reference to JsonObject.</returns>
		internal static JsonObject FromObject(object obj)
		{
			// An existing JsonObject is returned as is, so changes made through the result reach
			// the caller's instance.
			JsonObject jsonObject = obj as JsonObject;
			if (jsonObject != null)
				return jsonObject;

			// A plain dictionary, as JavaScriptSerializer produces, is copied into a new
			// JsonObject, so later Add or Remove calls on the result do not touch the source.
			var dictionary = obj as Dictionary<string, object>;
			if (dictionary != null)
				return FromDictionary(dictionary);

			// Any other value, such as an array, string or number, cannot be wrapped and ends the
			// call with this exception.
			throw new InvalidCastException();
		}

		/// <summary>
		/// Cast Dictionary&lt;string, object&gt; to JsonObject.
		/// </summary>
		/// <param name="dictionary">The dictionary to cast.</param>
		/// <returns>Reference to JsonObject.</returns>
		internal static JsonObject FromDictionary(Dictionary<string, object> dictionary)
		{
			JsonObject json = new JsonObject();
			foreach (KeyValuePair<string, object> keyValue in dictionary)
				json.Add (keyValue.Key, keyValue.Value);
			return json;
		}

		/// <summary>
		/// Convert value to typed value.
		/// </summary>
		/// <typeparam name="T">Target type.</typeparam>
		/// <param name="value">The value for conversion.</param>
		/// <returns>The result value.</returns>
		internal static T ConvertTo <T> (object value)
		{
			if (value == null)
				return default(T);

			// Only values already of type T pass this check, and whole or decimal numbers read as
			// double or float, which the serializer gives for numbers without an exponent.
			if (!typeof(T).IsInstanceOfType (value) && !((typeof(T) == typeof(double) || typeof(T) == typeof(float)) && (value is int || value is long || value is decimal)))
				return default(T);

			return (T) Convert.ChangeType (value, typeof(T));
		}

		#endregion

		#region Accessors

		/// <summary>
		/// Get value by key as object.
		/// </summary>
		/// <param name="key">Key of the property value to be extracted.</param>
		/// <returns>The object value or null.</returns>
		internal object Get(string key)
		{
			// Unlike Get<T>, this indexer throws KeyNotFoundException for a missing key; it
			// returns null only for a key stored with a null value.
			return this [key];
		}

		/// <summary>
		/// Get value by key as JsonObject.
		/// </summary>
		/// <param name="key">Key of the property value to be extracted.</param>
		/// <returns>The object value or null.</returns>
		internal JsonObject GetJson(string key)
		{
			var value = Get (key);
			if (value == null)
				return null;

			// A value that is neither a dictionary nor a JsonObject throws InvalidCastException
			// instead of giving null.
			return JsonObject.FromObject (value);
		}

		/// <summary>
		/// Get value by key as typed value.
		/// </summary>
		/// <typeparam name="T">The target type.</typeparam>
		/// <param name="key">Key of the property value to be extracted.</param>
		/// <returns>The typed value.</returns>
		internal T Get <T> (string key)
		{
			object result;
			// A missing key and a value of the wrong type both give default(T), so GetInt cannot
			// tell an absent value from a stored 0.
			if (!TryGetValue (key, out result))
				return default(T);

			return ConvertTo <T> (result);
		}

		/// <summary>
		/// Get value by key as object array.
		/// </summary>
		/// <param name="key">Key of the property value to be extracted.</param>
		/// <returns>The array of items.</returns>
		internal object[] GetArray(string key)
		{
			// A JSON array becomes object[] only when the serializer produced that type; any other
			// collection type gives null.
			return Get<object[]>(key);
		}

		/// <summary>
		/// Get value by key as JsonObject array.
		/// </summary>
		/// <param name="key">Key of the property value to be extracted.</param>
		/// <returns>The array of items.</returns>
		internal JsonObject[] GetJsonArray(string key)
		{
			var array = GetArray (key);
			if (array == null)
				return null;

			// Each element must be an object, otherwise the whole conversion throws
			// InvalidCastException.
			return Array.ConvertAll<object, JsonObject> (array, obj => JsonObject.FromObject (obj));
		}

		/// <summary>
		/// Get value by key as typed array.
		/// </summary>
		/// <typeparam name="T">The target type.</typeparam>
		/// <param name="key">Key of the property value to be extracted.</param>
		/// <returns>The array of typed vaules.</returns>
		internal T[] GetArray<T>(string key)
		{
			object[] array = GetArray (key);
			if (array == null)
				return null;

			// Elements of the wrong type become default(T) one by one, so an array of [1, "x"]
			// read as int gives [1, 0].
			return Array.ConvertAll<object, T> (array, obj => ConvertTo <T>(obj));
		}

		/// <summary>
		/// Get value by key as string.
		/// </summary>
		/// <param name="key">Key of the property value to be extracted.</param>
		/// <returns>The string value.</returns>
		internal string GetString(string key)
		{
			return Get<string>(key);
		}

		/// <summary>
		/// Get value by key as int.
		/// </summary>
		/// <param name="key">Key of the property value to be extracted.</param>
		/// <returns>The int value.</returns>
		internal int GetInt(string key)
		{
			return Get<int>(key);
		}

		/// <summary>
		/// Get value by key as int.
		/// </summary>
		/// <param name="key">Key of the property value to be extracted.</param>
		/// <returns>The int value.</returns>
		internal int GetIntOrDefault(string key, int defaultValue)
		{
			// Unlike GetInt, this converts across types, so a stored 3.7 gives 4 and a stored "12"
			// gives 12.
			if (!ContainsKey(key))
				return defaultValue;

			object value = Get(key);
			try
			{
				return Convert.ToInt32(value);
			}
			catch 
			{
				// A value that cannot be converted, such as "abc" or one outside the int range,
				// falls back to defaultValue.
				return defaultValue;
			}
		}

		/// <summary>
		/// Get value by key as bool.
		/// </summary>
		/// <param name="key">Key of the property value to be extracted.</param>
		/// <returns>The bool value.</returns>
		internal bool GetBool(string key)
		{
			return Get<bool>(key);
		}

		/// <summary>
		/// Get value by key as double.
		/// </summary>
		/// <param name="key">Key of the property value to be extracted.</param>
		/// <returns>The double value.</returns>
		internal double GetDouble(string key)
		{
			return Get<double>(key);
		}

		/// <summary>
		/// Get value by key as float.
		/// </summary>
		/// <param name="key">Key of the property value to be extracted.</param>
		/// <returns>The float value.</returns>
		internal float GetFloat(string key)
		{
			return Get<float>(key);
		}
		#endregion
	}
}
