// Stand-in for the PLM client API (IOM): the Item member the conversion framework (part 027) calls.
namespace Aras.IOM
{
	public partial class Item
	{
		/// <summary>An Innovator on the connection this item was made with.</summary>
		public Innovator getInnovator()
		{
			return new Innovator(_connection);
		}
	}
}
