namespace ClientHelperService
{
	/// <summary>
	/// One named argument of ClientHelper.Convert.
	/// </summary>
	public class NameValue
	{
		public string Name { get; set; }
		public string Value { get; set; }
	}
}
