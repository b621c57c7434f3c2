using System.Diagnostics.CodeAnalysis;
using System.Xml.XPath;
using System.Xml;

namespace Aras.Client.Core.ImageBrowser
{
	/// <summary>
	/// Image browse view data.
	/// </summary>
	public struct ImageBrowserViewData
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ImageBrowserViewData"/> struct.
		/// </summary>
		/// <param name="gridXml">The grid XML.</param>
		/// <param name="bodyHtml">The body HTML.</param>
		public ImageBrowserViewData(IXPathNavigable gridXml, string bodyHtml)
			: this()
		{
			this.pGridXml = gridXml;
			this.pBodyHtml = bodyHtml;
		}
		/// <summary>
		/// Gets or sets the grid XML.
		/// </summary>
		/// <value>The grid XML.</value>
		[SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes")]
		public XmlNode GridXml
		{
			get
			{
				// Throws InvalidCastException if the value passed to the constructor is not an
				// XmlNode.
				return (XmlNode)pGridXml;
			}
			set
			{
				pGridXml = value;
			}
		}
		/// <summary>
		/// Gets or sets the body HTML.
		/// </summary>
		/// <value>The body HTML.</value>
		public string BodyHtml
		{
			get
			{
				return pBodyHtml;
			}
			set
			{
				pBodyHtml = value;
			}
		}
		/// <summary>
		/// Equality needs the same grid object, by its own Equals, and equal HTML.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (obj.GetType() != typeof(ImageBrowserViewData))
			{
				return false;
			}

			ImageBrowserViewData other = (ImageBrowserViewData)obj;

			// Throws NullReferenceException when this instance's grid is null, as in a default
			// value.
			return this.pGridXml.Equals(other.pGridXml) && (this.pBodyHtml == other.pBodyHtml);
		}
		public override int GetHashCode()
		{
			// Throws on a default value because both fields are null.
			return this.pGridXml.GetHashCode() ^ this.pBodyHtml.GetHashCode();
		}


		public static bool operator ==(ImageBrowserViewData left, ImageBrowserViewData right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(ImageBrowserViewData left, ImageBrowserViewData right)
		{
			return (left.Equals(right) == false);
		}

		private IXPathNavigable pGridXml;
		private string pBodyHtml;
	}
}
