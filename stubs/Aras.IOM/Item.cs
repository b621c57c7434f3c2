// Stand-in for the PLM client API (IOM): Item, one AML item (or a collection of them) over an XmlDocument.
using System;
using System.Xml;

namespace Aras.IOM
{
	public partial class Item
	{
		public const string XPathResult = "/*[local-name()='Envelope']/*[local-name()='Body']/Result";
		public const string XPathFault = "/*[local-name()='Envelope']/*[local-name()='Body']/*[local-name()='Fault']";

		public XmlDocument dom;
		public XmlElement node;
		public XmlNodeList nodeList;
		private readonly IServerConnection _connection;

		public Item(IServerConnection connection)
		{
			_connection = connection;
			dom = new XmlDocument();
		}

		public Item(IServerConnection connection, string itemTypeName) : this(connection)
		{
			dom.LoadXml("<Item isNew=\"1\" isTemp=\"1\"/>");
			node = dom.DocumentElement;
			if (itemTypeName != null)
				setType(itemTypeName);
		}

		internal Item(IServerConnection connection, XmlDocument response) : this(connection)
		{
			SetResponse(response);
		}

		private Item(Item owner, XmlElement element) : this(owner._connection)
		{
			dom = owner.dom;
			node = element;
		}

		private Item(Item owner, XmlNodeList list) : this(owner._connection)
		{
			dom = owner.dom;
			if (list.Count == 1)
				node = (XmlElement)list[0];
			else
				nodeList = list;
		}

		internal static Item Send(IServerConnection connection, string action, XmlDocument inDom)
		{
			var outDom = new XmlDocument();
			connection.CallAction(action, inDom, outDom);
			return new Item(connection, outDom);
		}

		/// <summary>A response: a fault, one item, a collection, or a plain result.</summary>
		private void SetResponse(XmlDocument response)
		{
			dom = response;
			node = null;
			nodeList = null;
			var result = dom.SelectSingleNode(XPathResult);
			if (result == null)
				return;
			var items = result.SelectNodes("Item");
			if (items.Count == 1)
				node = (XmlElement)items[0];
			else if (items.Count > 1)
				nodeList = items;
		}

		#region server calls
		public Item apply()
		{
			var inDom = new XmlDocument();
			if (nodeList != null)
			{
				inDom.AppendChild(inDom.CreateElement("AML"));
				foreach (XmlNode n in nodeList)
					inDom.DocumentElement.AppendChild(inDom.ImportNode(n, true));
			}
			else if (node != null)
			{
				inDom.AppendChild(inDom.ImportNode(node, true));
			}
			else
			{
				inDom.LoadXml(dom.OuterXml);
			}
			return Send(_connection, "ApplyItem", inDom);
		}

		public Item apply(string action)
		{
			setAction(action);
			return apply();
		}

		public void loadAML(string aml)
		{
			var doc = new XmlDocument();
			doc.LoadXml(aml);
			if (doc.SelectSingleNode(XPathResult) != null || doc.SelectSingleNode(XPathFault) != null)
			{
				SetResponse(doc);
				return;
			}
			dom = doc;
			nodeList = null;
			var items = doc.DocumentElement.Name == "Item" ? null : doc.DocumentElement.SelectNodes("Item");
			if (items == null)
				node = doc.DocumentElement;
			else if (items.Count == 1)
				node = (XmlElement)items[0];
			else
			{
				node = null;
				nodeList = items;
			}
		}
		#endregion

		#region results and errors
		private XmlNode Fault
		{
			get { return dom.SelectSingleNode(XPathFault); }
		}

		public bool isError()
		{
			return Fault != null;
		}

		public bool isEmpty()
		{
			var fault = Fault;
			return fault != null && fault.SelectSingleNode("faultcode")?.InnerText == "0";
		}

		public string getErrorString()
		{
			return Fault?.SelectSingleNode("faultstring")?.InnerText ?? "";
		}

		public string getErrorCode()
		{
			return Fault?.SelectSingleNode("faultcode")?.InnerText ?? "";
		}

		public string getResult()
		{
			return dom.SelectSingleNode(XPathResult)?.InnerText ?? "";
		}

		public bool isCollection()
		{
			return nodeList != null;
		}

		public int getItemCount()
		{
			if (isError())
				return isEmpty() ? 0 : -1;
			if (nodeList != null)
				return nodeList.Count;
			return node != null ? 1 : 0;
		}

		public Item getItemByIndex(int index)
		{
			if (nodeList != null)
				return new Item(this, (XmlElement)nodeList[index]);
			if (index == 0 && node != null)
				return new Item(this, node);
			throw new ArgumentOutOfRangeException(nameof(index));
		}

		public Item getItemsByXPath(string xpath)
		{
			// One item found is the item itself (its attributes can be set); more are a collection.
			return new Item(this, dom.SelectNodes(xpath));
		}

		public void appendItem(Item item)
		{
			if (dom.DocumentElement == null || dom.DocumentElement.Name != "AML")
			{
				var aml = new XmlDocument();
				aml.AppendChild(aml.CreateElement("AML"));
				if (node != null)
					aml.DocumentElement.AppendChild(aml.ImportNode(node, true));
				else if (nodeList != null)
					foreach (XmlNode n in nodeList)
						aml.DocumentElement.AppendChild(aml.ImportNode(n, true));
				dom = aml;
			}
			if (item.node != null)
				dom.DocumentElement.AppendChild(dom.ImportNode(item.node, true));
			node = null;
			nodeList = dom.DocumentElement.SelectNodes("Item");
		}

		public void removeItem(Item item)
		{
			if (nodeList == null || item.node == null)
				return;
			foreach (XmlNode n in nodeList)
			{
				if (n == item.node || ((XmlElement)n).GetAttribute("id") == item.getID() && item.getID() != "")
				{
					n.ParentNode.RemoveChild(n);
					break;
				}
			}
			nodeList = dom.DocumentElement.SelectNodes("Item");
		}

		public override string ToString()
		{
			if (node != null)
				return node.OuterXml;
			return dom.OuterXml;
		}
		#endregion

		#region attributes
		public string getAttribute(string name)
		{
			return getAttribute(name, "");
		}

		public string getAttribute(string name, string defaultValue)
		{
			return node != null && node.HasAttribute(name) ? node.GetAttribute(name) : defaultValue;
		}

		public void setAttribute(string name, string value)
		{
			node.SetAttribute(name, value);
		}

		public void removeAttribute(string name)
		{
			node.RemoveAttribute(name);
		}

		public string getType()
		{
			return getAttribute("type");
		}

		public void setType(string itemTypeName)
		{
			setAttribute("type", itemTypeName);
		}

		public string getAction()
		{
			return getAttribute("action");
		}

		public void setAction(string action)
		{
			setAttribute("action", action);
		}

		public string getID()
		{
			var id = getAttribute("id");
			return id != "" ? id : getProperty("id", "");
		}

		public void setID(string id)
		{
			setAttribute("id", id);
		}
		#endregion

		#region properties
		private XmlElement GetPropertyNode(string name)
		{
			if (node == null)
				return null;
			foreach (XmlNode child in node.ChildNodes)
			{
				if (child is XmlElement e && e.LocalName == name && !e.HasAttribute("xml:lang"))
					return e;
			}
			return null;
		}

		/// <summary>The property's value; null when the item has no such property.</summary>
		public string getProperty(string name)
		{
			return getProperty(name, null);
		}

		public string getProperty(string name, string defaultValue)
		{
			var prop = GetPropertyNode(name);
			if (prop == null)
				return defaultValue;
			var item = prop.SelectSingleNode("Item") as XmlElement;
			if (item != null)
				return item.GetAttribute("id") != "" ? item.GetAttribute("id") : item.SelectSingleNode("id")?.InnerText ?? defaultValue;
			return prop.InnerText;
		}

		public void setProperty(string name, string value)
		{
			var prop = GetPropertyNode(name);
			if (prop == null)
				prop = (XmlElement)node.AppendChild(dom.CreateElement(name));
			// The value replaces the content; the property's attributes (id, style...) stay, but a value is no longer null.
			prop.RemoveAttribute("is_null");
			prop.InnerText = value ?? "";
		}

		public string getPropertyAttribute(string name, string attributeName)
		{
			return getPropertyAttribute(name, attributeName, null);
		}

		public string getPropertyAttribute(string name, string attributeName, string defaultValue)
		{
			var prop = GetPropertyNode(name);
			return prop != null && prop.HasAttribute(attributeName) ? prop.GetAttribute(attributeName) : defaultValue;
		}

		public void setPropertyAttribute(string name, string attributeName, string value)
		{
			var prop = GetPropertyNode(name) ?? (XmlElement)node.AppendChild(dom.CreateElement(name));
			prop.SetAttribute(attributeName, value);
		}

		public void setPropertyCondition(string name, string condition)
		{
			setPropertyAttribute(name, "condition", condition);
		}

		public Item getPropertyItem(string name)
		{
			var item = GetPropertyNode(name)?.SelectSingleNode("Item") as XmlElement;
			return item == null ? null : new Item(this, item);
		}

		public Item setPropertyItem(string name, Item item)
		{
			var prop = GetPropertyNode(name);
			if (prop == null)
				prop = (XmlElement)node.AppendChild(dom.CreateElement(name));
			prop.RemoveAll();
			var imported = (XmlElement)prop.AppendChild(dom.ImportNode(item.node, true));
			return new Item(this, imported);
		}
		#endregion

		#region relationships and logical groups
		private XmlElement RelationshipsNode(bool create)
		{
			var rels = node.SelectSingleNode("Relationships") as XmlElement;
			if (rels == null && create)
				rels = (XmlElement)node.AppendChild(dom.CreateElement("Relationships"));
			return rels;
		}

		public Item getRelationships()
		{
			return getItemsFromNode("Relationships/Item");
		}

		public Item getRelationships(string itemTypeName)
		{
			return getItemsFromNode("Relationships/Item[@type='" + itemTypeName.Replace("'", "") + "']");
		}

		private Item getItemsFromNode(string xpath)
		{
			var item = new Item(_connection) { dom = dom };
			item.nodeList = node == null ? dom.CreateElement("x").ChildNodes : node.SelectNodes(xpath);
			return item;
		}

		public Item addRelationship(Item item)
		{
			var added = (XmlElement)RelationshipsNode(true).AppendChild(dom.ImportNode(item.node, true));
			return new Item(this, added);
		}

		public Item createRelationship(string itemTypeName, string action)
		{
			var rel = dom.CreateElement("Item");
			rel.SetAttribute("isNew", "1");
			rel.SetAttribute("isTemp", "1");
			rel.SetAttribute("type", itemTypeName);
			rel.SetAttribute("action", action);
			RelationshipsNode(true).AppendChild(rel);
			return new Item(this, rel);
		}

		public Item getRelatedItem()
		{
			return getPropertyItem("related_id");
		}

		public string getRelatedItemID()
		{
			return getProperty("related_id");
		}

		private Item newLogical(string name)
		{
			var logical = (XmlElement)node.AppendChild(dom.CreateElement(name));
			return new Item(this, logical);
		}

		public Item newAND()
		{
			return newLogical("and");
		}

		public Item newOR()
		{
			return newLogical("or");
		}

		public Item newNOT()
		{
			return newLogical("not");
		}
		#endregion
	}
}
