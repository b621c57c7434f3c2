// Stand-in for the PLM server core: request controllers, the page base of handlers, conflict detection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Xml;
using Aras.IOME.ConflictDetection;

namespace Aras.Server.Core
{
	public interface IRequestControllerResponse
	{
		object GetResponse(object argument);
		void EmitResponse(ICallContextInternal context);
	}

	public interface IInnovatorRequestController
	{
		IRequestControllerResponse ProcessRequest();
	}

	public interface IHttpRequestHandler
	{
		void HandleRequest(HttpRequestBase request, HttpResponseBase response);
	}

	/// <summary>The outcome of a controller: a value, or the exception it ended with (thrown again when the value is asked for).</summary>
	public class RequestControllerResponse : IRequestControllerResponse
	{
		private readonly object _value;
		private readonly Exception _exception;

		public RequestControllerResponse(object value, Exception exception)
		{
			_value = value;
			_exception = exception;
		}

		public object GetResponse(object argument)
		{
			if (_exception != null)
				throw _exception;
			return _value;
		}

		public void EmitResponse(ICallContextInternal context)
		{
			var doc = _value as XmlDocument;
			if (doc == null)
			{
				doc = BaseXml.CreateNewXMLDocument();
				if (_exception != null)
					Soap.SetErrorMessage(doc, _exception, null);
				else
					Soap.SetResult(doc, _value == null ? "" : _value.ToString());
			}
			new XMLResponse(doc).EmitResponse(context);
		}

		internal static IRequestControllerResponse Run(Func<object> work)
		{
			try
			{
				return new RequestControllerResponse(work(), null);
			}
			catch (Exception ex)
			{
				return new RequestControllerResponse(null, ex);
			}
		}
	}

	/// <summary>A page whose Load handlers get a call context for the request.</summary>
	public class BaseHttpHandler : Page
	{
		private ICallContextInternal _callContextInternal;

		protected ICallContextInternal CallContextInternal
		{
			get { return _callContextInternal ?? (_callContextInternal = new CallContextInternal(Context)); }
		}

		protected override void OnUnload(EventArgs e)
		{
			_callContextInternal?.Dispose();
			base.OnUnload(e);
		}
	}

	/// <summary>
	/// Checks an item (the configuration) against rules: a rule names an item type and the properties
	/// that must not repeat; each other stored item of that type with the same values is a conflict.
	/// </summary>
	public class ConflictDetectionServiceRequestController : IInnovatorRequestController
	{
		private readonly ICallContextInternal _context;
		private readonly XmlElement _configuration;
		private readonly List<ServiceConflictDetectionRule> _rules;

		public ConflictDetectionServiceRequestController(ICallContextInternal context, XmlElement configuration, List<ServiceConflictDetectionRule> rules)
		{
			_context = context;
			// A SOAP call hands over the parameter's element; the item is inside it.
			_configuration = configuration != null && configuration.Name != "Item" && configuration.SelectSingleNode("*[local-name()='Item']") is XmlElement item ? item : configuration;
			_rules = rules ?? new List<ServiceConflictDetectionRule>();
		}

		public IRequestControllerResponse ProcessRequest()
		{
			return RequestControllerResponse.Run(() =>
			{
				var context = (CallContextInternal)_context;
				context.Startup.Login(context.InnovatorContext.HttpContext);
				var results = new List<ConflictDetectionResult>();
				var get = new GetItemInternal(context.Store, context.ErrorLookup);
				foreach (var rule in _rules)
				{
					var criteria = _configuration.OwnerDocument.CreateElement("Item");
					criteria.SetAttribute("type", string.IsNullOrEmpty(rule.ItemType) ? _configuration.GetAttribute("type") : rule.ItemType);
					foreach (var property in rule.Properties ?? new List<string>())
						BaseXml.AppendNewNode(criteria, property).InnerText = _configuration.SelectSingleNode("*[local-name()='" + property.Replace("'", "") + "']")?.InnerText ?? "";
					var found = _configuration.OwnerDocument.CreateElement("Result");
					get.GetItems(criteria, found);
					foreach (XmlElement item in found.SelectNodes("Item"))
					{
						if (item.GetAttribute("id") != _configuration.GetAttribute("id"))
							results.Add(new ConflictDetectionResult { RuleName = rule.Name, ItemId = item.GetAttribute("id"), KeyedName = item.SelectSingleNode("keyed_name")?.InnerText });
					}
				}
				return results;
			});
		}
	}
}

namespace Aras.IOME.ConflictDetection
{
	public class ServiceConflictDetectionRule
	{
		public string Name { get; set; }
		public string ItemType { get; set; }
		public List<string> Properties { get; set; }
	}

	public class ConflictDetectionResult
	{
		public string RuleName { get; set; }
		public string ItemId { get; set; }
		public string KeyedName { get; set; }
	}
}

namespace Aras.IO
{
	/// <summary>Namespace named by the server pages' usings.</summary>
	internal static class NamespaceMarker
	{
	}
}
