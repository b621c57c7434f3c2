/*
 * Base for items held by a TabStrip, deriving the identifiers used in rendered markup and posted
 * form data. TabCollection sets the owning strip through SetTabStrip, and UniqueID combines that
 * strip's UniqueID with the tab's own or generated ID.
 */
using System;
using System.ComponentModel;

namespace Teltera.Web.UI
{
	/// <summary>
	/// An abstract tab.
	/// </summary>
	public abstract class Tab
	{
		private TabStrip tabStrip;

		private bool id_set;
		private bool autoPostBack;
		private string _userId;
		private string uniqueID;

		[MergableProperty(false)]
		[ParenthesizePropertyName(true)]
		[Description("The name of the control that is rendered.")]
		public virtual string ID
		{
			get
			{
				// Returns null until the ID is set explicitly, even after UniqueID has generated
				// one.
				if (id_set == false)
					return null;
				return _userId;
			}
			set 
			{ 
				if (value == "") value = null;
				id_set = true;
				_userId = value;
				uniqueID = null;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Description("The unique ID of the control.")]
		public virtual string UniqueID
		{
			get
			{
				if (uniqueID != null)
					return uniqueID;

				// With no strip, the id is returned without being cached. Otherwise a missing id
				// becomes "tab" plus the tab's position: index 2 under strip "ts" gives "tab2" and
				// the cached "ts:tab2".
				if (tabStrip == null)
					return _userId;

				if (_userId == null)
					_userId = "tab" + tabStrip.Tabs.IndexOf(this);

				string strTS = tabStrip.UniqueID;
				if ((strTS == null) || (strTS == ""))
					uniqueID = _userId;
				else
					uniqueID = strTS + ":" + _userId;

				return uniqueID;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Description("An Identification of the tab that is rendered.")]
		public virtual string ClientID
		{
			get 
			{
				// Colons become underscores, so "ts:tab2" yields "ts_tab2".
				string clientId = UniqueID;
				if (clientId != null)
					clientId = clientId.Replace(':', '_');
				return clientId;
			}
		}

		public TabStrip TabStrip
		{
			get { return tabStrip; }
		}

		internal void SetTabStrip(TabStrip tabStrip)
		{
			this.tabStrip = tabStrip;
		}

		public bool AutoPostBack
		{
			get { return autoPostBack; }
			set { autoPostBack = value; }
		}
	}
}
