// Stand-in for the PLM client API (IOM): Innovator, the factory of items sent to the server.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Aras.IOM
{
	public partial class Innovator
	{
		private readonly IServerConnection _connection;

		public Innovator(IServerConnection connection)
		{
			_connection = connection;
		}

		public IServerConnection getConnection()
		{
			return _connection;
		}

		public string getUserID()
		{
			return _connection.getUserID();
		}

		public Item newItem()
		{
			return newItem(null, null);
		}

		public Item newItem(string itemTypeName)
		{
			return newItem(itemTypeName, null);
		}

		public Item newItem(string itemTypeName, string action)
		{
			var item = new Item(_connection);
			item.dom.LoadXml("<Item isNew=\"1\" isTemp=\"1\"/>");
			item.node = item.dom.DocumentElement;
			if (itemTypeName != null)
				item.setType(itemTypeName);
			if (action != null)
				item.setAction(action);
			return item;
		}

		public XmlDocument newXMLDocument()
		{
			return new XmlDocument();
		}

		public string getNewID()
		{
			return Guid.NewGuid().ToString("N").ToUpperInvariant();
		}

		public Item applyAML(string aml)
		{
			var inDom = new XmlDocument();
			inDom.LoadXml(aml);
			return Item.Send(_connection, "ApplyAML", inDom);
		}

		public Item applyMethod(string methodName, string body)
		{
			var inDom = new XmlDocument();
			inDom.LoadXml("<Item type=\"Method\" action=\"" + System.Security.SecurityElement.Escape(methodName) + "\">" + body + "</Item>");
			return Item.Send(_connection, "ApplyMethod", inDom);
		}

		public Item getItemById(string itemTypeName, string id)
		{
			var item = newItem(itemTypeName, "get");
			item.setID(id);
			var result = item.apply();
			return result.isError() ? null : result;
		}

		/// <summary>Asks the server for a licence of the feature; the server's refusal is thrown.</summary>
		public string ConsumeLicense(string featureName)
		{
			var inDom = new XmlDocument();
			inDom.LoadXml("<Item><featureName/></Item>");
			inDom.DocumentElement.FirstChild.InnerText = featureName ?? "";
			var result = Item.Send(_connection, "ConsumeLicense", inDom);
			if (result.isError())
				throw new ServerException(result.getErrorString());
			return result.getResult();
		}

		/// <summary>MD5 of the UTF-8 text as lower-case hex, the form passwords travel in.</summary>
		public static string ScalcMD5(string text)
		{
			using (var md5 = MD5.Create())
			{
				var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? ""));
				var sb = new StringBuilder();
				foreach (var b in hash)
					sb.Append(b.ToString("x2"));
				return sb.ToString();
			}
		}
	}

	/// <summary>The server's refusal, a SOAP fault as its callers (e.g. part 012) catch it.</summary>
	public class ServerException : System.Web.Services.Protocols.SoapException
	{
		public ServerException(string message) : base(message, ServerFaultCode)
		{
		}
	}
}

namespace Aras
{
	/// <summary>
	/// Thrown with the error item the server answered. In namespace Aras: its callers (parts 004, 009,
	/// 027) reach it from namespaces below Aras with different usings.
	/// </summary>
	public class ItemErrorException : Exception
	{
		public Aras.IOM.Item Item { get; }

		public ItemErrorException(Aras.IOM.Item item) : base(item == null ? null : item.getErrorString())
		{
			Item = item;
		}
	}
}
