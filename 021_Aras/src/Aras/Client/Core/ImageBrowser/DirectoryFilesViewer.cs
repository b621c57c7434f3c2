/*
 * Renders the image files of one folder through one of two embedded XSLT stylesheets, chosen by
 * view mode. The constructor fixes the mode and a base URL. GetView builds a <directory> document
 * listing the folder's image files and transforms it, passing that URL as the baseUrl parameter.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Web;
using System.Xml;
using System.Xml.Xsl;
using System.Collections.Generic;

using Aras.Net;
using System.Globalization;

namespace Aras.Client.Core.ImageBrowser
{
	internal class DirectoryFilesViewer : ImageBrowserViewer
	{
		public DirectoryFilesViewer(string path, ViewMode viewMode)
			: base(path)
		{
			pViewMode = viewMode;
			// The base constructor has already set queryPath, so the path "icons" gives
			// "../../icons", and a rejected path gives "../../images".
			pDirUrl = string.Format(CultureInfo.InvariantCulture, "../../{0}", queryPath);
		}
		override protected XmlDocument GetDataSource()
		{
			XmlDocument data = XmlHelper.CreateXmlDocument();
			XmlHelper.LoadXml(data, "<directory/>");
			Utils.ReadDirectoryFiles(queryDirInfo, data.DocumentElement);
			return data;
		}
		public override XmlDocument GetView()
		{
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("baseUrl", pDirUrl);
			switch (pViewMode)
			{
				case ViewMode.Details:
					return TransformData(GetDataSource(), "ImageBrowser.DetailsFilesView.xslt", parameters);
				case ViewMode.Icons:
					return TransformData(GetDataSource(), "ImageBrowser.IconsFilesView.xslt", parameters);
				default:
					// Any value other than Details or Icons ends here, before any file is read.
					throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, "ViewMode.{0} not supported", pViewMode));
			}
		}
		private readonly ViewMode pViewMode;
		private readonly string pDirUrl;
	}
}
