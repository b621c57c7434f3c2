using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Aras.Common.Cryptography;

namespace Aras.Common.Service
{
	/// <summary>
	/// UpdateInfo contains an content and a signatuire
	/// </summary>
	[Serializable]
	[XmlType(Namespace = "http://www.aras.com/Notifications")]
	public class UpdateInfo
	{
		/// <summary>
		/// The warning is suppressed because the using block disposes the reader, which owns the
		/// StringReader.
		/// </summary>
		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
		internal static UpdateInfo Deserialize(string xml)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			// DTDs are prohibited so the incoming XML cannot declare entities.
			settings.DtdProcessing = DtdProcessing.Prohibit;
			using (XmlReader stream = XmlReader.Create(new StringReader(xml), settings))
			{
				UpdateInfo updateInfo = (UpdateInfo)serializer.Deserialize(stream);
				return updateInfo;
			}
		}

		/// <summary>
		/// Gets or sets the content. The content as a UTF-8 string
		/// </summary>
		/// <value>The content.</value>
		[SuppressMessage("Microsoft.Naming", "CA1709")]
		public string content
		{
			get
			{
				return p_Content;
			}
			set
			{
				p_Content = value;
			}
		}
		/// <summary>
		/// Gets or sets the signature of the content. The SHA1 of content as a BASE64 string
		/// </summary>
		/// <value>The signature.</value>
		[SuppressMessage("Microsoft.Naming", "CA1709")]
		public string signature
		{
			get
			{
				return p_Signature;
			}
			set
			{
				p_Signature = value;
			}
		}

		private string p_Content;
		private string p_Signature;

		private static XmlSerializer serializer = new XmlSerializer(typeof(UpdateInfo));
	}
}
