/*
 * Keeps a local XML copy of update data in a file under a configured temp folder, guarded by one
 * process-wide reader/writer lock. StoreToVersionFile checks an incoming UpdateInfo's signature,
 * merges its content over the stored data, stamps the time and rewrites the file.
 * LoadFromVersionFile reads the file back, treating a missing file or folder as empty data and
 * overwriting a malformed file with empty data.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.XPath;

using Aras.Common;
using Aras.Common.Service;
using Aras.Common.Cryptography;

using Aras.Net;

using Aras.Cryptography;

using System.IO;
using System.Threading;
using System.Globalization;
#pragma warning disable 1591

namespace Aras.Client.Core
{
	public sealed class VersionConfig
	{
		private VersionConfig()
		{}
		
		internal static StatusCode StoreToVersionFile(UpdateInfo updateInfo, Version serverVersion)
		{
			//verify the signature
			if (UpdateInfoCryptoHelper.Verify(updateInfo) == false)
			{
				return StatusCode.VerificationFails;
			}
			//load the current version data
			UpdateInfoContent veInfoLocal = LoadFromVersionFile();
			// The incoming availability flag is keyed by the serverVersion passed in, not by this
			// assembly's version.
			UpdateInfoContent veInfoServer = new UpdateInfoContent(serverVersion);
			//load the new data
			veInfoServer.Load(updateInfo);
			//merge
			veInfoLocal.Merge(veInfoServer);
			// Merge does not copy times, so the store moment is stamped here, in UTC.
			veInfoLocal.LatestUpdateTime = DateTime.Now.ToUniversalTime();
			XmlDocument xDoc = veInfoLocal.SerializeToDom();
			// Serialization happens before the writer lock is taken, so the lock covers only the
			// write. FileMode.Create truncates any existing file.
			RwLock.AcquireWriterLock(Timeout.Infinite);
			try
			{
				using (FileStream stream = File.Open(string.Format(CultureInfo.InvariantCulture, "{0}/{1}", TempFolder, FileName), FileMode.Create, FileAccess.Write))
				{
					xDoc.Save(stream);
				}
			}
			catch (IOException)
			{
				// Only IOException maps to IOFailure; other exceptions, such as
				// UnauthorizedAccessException, propagate after the lock is released.
				return StatusCode.IOFailure;
			}
			finally
			{
				RwLock.ReleaseWriterLock();
			}

			return StatusCode.Success;
		}
		/// <summary>
		/// Loads from version file.
		/// </summary>
		public static UpdateInfoContent LoadFromVersionFile()
		{
			//will have the messages and available updated informations
			XmlDocument outDom = XmlHelper.CreateXmlDocument();
			XPathNavigator outNav = outDom.CreateNavigator();
			UpdateInfoContent veInfoLocal = new UpdateInfoContent();
			try
			{
				LoadFromVersionFile_implementation(outDom);
			}
			catch (XmlException) //Runtime parsing error, file is not in a valid XML format
			{
				// ReinitVersionFile takes the writer lock. The reader lock was already released in
				// the finally block of the call above, so no lock is held twice.
				ReinitVersionFile();
				outNav.AppendChildElement("", "Update", "", string.Empty);
			}
			catch (FileNotFoundException)
			{
				outNav.AppendChildElement("", "Update", "", string.Empty);
			}
			catch (DirectoryNotFoundException)
			{
				outNav.AppendChildElement("", "Update", "", string.Empty);
			}

			// In the fallback cases, outDom gets only an empty <Update/>, which yields an instance
			// with default values and the assembly version.
			veInfoLocal.LoadFromXml(outDom.OuterXml);
			return veInfoLocal;
		}
		///<exception cref="System.IO.IOException"/>
		///<exception cref="XmlException"/>
		private static void LoadFromVersionFile_implementation(XmlDocument outDom)
		{
			RwLock.AcquireReaderLock(Timeout.Infinite);
			try
			{
				using (FileStream stream = File.OpenRead(string.Format(CultureInfo.InvariantCulture, "{0}/{1}", TempFolder, FileName)))
				{
					XmlHelper.LoadXml(outDom, stream);
				}
			}
			finally
			{
				RwLock.ReleaseReaderLock();
			}
		}

		private static void ReinitVersionFile()
		{
			XmlDocument xDoc = new UpdateInfoContent().SerializeToDom();
			RwLock.AcquireWriterLock(Timeout.Infinite);
			try
			{
				using (FileStream stream = File.Open(string.Format(CultureInfo.InvariantCulture, "{0}/{1}", TempFolder, FileName), FileMode.Create, FileAccess.Write))
				{
					xDoc.Save(stream);
				}
			}
			finally
			{
				RwLock.ReleaseWriterLock();
			}
		}
		
		
		
		private const string FileName = "VersionClient.xml";
		private static readonly ReaderWriterLock RwLock = new ReaderWriterLock();
		/// <summary>
		/// Read once, at type initialization. The value is the temp_folder operating parameter,
		/// with a "temp" folder under the app base directory passed as the default.
		/// </summary>
		private static readonly string TempFolder = Convert.ToString(ClientConfig.GetServerConfig().GetOperatingParameter("temp_folder", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp")), CultureInfo.InvariantCulture);
	}
}
