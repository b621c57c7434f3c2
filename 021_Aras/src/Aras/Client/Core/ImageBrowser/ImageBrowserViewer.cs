/*
 * Base class for the image-browser viewers. The constructor resolves a requested path under the
 * web application's physical root, so a current HttpContext is required. Subclasses build an XML
 * data source and turn it into a view with TransformData, which applies an XSLT stylesheet
 * embedded in this assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Xml;
using System.Xml.Xsl;
using System.Reflection;
using Aras.Net;

namespace Aras.Client.Core.ImageBrowser
{
	internal abstract class ImageBrowserViewer
	{
		public abstract XmlDocument GetView();

		protected abstract XmlDocument GetDataSource();

		protected ImageBrowserViewer(string path)
		{
			// Null, empty, or any path containing ".." falls back to "images", so "../x" and
			// "a/../b" both read the images folder.
			if (string.IsNullOrEmpty(path) == true || path.Contains("..") == true)
			{
				queryPath = "images";
			}
			else
			{
				queryPath = path;
			}
			queryDirInfo = new DirectoryInfo(HttpContext.Current.Request.PhysicalApplicationPath + queryPath);
		}
		protected static XmlDocument TransformData(XmlDocument data, string xsltResourceName, Dictionary<string, string> arguments)
		{
			XmlDocument xOut = XmlHelper.CreateXmlDocument();
			System.IO.MemoryStream mem = new System.IO.MemoryStream();
			try
			{
				XslCompiledTransform transformer = new XslCompiledTransform();
				XmlReaderSettings settings = new XmlReaderSettings();
				// DTD processing is prohibited and the stylesheet document's resolver is cleared,
				// so loading it resolves no DTDs or external entities.
				settings.DtdProcessing = DtdProcessing.Prohibit;

				Assembly assem = Assembly.GetExecutingAssembly();
				using (XmlReader reader = XmlReader.Create(assem.GetManifestResourceStream(xsltResourceName), settings))
				{
					XmlDocument xsl = XmlHelper.CreateXmlDocument();
					xsl.XmlResolver = null;
					xsl.Load(reader);
					transformer.Load(xsl);
					XsltArgumentList xslArgs = new XsltArgumentList();
					if (arguments != null)
					{
						foreach (KeyValuePair<string, string> keyValue in arguments)
						{
							// Each entry becomes a top-level xsl:param in the empty namespace, for
							// example baseUrl.
							xslArgs.AddParam(keyValue.Key, string.Empty, keyValue.Value);
						}
					}
					transformer.Transform(data, xslArgs, mem);
				}
				mem.Flush();
				// The stream is rewound to its start before the output is parsed into xOut. It is
				// closed in finally even when the transform throws.
				mem.Seek(0, SeekOrigin.Begin);
				XmlHelper.LoadXml(xOut, mem);
			}
			finally
			{
				mem.Close();
			}
			return xOut;
		}

		protected DirectoryInfo queryDirInfo;
		protected string queryPath;
	}
}
