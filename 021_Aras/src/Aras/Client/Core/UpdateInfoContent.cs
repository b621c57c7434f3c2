/*
 * Holds update-check data: availability flags keyed by server version, localized messages keyed by
 * xml:lang, CSS, URL, latest update time and the available version. Load parses UpdateInfo
 * content, where availability is a single attribute on Update recorded under CurrentServerVersion.
 * LoadFromXml reads the shape SerializeToDom writes, which has one UpdateAvailable element per
 * version. Merge overlays another instance onto this one. Both loaders add to the existing
 * dictionaries, so loading a key that is already present throws.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.XPath;
using System.Xml;

using Aras.Net;
using System.Globalization;
using Aras.Common.Service;

namespace Aras.Client.Core
{
	/// <summary>
	/// A value type, so a Message read from a dictionary is a copy. Equality compares Text,
	/// Language and Title with string equality.
	/// </summary>
	public struct Message
	{
		public string Language
		{
			get
			{
				return p_Language;
			}
			set
			{
				p_Language = value;
			}
		}
		public string Text
		{
			get
			{
				return P_Text;
			}
			set
			{
				P_Text = value;
			}
		}
		public string Title
		{
			get
			{
				return p_Title;
			}
			set
			{
				p_Title = value;
			}
		}
		
		public override int GetHashCode()
		{
			return Title.GetHashCode() ^ Text.GetHashCode() ^ Language.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			Message other = (Message)obj;

			return (Text == other.Text) && (Language == other.Language) && (Title == other.Title);
		}

		public static bool operator ==(Message objA, Message objB)
		{
			// Object.Equals boxes both values and ends in the overridden Equals, so two messages
			// with the same three strings are equal.
			return Object.Equals(objA, objB);
		}

		public static bool operator !=(Message objA, Message objB)
		{
			return Object.Equals(objA, objB) == false;
		}

		private string p_Language;
		private string P_Text;
		private string p_Title;
	}

	public class UpdateInfoContent
	{
		public UpdateInfoContent()
		{
			// The executing assembly's version becomes the key under which Load records the
			// "available" attribute.
			p_CurrentServerVersion = Assembly.GetExecutingAssembly().GetName().Version;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="UpdateInfoContent"/> class.
		/// </summary>
		/// <param name="serverVersion">The server version.</param>
		public UpdateInfoContent(Version serverVersion)
		{
			p_CurrentServerVersion = serverVersion;
		}
		/// <summary>
		/// Gets the update available collection.
		/// </summary>
		/// <value>The update available collection.</value>
		public Dictionary<Version, bool> UpdateAvailableCollection
		{
			get
			{
				return p_UpdateAvailableCollection;
			}
		}
		/// <summary>
		/// Gets or sets the server url.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1056")]
		public string Url
		{
			get
			{
				return p_Url;
			}
			set
			{
				p_Url = value;
			}
		}
		/// <summary>
		/// Gets or sets the administrator css.
		/// </summary>
		public string Css
		{
			get
			{
				return p_Css;
			}
			set
			{
				p_Css = value;
			}
		}
		/// <summary>
		/// Gets or sets the current server version.
		/// </summary>
		public Version CurrentServerVersion
		{
			get
			{
				return p_CurrentServerVersion;
			}
			set
			{
				p_CurrentServerVersion = value;
			}
		}
		/// <summary>
		/// Gets or sets the current available version.
		/// </summary>
		public Version CurrentAvailableVersion
		{
			get
			{
				return p_CurrentAvailableVersion;
			}
			set
			{
				p_CurrentAvailableVersion = value;
			}
		}

		/// <summary>
		/// Gets the messages.
		/// </summary>
		public Dictionary<string, Message> Messages
		{
			get
			{
				return p_MessageCollection;
			}
		}
		/// <summary>
		/// Gets or sets the latest update time.
		/// </summary>
		/// <value>The latest update time.</value>
		public DateTime LatestUpdateTime
		{
			get
			{
				return p_DateTime;
			}
			set
			{
				p_DateTime = value;
			}
		}
		/// <summary>
		/// Loads this instance.
		/// </summary>
		///<exception cref="System.Xml.XmlException"/>
		internal void Load(UpdateInfo update_info)
		{
			XmlDocument xDoc = XmlHelper.CreateXmlDocument();
			XmlHelper.LoadXml(xDoc, update_info.content);
			XPathNavigator nav = xDoc.CreateNavigator();
			//navigator at Update Node
			nav.MoveToChild("Update", string.Empty);
			//current available version
			if (nav.MoveToChild("CurrentAvailableVersion", string.Empty))
			{
				p_CurrentAvailableVersion = new Version(nav.Value);
				// Returning to Update keeps the later MoveToChild and Select calls relative to
				// Update; without it they would search inside CurrentAvailableVersion.
				nav.MoveToParent();
			}
			//update available
			string updateAvailableAttr = nav.GetAttribute("available", string.Empty);
			if (string.IsNullOrEmpty(updateAvailableAttr) == false)
			{
				bool updateAvailable;
				if (bool.TryParse(updateAvailableAttr, out updateAvailable))
				{
					// Add throws if this server version already has an entry, for example when
					// Load runs twice on one instance.
					p_UpdateAvailableCollection.Add(p_CurrentServerVersion, updateAvailable);
				}
			}
			//latest update time			
			if (nav.MoveToChild("LatestUpdateTime", string.Empty))
			{
				// The parse uses the invariant culture to match what SerializeToDom writes. Text
				// that does not parse leaves the time at DateTime.MinValue.
				if (DateTime.TryParse(nav.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out p_DateTime) == false)
				{
					this.p_DateTime = DateTime.MinValue;
				}
				nav.MoveToParent();
			}
			//messages
			XPathNodeIterator messageIterator = nav.Select("Message");
			while (messageIterator.MoveNext())
			{
				Message mesg = new Message();
				// This reads the xml:lang attribute; when it is absent, GetAttribute returns an
				// empty string, which becomes the key.
				mesg.Language = messageIterator.Current.GetAttribute("lang", messageIterator.Current.GetNamespace("xml"));
				mesg.Text = messageIterator.Current.SelectSingleNode("Text").Value;
				mesg.Title = messageIterator.Current.SelectSingleNode("Title").Value;
				// Two messages with the same language make Add throw, because the dictionary keeps
				// one message per language.
				p_MessageCollection.Add(mesg.Language, mesg);
			}
			//css
			if (nav.MoveToChild("CSS", string.Empty))
			{
				this.p_Css = nav.Value;
				nav.MoveToParent();
			}
			//url
			if (nav.MoveToChild("URL", string.Empty))
			{
				this.p_Url = nav.Value;
			}
		}
		
		internal void LoadFromXml(string xml)
		{
			// A null input returns with every field unchanged; an empty string goes on to LoadXml
			// instead.
			if(xml == null)
			{
				return;
			}
			XmlDocument xDoc = XmlHelper.CreateXmlDocument();
			XmlHelper.LoadXml(xDoc, xml);

			XPathNavigator nav = xDoc.CreateNavigator();
			//navigator at Update Node
			nav.MoveToChild("Update", string.Empty);
			//update available
			XPathNodeIterator updateAvalilableIter = nav.Select("UpdateAvailable");

			while (updateAvalilableIter.MoveNext())
			{
				// A missing server_version attribute gives an empty string, and text that is not a
				// version makes the Version constructor throw. "12.0" parses to major 12, minor 0.
				Version v = new Version(updateAvalilableIter.Current.GetAttribute("server_version", string.Empty));
				bool updateAvailable;
				if (bool.TryParse(updateAvalilableIter.Current.Value, out updateAvailable))
				{
					UpdateAvailableCollection.Add(v, updateAvailable);
				}
			}
			//latest update time			
			if (nav.MoveToChild("LatestUpdateTime", string.Empty))
			{
				if (DateTime.TryParse(nav.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out p_DateTime) == false)
				{
					this.p_DateTime = DateTime.MinValue;
				}
				nav.MoveToParent();
			}
			//messages
			XPathNodeIterator messages = nav.Select("Message");
			while (messages.MoveNext())
			{
				Message mesg = new Message();
				mesg.Language = messages.Current.GetAttribute("lang", messages.Current.GetNamespace("xml"));
				mesg.Text = messages.Current.SelectSingleNode("Text").Value;
				mesg.Title = messages.Current.SelectSingleNode("Title").Value;
				p_MessageCollection.Add(mesg.Language, mesg);
			}
			//css
			if (nav.MoveToChild("CSS", string.Empty))
			{
				this.p_Css = nav.Value;
				nav.MoveToParent();
			}
			//url
			if (nav.MoveToChild("URL", string.Empty))
			{
				this.p_Url = nav.Value;
				nav.MoveToParent();
			}
			//current available version
			if (nav.MoveToChild("CurrentAvailableVersion", string.Empty))
			{
				// Each lookup starts again from Update, so the order of the child elements in the
				// input does not matter.
				p_CurrentAvailableVersion = new Version(nav.Value);
				nav.MoveToParent();
			}
		}

		/// <summary>
		/// Writes the layout that LoadFromXml reads back: an Update element holding URL, CSS,
		/// LatestUpdateTime, an optional CurrentAvailableVersion, one UpdateAvailable per version
		/// and one Message per language.
		/// </summary>
		internal XmlDocument SerializeToDom()
		{
			XmlDocument outDom = XmlHelper.CreateXmlDocument();
			XPathNavigator outNav = outDom.CreateNavigator();

			outNav.AppendChildElement("", "Update", "", string.Empty);
			outNav.MoveToChild("Update", string.Empty);

			outNav.AppendChildElement("", "URL", "", Url); 
			outNav.AppendChildElement("", "CSS", "", Css);
			// Invariant formatting lets LoadFromXml's invariant TryParse read the value back on a
			// machine with any culture.
			outNav.AppendChildElement("", "LatestUpdateTime", "", LatestUpdateTime.ToString(CultureInfo.InvariantCulture));
			if (CurrentAvailableVersion != null)
			{
				outNav.AppendChildElement("", "CurrentAvailableVersion", "", CurrentAvailableVersion.ToString());
			}
			//UpdateInfo
			Dictionary<System.Version, bool>.Enumerator updateAvailableEnum = UpdateAvailableCollection.GetEnumerator();
			while (updateAvailableEnum.MoveNext())
			{
				Version v = updateAvailableEnum.Current.Key;
				XmlElement elem = outDom.CreateElement("UpdateAvailable");
				// The element is built in outDom but stays unattached until outNav.AppendChild
				// adds it as a child of Update.
				XPathNavigator enumElementNav = elem.CreateNavigator();

				if(v != null)
				{
					enumElementNav.CreateAttribute("", "server_version", "", v.ToString());
				}
				// bool.ToString gives "True" or "False", which bool.TryParse reads back regardless
				// of case.
				enumElementNav.SetValue(updateAvailableEnum.Current.Value.ToString());
				outNav.AppendChild(enumElementNav);
			}
			Dictionary<string, Message>.Enumerator messages = Messages.GetEnumerator();
			while (messages.MoveNext())
			{
				Message mesg = messages.Current.Value;
				XmlElement elem = outDom.CreateElement("Message");
				XPathNavigator enumElementNav = elem.CreateNavigator();
				// The namespace for the "xml" prefix comes from outNav, so the attribute is
				// xml:lang, which the loaders read through GetNamespace("xml").
				enumElementNav.CreateAttribute("xml", "lang", outNav.GetNamespace("xml"), mesg.Language);
				enumElementNav.AppendChildElement("", "Text", "", mesg.Text);
				enumElementNav.AppendChildElement("", "Title", "", mesg.Title);
				outNav.AppendChild(enumElementNav);

			}
			return outDom;
		}
		
		/// <summary>
		/// CSS, URL and both versions are overwritten even when the other instance holds null.
		/// Dictionary entries are added or replaced, and keys found only here are kept. For
		/// example, {1.0:false, 2.0:true} merged with {2.0:false, 3.0:true} gives {1.0:false,
		/// 2.0:false, 3.0:true}.
		/// </summary>
		internal void Merge(UpdateInfoContent additional_version_data)
		{
			//override style, url
			Css = additional_version_data.Css;
			Url = additional_version_data.Url;
			//override server version
			CurrentAvailableVersion = additional_version_data.CurrentAvailableVersion;
			CurrentServerVersion = additional_version_data.CurrentServerVersion;
			//override Update Available
			Dictionary<System.Version, bool>.Enumerator versionsToMergeEnum = additional_version_data.UpdateAvailableCollection.GetEnumerator();
			while (versionsToMergeEnum.MoveNext())
			{
				Version k = versionsToMergeEnum.Current.Key;
				if (p_UpdateAvailableCollection.ContainsKey(k))
				{
					p_UpdateAvailableCollection[k] = versionsToMergeEnum.Current.Value;
				}
				else
				{
					p_UpdateAvailableCollection.Add(k, versionsToMergeEnum.Current.Value);
				}
			}
			//override messages
			Dictionary<string, Message>.Enumerator messagesToMergeEnum = additional_version_data.Messages.GetEnumerator();
			while (messagesToMergeEnum.MoveNext())
			{
				Message mesg = messagesToMergeEnum.Current.Value;
				Message oldmesg;

				if (p_MessageCollection.TryGetValue(mesg.Language, out oldmesg))
				{
					oldmesg.Text = mesg.Text;
					oldmesg.Title = mesg.Title;
					// oldmesg is a copy of a struct, so only this write through the indexer puts
					// the new Text and Title into the dictionary; without it the edits are lost.
					p_MessageCollection[mesg.Language] = oldmesg;
				}
				else
				{
					p_MessageCollection.Add(mesg.Language, mesg);
				}
			}
		}
		
		private DateTime p_DateTime;
		private string p_Url;
		private string p_Css;
		private Version p_CurrentAvailableVersion;
		private Version p_CurrentServerVersion;
		private Dictionary<Version, bool> p_UpdateAvailableCollection = new Dictionary<Version, bool>();
		private Dictionary<string, Message> p_MessageCollection = new Dictionary<string, Message>();
	}
}
