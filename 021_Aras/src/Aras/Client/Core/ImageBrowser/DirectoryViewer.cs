using System.IO;
using System.Web;
using System.Xml;
using System.Diagnostics.CodeAnalysis;
using Aras.Net;

namespace Aras.Client.Core.ImageBrowser
{
	internal class DirectoryViewer : ImageBrowserViewer
	{
		/// <summary>
		/// Besides the requested folder, the tree always includes customer/images under the
		/// application root.
		/// </summary>
		public DirectoryViewer(string path)
			: base(path)
		{
			//The DirectoryViewer creates the treview at front. The customer folder is the static map between browser and physical path related to browser images.
			//In case when property images file located in customer folder by default it is shown by browser 
			customerDireInfo = new DirectoryInfo(HttpContext.Current.Request.PhysicalApplicationPath + @"customer/images");
		}
		public override XmlDocument GetView()
		{
			return TransformData(GetDataSource(), "ImageBrowser.SubDirectoryTree.xslt", null);
		}
		/// <summary>
		/// Builds two top-level nodes, Images and Customer, each carrying its own root-relative
		/// path for links.
		/// </summary>
		override protected XmlDocument GetDataSource()
		{
			XmlDocument data = XmlHelper.CreateXmlDocument();
			XmlHelper.LoadXml(data, "<root />");

			XmlElement imageDataElem = data.CreateElement("directory");
			imageDataElem.SetAttribute("name","Images");
			imageDataElem.SetAttribute("rootRelativePath","Images");
			data.DocumentElement.AppendChild(imageDataElem);
			Utils.ReadDirectoryRecursive(queryDirInfo, imageDataElem);

			XmlElement customerDataElem = data.CreateElement("directory");
			customerDataElem.SetAttribute("name", "Customer");
			customerDataElem.SetAttribute("rootRelativePath",@".\customer\images");
			data.DocumentElement.AppendChild(customerDataElem);
			Utils.ReadDirectoryRecursive(customerDireInfo, customerDataElem);
			return data;
		}

		private readonly DirectoryInfo customerDireInfo;
	}
}
