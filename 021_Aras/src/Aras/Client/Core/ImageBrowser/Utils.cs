/*
 * Builds an XML picture of a folder tree for an image browser. ReadDirectoryRecursive adds a
 * nested "directory" element for each subfolder, and ReadDirectoryFiles adds "file" elements for
 * the images in one folder. Both append to the XmlElement passed in, and both return without
 * changes when the folder does not exist.
 */
using System;
using System.IO;
using System.Xml;
using System.Diagnostics.CodeAnalysis;
using Aras.Net;
using System.Globalization;

namespace Aras.Client.Core.ImageBrowser
{
	internal class Utils
	{
		private Utils() { }

		public static void ReadDirectoryRecursive(DirectoryInfo directoryInfo, XmlElement xParentDir)
		{
			//if directory doesn't exists return
			if (!directoryInfo.Exists) return;

			// Subfolders whose names begin with an underscore are skipped, together with
			// everything below them.
			foreach (DirectoryInfo item in directoryInfo.GetDirectories())
			{
				//skip private folders (start with _)
				if (item.Name.StartsWith("_", StringComparison.OrdinalIgnoreCase)) continue;

				XmlElement directoryElement = xParentDir.OwnerDocument.CreateElement("directory");
				directoryElement.SetAttribute("name", item.Name);
				//relative path
				string parentRootRelativePath = xParentDir.GetAttribute("rootRelativePath");
				// The top call's element has no rootRelativePath, so the root folder's own name is
				// the prefix. For a root "images" with subfolder "icons", the path is
				// "images/icons", and "icons/small" becomes "images/icons/small".
				if (string.IsNullOrEmpty(parentRootRelativePath))
				{
					parentRootRelativePath = directoryInfo.Name;
				}
				string rootRelativePath = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", parentRootRelativePath, item.Name);
				directoryElement.SetAttribute("rootRelativePath", rootRelativePath);
				
				xParentDir.AppendChild(directoryElement);
				//checking child directories
				ReadDirectoryRecursive(item, directoryElement);
			}
		}
		public static void ReadDirectoryFiles(DirectoryInfo directoryInfo, XmlElement xDirectory)
		{
			//if directory doesn't exists return
			if (!directoryInfo.Exists) return;
			//files
			FileInfo[] diafiFiles = directoryInfo.GetFiles();
			foreach (FileInfo fileInfo in diafiFiles)
			{
				string extension = fileInfo.Extension.ToUpper(CultureInfo.InvariantCulture);
				// The extension is upper-cased first, so ".jpg" and ".JPG" both match; any other
				// file type is left out.
				if (extension == ".JPEG" || extension == ".JPG" || extension == ".GIF" || extension == ".SVG")
				{
					XmlElement fileElement = xDirectory.OwnerDocument.CreateElement("file");
					fileElement.SetAttribute("name", fileInfo.Name);
					fileElement.SetAttribute("extension", extension.Replace(".", string.Empty));
					fileElement.SetAttribute("filelength", Convert.ToString(fileInfo.Length, CultureInfo.InvariantCulture));

					xDirectory.AppendChild(fileElement);
				}
			}
		}
	}
}
