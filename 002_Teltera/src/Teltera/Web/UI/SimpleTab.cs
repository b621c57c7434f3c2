/*
 * A Tab that carries a required name and title, an optional icon URL, mutable Disabled and
 * Unvaliable flags and client script hooks. TabStrip reads Disabled, IconUrl, Title,
 * AdditionalOnClickScript and the inherited AutoPostBack to choose and fill this tab's HTML
 * template.
 */
using System;

namespace Teltera.Web.UI
{
	public class SimpleTab : Tab
	{
		private readonly string _name;
		private readonly string _title;
		private readonly string _iconUrl;
		private bool _disabled;
		private bool _unavaliable;
		private string _onMouseDown = null;

		public virtual string Title
		{
			get { return _title; }
		}

		public virtual string Name
		{
			get { return _name; }
		}

		public virtual string IconUrl
		{
			get { return _iconUrl; }
		}

		public virtual bool Disabled
		{
			get { return _disabled; }
			set { _disabled = value; }
		}

		public virtual Boolean Unvaliable
		{
			get { return _unavaliable; }
			set { _unavaliable = value; }
		}

		public string OnMouseDown
		{
			get { return _onMouseDown; }
			set { _onMouseDown = value; }
		}

		public string AdditionalOnClickScript { get; set; }

		/// <summary>
		/// Title and name may not be null. A null iconUrl makes TabStrip render no image.
		/// </summary>
		public SimpleTab(string name, string title, string iconUrl)
		{
			if (title == null) throw new ArgumentNullException("title");
			if (name == null) throw new ArgumentNullException("name");

			_name = name;
			_title = title;
			_iconUrl = iconUrl;
		}
	}
}
