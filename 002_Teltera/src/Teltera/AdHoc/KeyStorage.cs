namespace Teltera.AdHoc
{
	using System.Configuration;

	/// <summary>
	/// Licence keys of outside libraries (PDF and image converters), by name. No key ships with
	/// the engine: a key is read from the host's appSettings ("EvoKey", "EoOldKey", "EoNewKey");
	/// an absent key gives null.
	/// </summary>
	internal static class KeyStorage
	{
		internal static string GetKey(string name)
		{
			return ConfigurationManager.AppSettings[name];
		}
	}
}
