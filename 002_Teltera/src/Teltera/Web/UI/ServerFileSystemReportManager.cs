/*
 * Stores reports as XML files under a folder, which is ReportPath or AdHocSettings.ReportsPath
 * when none is set. Every load, save and delete maps the report name to a file through
 * GetFileName, which gives null for names whose path resolves outside that folder.
 * GetArchivedReports walks the folder tree and returns paths relative to the folder without the
 * .xml extension. A report in a subfolder is therefore named with its folder in front, joined by
 * the platform separator.
 */
namespace Teltera.Web.UI
{
	using Teltera.AdHoc;
	using System;
	using System.Collections;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.IO;
	using System.Security;
	using System.Threading;
	using System.Web;

	[Serializable]
	[ToolboxItem(false)]
	public class ServerFileSystemReportManager : Teltera.AdHoc.ReportManager
	{
		private string reportPath;

		/// <summary>
		/// A null field falls back to AdHocSettings, and setting null again restores that fallback.
		/// </summary>
		public string ReportPath
		{
			get
			{
				if (this.reportPath != null)
				{
					return this.reportPath;
				}
				return AdHocSettings.ReportsPath;
			}
			set
			{
				this.reportPath = value;
			}
		}

		public ServerFileSystemReportManager()
		{
		}

		public override void DeleteReport(string reportName)
		{
			string fileName = this.GetFileName(reportName);
			// A name that resolves outside the report folder is ignored without error.
			if (fileName == null)
			{
				return;
			}
			File.Delete(fileName);
		}

		/// <summary>
		/// Recurses into every subfolder, appending to the same list.
		/// </summary>
		private void GetAllXmlFiles(DirectoryInfo dir, ArrayList files)
		{
			files.AddRange(dir.GetFiles("*.xml"));
			DirectoryInfo[] directories = dir.GetDirectories();
			for (int i = 0; i < directories.Length; i++)
			{
				this.GetAllXmlFiles(directories[i], files);
			}
		}

		public override string[] GetArchivedReports()
		{
			StringCollection stringCollection = new StringCollection();
			if (this.ReportPath != null)
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(this.ReportPath);
				if (directoryInfo.Exists)
				{
					// Trailing separators are trimmed so the Substring below drops exactly the
					// folder and one separator; folder C:\R\ and file C:\R\a\b.xml give a\b.xml,
					// then a\b.
					string fullPath = Path.GetFullPath(directoryInfo.FullName).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
					ArrayList files = new ArrayList();
					this.GetAllXmlFiles(directoryInfo, files);
					FileInfo[] fileInfos = (FileInfo[])files.ToArray(typeof(FileInfo));
					for (int i = 0; i < fileInfos.Length; i++)
					{
						FileInfo fileInfo = fileInfos[i];
						// A three-letter pattern like *.xml can also match longer extensions, and
						// this check removes them.
						if (fileInfo.Extension == ".xml")
						{
							string filePath = Path.GetFullPath(fileInfo.FullName);
							string reportName = filePath.Substring(fullPath.Length + 1);
							reportName = StringHelper.TrimEnd(reportName, ".xml");
							stringCollection.Add(reportName);
						}
					}
				}
			}
			string[] names = new string[stringCollection.Count];
			stringCollection.CopyTo(names, 0);
			return names;
		}

		private string GetFileName(string reportName)
		{
			string fileName;
			try
			{
				string reportPath = this.ReportPath;
				// An empty ReportPath resolves against the current directory.
				string basePath = Path.GetFullPath(reportPath.Length == 0 ? "." : reportPath);
				fileName = Path.GetFullPath(Path.Combine(basePath, string.Concat(reportName, ".xml")));
				// Comparing against the base plus a separator rejects names such as ..\x, and also
				// sibling folders that share the prefix, such as Reports2 next to Reports; case is
				// ignored.
				string baseWithSeparator = string.Concat(basePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), Path.DirectorySeparatorChar.ToString());
				if (!fileName.StartsWith(baseWithSeparator, StringComparison.OrdinalIgnoreCase))
				{
					return null;
				}
			}
			catch
			{
				// Invalid path characters and other path errors also give null.
				return null;
			}
			return fileName;
		}

		public override ReportSet LoadReport(string reportName)
		{
			string fileName = this.GetFileName(reportName);
			if (fileName == null)
			{
				return null;
			}
			FileInfo fileInfo = new FileInfo(fileName);
			if (!fileInfo.Exists)
			{
				// A missing file gives null instead of throwing.
				return null;
			}
			StreamReader streamReader = fileInfo.OpenText();
			string xml = streamReader.ReadToEnd();
			streamReader.Close();
			ReportSet reportSet = new ReportSet();
			reportSet.ReadXml(xml);
			return reportSet;
		}

		public override void SaveReport(string reportName, ReportSet reportSet)
		{
			// The base class runs first, and then a missing folder throws
			// DirectoryNotFoundException with a message naming the folder and the current user.
			base.SaveReport(reportName, reportSet);
			DirectoryInfo directoryInfo = new DirectoryInfo(this.ReportPath);
			string message = string.Format(Resources.DoesNotExistSetAdHocAdHocSettingsReportsPathToTheProperPathAndGiveFullPermissionToTheForThatFolder, directoryInfo.FullName, Thread.CurrentPrincipal.Identity.Name);
			if (!directoryInfo.Exists)
			{
				throw new DirectoryNotFoundException(message);
			}
			string fileName = this.GetFileName(reportName);
			if (fileName == null)
			{
				// A name outside the folder is skipped without error.
				return;
			}
			try
			{
				FileInfo fileInfo = new FileInfo(fileName);
				// CreateText overwrites an existing report of the same name.
				StreamWriter streamWriter = fileInfo.CreateText();
				string xml = reportSet.WriteXml();
				streamWriter.Write(xml);
				streamWriter.Close();
			}
			catch (UnauthorizedAccessException unauthorizedAccessException)
			{
				// Permission failures are rethrown as a plain Exception that carries the
				// permission hint and the original message.
				throw new Exception(string.Concat(Resources.MakeMakeSureNETWORKSERVICEOrASPNETHasFullPermissionToTheReportsFoldern, "\n", unauthorizedAccessException.Message));
			}
			catch (SecurityException securityException)
			{
				throw new Exception(string.Concat(Resources.MakeMakeSureNETWORKSERVICEOrASPNETHasFullPermissionToTheReportsFoldern, "\n", securityException.Message));
			}
		}
	}
}
