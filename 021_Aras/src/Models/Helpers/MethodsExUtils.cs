/*
 * Generates the HTML attribute text and client-side script that a form field needs. It converts
 * field and property metadata into sizing styles, validation and change handlers, and event
 * wiring. GenerateOnChangeHandler builds the onchange and onblur script for one field and gets
 * user event code from GetEventHandlerCode. The AssignFieldEventEx methods turn the field's
 * FieldEvent relationships into inline attributes or a component event list. These methods share
 * two thread-static fields: every generated function body goes into allFieldsEventsFunctions, and
 * functionsCount numbers the function names. Because the generated code only calls those
 * functions, their bodies have to be written out separately from the same list.
 */
namespace Models.Helpers
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Text.RegularExpressions;
	using System.Web.Helpers;

	using Models.AML.Enums;
	using Models.AML.Fields;
	using Models.AML.ItemTypes;

	[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Utils")]
	public static class MethodsExUtils
	{
		/// <summary>
		/// Each pattern matches one literal character. The escaping methods below use these
		/// patterns for the replacements that turn text into JavaScript string literals or HTML.
		/// </summary>
		private static readonly Regex RegExSlash = new Regex(@"\\", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
		private static readonly Regex RegExQuote = new Regex(@"'", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
		private static readonly Regex RegExAmp = new Regex(@"&", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
		private static readonly Regex RegExQuot = new Regex("\"", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
		private static readonly Regex RegExLt = new Regex(@"<", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
		private static readonly Regex RegExGt = new Regex(@">", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		/// <summary>
		/// Holds the result of UiGetFieldSizeInfo: a CSS width for Style or an HTML size attribute
		/// for Attribute, with only one of the two set per call.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
		public class FieldSizeInfo
		{
			public string Style { get; set; }

			public string Attribute { get; set; }
		}

		/// <summary>
		/// Holds the four script fragments from GenerateOnChangeHandler: two complete script blocks
		/// that define the user event functions, and two handler bodies that call those functions.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
		public class OnChangeHandlerModel
		{
			public string UserOnBlurCode { get; set; }

			public string UserOnChangeCode { get; set; }

			public string OnBlurCode { get; set; }

			public string OnChangeCode { get; set; }
		}

		/// <summary>
		/// Pairs an event attribute name with handler script for AssignFieldEventEx, which places
		/// it in the same try block as that event's FieldEvent handlers.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
		public class AdditionalEvent
		{
			public string EventName { get; set; }

			public string EventHandler { get; set; }
		}

		/// <summary>
		/// Holds the result of UiGetTextAreaSizeInfo; Style and Attribute can both be set when only
		/// one dimension was defaulted.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
		public class TextAreaSizeInfo
		{
			public string Style { get; set; }

			public string Attribute { get; set; }
		}

		/// <summary>
		/// Collects every generated event function body on this thread. Because it is
		/// thread-static, a field initializer would run on only one thread, so each method that
		/// uses it first creates it when it is null.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
		[SuppressMessage("Microsoft.Usage", "CA2211:NonConstantFieldsShouldNotBeVisible")]
		[ThreadStatic]
		public static List<string> allFieldsEventsFunctions;

		/// <summary>
		/// Makes generated function names unique. It goes up once for each event processed on this
		/// thread, even when no function body is produced.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2211:NonConstantFieldsShouldNotBeVisible")]
		[ThreadStatic]
		public static int functionsCount;

		public static bool UiIsFieldReadOnly(Field field, Property property)
		{
			if (field == null)
			{
				throw new ArgumentNullException("field");
			}
			// && binds tighter than ||, so a null property leaves the result to field.IsDisabled
			// alone.
			return property != null && property.ReadOnly || field.IsDisabled;
		}

		/// <summary>
		/// Computes the input width. For example, DisplayLength "20" with unit "em" gives Style
		/// "width: 20em;", and "20" with no unit gives Attribute size="20".
		/// </summary>
		public static MethodsExUtils.FieldSizeInfo UiGetFieldSizeInfo(Field field)
		{
			if (field == null)
			{
				throw new ArgumentNullException("field");
			}
			MethodsExUtils.FieldSizeInfo result = new MethodsExUtils.FieldSizeInfo();
			string displayLengthUnit = field.DisplayLengthUnit;
			string value = field.DisplayLength.Value;
			if (!string.IsNullOrEmpty(value))
			{
				if (!string.IsNullOrEmpty(displayLengthUnit))
				{
					result.Style = "width: " + value + displayLengthUnit + ";";
				}
				else
				{
					result.Attribute = "size=\"" + value + "\"";
				}
			}
			else
			{
				// With no display length, a fixed 115px width is used whatever the unit is.
				result.Style = "width: 115px;";
			}
			return result;
		}

		/// <summary>
		/// Builds the validation and change-propagation script for one field. OnChangeCode reads
		/// the value, hashes md5 values, validates it against the property definition and calls
		/// handleItemChange. OnBlurCode uses the invalid flag that OnChangeCode sets to ask the
		/// user whether to edit again or restore the stored value.
		/// </summary>
		public static MethodsExUtils.OnChangeHandlerModel GenerateOnChangeHandler(FieldType fieldType, Field field, Property property, string mode)
		{
			if (field == null)
			{
				throw new ArgumentNullException("field");
			}
			if (property == null)
			{
				throw new ArgumentNullException("property");
			}
			string id = field.Id;
			string dataType = property.DataType;
			bool isRequired = property.IsRequired;
			string pattern = (property.Pattern != null) ? property.Pattern.Value : string.Empty;
			string name = property.Name;
			string dataSourceName = string.Empty;
			ItemField<Item> dataSource = property.DataSource;
			if (dataSource != null)
			{
				dataSourceName = dataSource.Name;
			}
			// An item field with no data source is handled as a plain field, so the item lookup
			// and the keyed-name validation are left out.
			if (fieldType == FieldType.Item && string.IsNullOrEmpty(dataSourceName))
			{
				fieldType = FieldType.Null;
			}
			// Backslashes are doubled before apostrophes are escaped. In the other order, the
			// backslash added in front of each apostrophe would itself be doubled. For example,
			// a'b\ becomes a\'b\\.
			if (!string.IsNullOrEmpty(pattern))
			{
				pattern = MethodsExUtils.RegExSlash.Replace(pattern, "\\\\");
				pattern = MethodsExUtils.RegExQuote.Replace(pattern, "\\'");
			}
			else
			{
				pattern = string.Empty;
			}
			// When a property metadata value is missing, the literal undefined is written into the
			// propertyDef object in the script.
			string storedLength = (property.StoredLength != null && !property.StoredLength.IsNull) ? property.StoredLength.Value : "undefined";
			string precision = (property.Prec != null && !property.Prec.IsNull) ? property.Prec.Value : "undefined";
			string scale = (property.Scale != null && !property.Scale.IsNull) ? property.Scale.Value : "undefined";
			// Names are built from the field id, so each field on the page gets its own user
			// functions and its own invalid flag.
			string userOnChangeName = "user$" + id + "$onchange";
			string userOnBlurName = "user$" + id + "$onblur";
			string invalidFlagName = "fieldValIsInvalid$" + id;
			string userOnChangeScript = "<script type=\"text/javascript\">\r\n\t\t\t\t\tfunction " + userOnChangeName + "(event)\r\n\t\t\t\t\t{\r\n\t\t\t\t\t" + MethodsExUtils.GetEventHandlerCode(field, "onchange", false, "return true;") + "\r\n\t\t\t\t\t}\r\n\t\t\t\t </script>";
			string userOnBlurScript = "\r\n\t\t\t\t<script type=\"text/javascript\">\r\n\t\t\t\t\tvar " + invalidFlagName + " = false;\r\n\t\t\t\t\tfunction " + userOnBlurName + "(event) {\r\n\t\t\t\t\t\t" + MethodsExUtils.GetEventHandlerCode(field, "onblur", false, "return true;") + "\r\n\t\t\t\t\t}\r\n\t\t\t\t</script>";
			// event.target stands in for srcElement when the browser does not set srcElement. The
			// invalid flag is cleared at the start of each change.
			string onChangeCode = "  if (!event.srcElement) event.srcElement = event.target;\r\n\t\t\t\t\t" + invalidFlagName + " = false;";
			// For every field except the two ids listed, the user onchange code runs first, and a
			// false result cancels the built-in processing.
			if (id != "F2A604BAD42A4889A07BCE28CAA5FF83" && id != "CB7A850CC0BC437CA3B8CADA84060A89")
			{
				onChangeCode = onChangeCode + "var ures = " + userOnChangeName + "(event);\r\n\t\t\t\t\tif (ures == false) return false;\r\n";
			}
			// For item fields the script also skips processing when the event source is not an
			// INPUT outside edit mode, and consumes one pending bFromSearch flag by returning
			// true. The && is written as &amp;&amp;, so this text must pass through markup
			// decoding before it runs as script.
			onChangeCode += ((fieldType == FieldType.Item) ? ("var dS = '" + dataSourceName + "';\r\nif (event.srcElement.tagName!='INPUT' &amp;&amp; !window.document.isEditMode) return ures;\r\nif (bFromSearch)\r\n{\r\n\tbFromSearch = false;\r\n\treturn true;\r\n}\r\n") : string.Empty) + "var val = window.field" + id + "Component ? field" + id + "Component.getValue() : event.srcElement.value;\r\n" + ((dataType == "md5") ? ("val = aras.getVariable('fips_mode') ? ArasModules.cryptohash.SHA256(val).then(function(hashedPwd) {val = hashedPwd;}) : ArasModules.cryptohash.MD5(val)\r\n") : string.Empty);
			// Search mode skips validation, so search criteria are never marked invalid.
			if (mode != "search")
			{
				string markInvalidCode = invalidFlagName + " = true;\r\nreturn true;\r\n";
				onChangeCode += "function processHandleInvalidValueCode() {\r\n";
				onChangeCode = onChangeCode + ((fieldType == FieldType.Item) ? ("if (val) {\r\n\tval = aras.uiGetItemByKeyedName(dS, val);\r\n\tif (!val) {\r\n\t\taras.ValidationMsg = 'Value entered does not exist for item type ' + dS + '. Edit again?';\r\n" + markInvalidCode + "\t}\r\n}\r\n") : string.Empty) + "var propertyDef = {\r\n\t\tdata_type\t: '" + dataType + "',\r\n\t\tis_required  : " + Json.Encode(isRequired) + ",\r\n\t\tpattern\t  : '" + pattern + "',\r\n\t\tstored_length: " + storedLength + ",\r\n\t\tprecision\t  : " + precision + ",\r\n\t\tscale: " + scale + "\r\n\t};\r\nif (!aras.isPropertyValueValid(propertyDef, val)) {\r\n" + markInvalidCode + "}\r\n";
				// When md5 hashing gives a promise, validation waits for it; otherwise validation
				// runs at once.
				onChangeCode += "} if (val.then) { val.then(processHandleInvalidValueCode); } else { processHandleInvalidValueCode(); }\r\n";
			}
			onChangeCode += "function processHandleItemChange() {\r\n";
			// handleItemChange is called only when validation did not set the invalid flag and the
			// page defines that function.
			onChangeCode = onChangeCode + "\tif (!" + invalidFlagName + " && window.handleItemChange) {\r\n\t\thandleItemChange('" + name + "', val, '" + dataType + "', '" + pattern + "');\r\n}\r\n";
			onChangeCode += " return val;} if (val.then) { val.then(processHandleItemChange); } else { processHandleItemChange(); }\r\n";
			// For the two ids listed, the user onchange function runs after the value has been
			// propagated rather than before it.
			if (id == "F2A604BAD42A4889A07BCE28CAA5FF83" || id == "CB7A850CC0BC437CA3B8CADA84060A89")
			{
				onChangeCode += "function processUserOnChangeFunc() {\r\n";
				onChangeCode = onChangeCode + "var ures=" + userOnChangeName + "(event);\r\nif (ures == false) return false;\r\n";
				onChangeCode += " return val;} if (val.then) { val.then(processUserOnChangeFunc); } else { processUserOnChangeFunc(); }\r\n";
			}
			// When the value is invalid, the dialog's OK button refocuses the field. Cancel
			// restores the stored value from the item XML (the keyed name for item values, "***"
			// for an empty password), clears the flag and reruns the user onchange. The user
			// onblur function runs in both cases.
			string onBlurCode = "if (" + invalidFlagName + ") {\r\n\tvar validate = function(condition) {\r\n\t\tif (condition) {\r\n\t\t\tfield = this; setTimeout('field.focus();',0);\r\n\t\t} else {\r\n\t\t\tvar valueIsRestored = false;\r\n\t\t\tif (window.document.item) {\r\n\t\t\t\tvar oldValue = window.document.item.selectSingleNode('" + name + "/Item');\r\n\t\t\t\tif (oldValue == null) oldValue = window.document.item.selectSingleNode('" + name + "');\r\n\t\t\t\tif (oldValue == null) {\r\n\t\t\t\t\tthis.value = '" + ((fieldType == FieldType.Password) ? "***" : string.Empty) + "';\r\n\t\t\t\t\tif (field" + id + "Component) {\r\n\t\t\t\t\t\tfield" + id + "Component.setValue('');\r\n\t\t\t\t\t}\r\n\t\t\t\t}\r\n\t\t\t\telse if (oldValue.nodeName == 'Item') {\r\n\t\t\t\t\tthis.value = aras.getKeyedNameEx(oldValue);\r\n\t\t\t\t\tif (field" + id + "Component) {\r\n\t\t\t\t\t\tfield" + id + "Component.setValue(this.value);\r\n\t\t\t\t\t}\r\n\t\t\t\t}\r\n\t\t\t\telse if (oldValue.getAttribute('keyed_name') != null) {\r\n\t\t\t\t\tthis.value = oldValue.getAttribute('keyed_name');\r\n\t\t\t\t\tif (field" + id + "Component) {\r\n\t\t\t\t\t\tfield" + id + "Component.setValue(this.value);\r\n\t\t\t\t\t}\r\n\t\t\t\t}\r\n\t\t\t\telse {\r\n\t\t\t\t\tthis.value = aras.convertFromNeutral(oldValue.text, '" + dataType + "', '" + pattern + "');\r\n\t\t\t\t\tif (field" + id + "Component) {\r\n\t\t\t\t\t\tfield" + id + "Component.setValue(this.value);\r\n\t\t\t\t\t}\r\n\t\t\t\t}\r\n\t\t\t\tvalueIsRestored = true;\r\n\t\t\t}\r\n\t\t\t" + invalidFlagName + " = false;\r\n\t\t\tif (valueIsRestored) " + userOnChangeName + "(event);\r\n\t\t}\r\n\t}.bind(this);\r\n\tvar mostTopWindow = aras.getMostTopWindowWithAras();\r\n\tvar confirmDialog = (mostTopWindow.main || mostTopWindow).ArasModules.Dialog.show('iframe', {\r\n\t\tbuttons: {\r\n\t\t\tbtnYes: aras.getResource('', 'common.ok'),\r\n\t\t\tbtnCancel: aras.getResource('', 'common.cancel')\r\n\t\t},\r\n\t\tdefaultButton: 'btnCancel',\r\n\t\taras: aras,\r\n\t\tcenter: true,\r\n\t\tdialogHeight: 180,\r\n\t\tdialogWidth: 300,\r\n\t\tmessage: aras.ValidationMsg,\r\n\t\tcontent: 'groupChgsDialog.html'\r\n\t});\r\n\tconfirmDialog.promise.then(function(result) {\r\n\t\tvalidate(result === 'btnYes');\r\n\t\treturn " + userOnBlurName + "(event);\r\n\t}.bind(this));\r\n} else {\r\n\treturn " + userOnBlurName + "(event);\r\n}";
			return new MethodsExUtils.OnChangeHandlerModel
			{
				UserOnBlurCode = userOnBlurScript,
				UserOnChangeCode = userOnChangeScript,
				OnBlurCode = onBlurCode,
				OnChangeCode = onChangeCode
			};
		}

		/// <summary>
		/// Returns the body of a handler that calls, inside one try/catch, each function defined
		/// from the field's events whose name matches eventName, ignoring case. Any call that
		/// returns false stops the handler. If no event matches, only the wrapped default statement
		/// is returned.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Stmt")]
		public static string GetEventHandlerCode(Field field, string eventName, bool useAsAttributeValue, string defaultReturnStmt)
		{
			if (field == null)
			{
				throw new ArgumentNullException("field");
			}
			if (defaultReturnStmt == null)
			{
				defaultReturnStmt = string.Empty;
			}
			if (MethodsExUtils.allFieldsEventsFunctions == null)
			{
				MethodsExUtils.allFieldsEventsFunctions = new List<string>();
			}
			// The default statement is wrapped and, for attribute use, escaped just like user
			// code, so it runs in the same srcElement context.
			defaultReturnStmt = MethodsExUtils.PrepareEventHandlerCode(null, defaultReturnStmt, useAsAttributeValue);
			// A field with no relationships gives null here, which is handled the same as having
			// no matching events.
			List<FieldEvent> fieldEvents = field.Relationships.Items.Any<Item>() ? (from item in field.Relationships.Items
				where item.Type == ItemNodeType.FieldEvent && string.Equals(((FieldEvent)item).Event, eventName, StringComparison.OrdinalIgnoreCase)
				select (FieldEvent)item).ToList<FieldEvent>() : null;
			if (fieldEvents == null || !fieldEvents.Any<FieldEvent>())
			{
				return defaultReturnStmt;
			}
			string code = "try\r\n{\r\n";
			foreach (FieldEvent fieldEvent in fieldEvents)
			{
				string functionName = "func$" + field.Id + "$_" + eventName + MethodsExUtils.functionsCount++;
				// Events with no linked method or empty method code add no call, but they still
				// use up a counter value.
				if (fieldEvent.RelatedId != null && fieldEvent.RelatedId.Item != null && !string.IsNullOrEmpty(fieldEvent.RelatedId.Item.MethodCode))
				{
					string methodCode = fieldEvent.RelatedId.Item.MethodCode;
					methodCode = MethodsExUtils.PrepareEventHandlerCode(fieldEvent.RelatedId.Item.Name, methodCode, false);
					// The body goes into the shared list rather than the returned text, so the
					// returned code works only after that list has been emitted.
					string functionCode = "function " + functionName + "(event)\r\n{\r\n" + methodCode + "\r\n/*Fix for mistakes with missed closing comments brackets*/\r\n}\r\n";
					MethodsExUtils.allFieldsEventsFunctions.Add(functionCode);
					code = string.Concat(new string[]
					{
						code,
						"if(",
						functionName,
						"(event) === false) return false;\r\n"
					});
				}
			}
			// Errors in user code are reported through aras.AlertError, and the handler returns
			// false. The default statement is reached only when no call threw or returned false.
			code += "}\r\ncatch(exp)\r\n{\r\naras.AlertError(aras.getResource('','ui_methods_ex.event_handler_failed'), aras.getResource('','ui_methods_ex.event_handler_failure_msg', exp.description ? exp.description : (exp + ' [' +arguments.callee.toString()+ ']')), aras.getResource('','common.client_side_err'));\r\nreturn false;\r\n}\r\n";
			code = code + defaultReturnStmt + "\r\n";
			return code;
		}

		/// <summary>
		/// Builds inline event attributes of the form name = "try { ... } catch ...". FieldEvent
		/// handlers and additional events that share an event name end up in one try block.
		/// </summary>
		public static string AssignFieldEventEx(Field field, string skipEvents, List<MethodsExUtils.AdditionalEvent> additionalEvents)
		{
			if (field == null)
			{
				throw new ArgumentNullException("field");
			}
			string attributes = string.Empty;
			if (skipEvents == null)
			{
				skipEvents = string.Empty;
			}
			if (MethodsExUtils.allFieldsEventsFunctions == null)
			{
				MethodsExUtils.allFieldsEventsFunctions = new List<string>();
			}
			int count = 0;
			Dictionary<string, string> attributesByEvent = new Dictionary<string, string>();
			// Only relationships whose Type is FieldEvent are cast, and events with an empty name
			// are dropped.
			if (field.Relationships.Items.Any((Item item) => item.Type == ItemNodeType.FieldEvent))
			{
				List<FieldEvent> fieldEvents = (from item in field.Relationships.Items
					where item.Type == ItemNodeType.FieldEvent
					where !string.IsNullOrEmpty(((FieldEvent)item).Event)
					select (FieldEvent)item).ToList<FieldEvent>();
				using (List<FieldEvent>.Enumerator enumerator = fieldEvents.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						FieldEvent fieldEvent = enumerator.Current;
						string eventName = fieldEvent.Event;
						// skipEvents is checked as a substring. For example, with
						// "onchange,onblur", both of those events are skipped.
						if (!skipEvents.Contains(eventName))
						{
							string functionName = "func$" + field.Id + "$_" + eventName + MethodsExUtils.functionsCount++;
							if (fieldEvent.RelatedId != null && fieldEvent.RelatedId.Item != null)
							{
								string methodCode = fieldEvent.RelatedId.Item.MethodCode;
								methodCode = MethodsExUtils.PrepareEventHandlerCode(fieldEvent.RelatedId.Item.Name, methodCode, false);
								string functionCode = "function " + functionName + "(event)\r\n{\r\n" + methodCode + "\r\n/*Fix for mistakes with missed closing comments brackets*/\r\n}\r\n";
								MethodsExUtils.allFieldsEventsFunctions.Add(functionCode);
								string eventHandler = string.Concat(new string[]
								{
									"\tif (",
									functionName,
									"(event) === false)\r\n\t\treturn false;\r\n"
								});
								// The helper opens the try block the first time an event name
								// appears and adds this handler to it. The catch at the end closes
								// the block.
								count = MethodsExUtils.AssignFieldEventExHelper(eventName, eventHandler, count, attributesByEvent);
							}
						}
					}
				}
			}
			// Additional events are added after the field's own events, so they run after them
			// within the same attribute.
			if (additionalEvents != null)
			{
				using (List<MethodsExUtils.AdditionalEvent>.Enumerator additionalEventEnumerator = additionalEvents.GetEnumerator())
				{
					while (additionalEventEnumerator.MoveNext())
					{
						MethodsExUtils.AdditionalEvent additionalEvent = additionalEventEnumerator.Current;
						count = MethodsExUtils.AssignFieldEventExHelper(additionalEvent.EventName, additionalEvent.EventHandler, count, attributesByEvent);
					}
				}
			}
			// Each collected entry gets the catch clause and the closing quote that finishes the
			// attribute value.
			foreach (KeyValuePair<string, string> eventAttribute in attributesByEvent)
			{
				attributes = attributes + eventAttribute.Value + "}\r\ncatch(exp)\r\n{\r\n\taras.AlertError(aras.getResource('','ui_methods_ex.event_handler_failed'), aras.getResource('','ui_methods_ex.event_handler_failure_msg', exp.description ? exp.description : exp), aras.getResource('','common.client_side_err'));\r\n\treturn false;\r\n}\"";
			}
			return attributes;
		}

		/// <summary>
		/// Returns a comma-separated list of event-to-function pairs for a component and defines
		/// each function the same way AssignFieldEventEx does. For example, onchange with counter 3
		/// on field X gives "change:func$X$_onchange3".
		/// </summary>
		public static string AssignFieldEventExForComponent(Item field, string skipEvents)
		{
			if (field == null)
			{
				throw new ArgumentNullException("field");
			}
			if (skipEvents == null)
			{
				skipEvents = string.Empty;
			}
			if (MethodsExUtils.allFieldsEventsFunctions == null)
			{
				MethodsExUtils.allFieldsEventsFunctions = new List<string>();
			}
			int count = 0;
			Dictionary<string, string> handlersByEvent = new Dictionary<string, string>();
			string eventList = string.Empty;
			if (field.Relationships.Items.Any((Item item) => item.Type == ItemNodeType.FieldEvent))
			{
				List<FieldEvent> fieldEvents = (from item in field.Relationships.Items
					where item.Type == ItemNodeType.FieldEvent
					where !string.IsNullOrEmpty(((FieldEvent)item).Event)
					select (FieldEvent)item).ToList<FieldEvent>();
				using (List<FieldEvent>.Enumerator enumerator = fieldEvents.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						FieldEvent fieldEvent = enumerator.Current;
						string eventName = fieldEvent.Event;
						if (!skipEvents.Contains(eventName))
						{
							string functionName = "func$" + field.Id + "$_" + eventName + MethodsExUtils.functionsCount++;
							// Substring(2) removes the first two characters of the event name, so
							// an event name must be at least two characters long.
							eventList = eventList + eventName.Substring(2, eventName.Length - 2) + ":" + functionName + ",";
							if (fieldEvent.RelatedId != null && fieldEvent.RelatedId.Item != null)
							{
								string methodCode = fieldEvent.RelatedId.Item.MethodCode;
								methodCode = MethodsExUtils.PrepareEventHandlerCode(fieldEvent.RelatedId.Item.Name, methodCode, false);
								string functionCode = "function " + functionName + "(event)\r\n{\r\n" + methodCode + "\r\n/*Fix for mistakes with missed closing comments brackets*/\r\n}\r\n";
								MethodsExUtils.allFieldsEventsFunctions.Add(functionCode);
								string eventHandler = string.Concat(new string[]
								{
									"\tif (",
									functionName,
									"(event) === false)\r\n\t\treturn false;\r\n"
								});
								count = MethodsExUtils.AssignFieldEventExHelper(eventName, eventHandler, count, handlersByEvent);
							}
						}
					}
				}
			}
			// The trailing comma added after the last pair is removed.
			if (!string.IsNullOrEmpty(eventList) && eventList[eventList.Length - 1] == ',')
			{
				eventList = eventList.Substring(0, eventList.Length - 1);
			}
			return eventList;
		}

		/// <summary>
		/// Adds eventHandler to the try block kept for eventName and creates that block the first
		/// time the name is seen. The count argument is returned as passed.
		/// </summary>
		public static int AssignFieldEventExHelper(string eventName, string eventHandler, int count, Dictionary<string, string> addToContent)
		{
			if (addToContent == null)
			{
				throw new ArgumentNullException("addToContent");
			}
			if (!addToContent.ContainsKey(eventName))
			{
				addToContent[eventName] = eventName + " = \"\r\ntry\r\n{\r\n";
			}
			addToContent[eventName] = addToContent[eventName] + "\r\n" + eventHandler + "\r\n";
			return count;
		}

		/// <summary>
		/// Wraps user script in a function that is applied with the event source element as this,
		/// so the script can use this and return a value. For attribute use, &amp; and " are
		/// escaped so the code fits inside a double-quoted attribute.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "js")]
		public static string PrepareEventHandlerCode(string methodNameForHack, string jsCode, bool useAsAttributeValue)
		{
			HashSet<string> hackedMethodNames = new HashSet<string>
			{
				"PE_AMLEDITORSAVECLICK",
				"SHOW CLASS-SPECIFIC FIELDS",
				"CHECKAFFECTEDTYPEONFORM",
				"CHECK START AND FINISH DATES",
				"PM_ACT2SYNCSTARTDUETARGETDATES",
				"PM_PROJECTONADD_ONDATECHANGED",
				"CHECKINTEGER"
			};
			// The names are compared in upper case. For the methods listed, references to top.aras
			// are changed to aras. Some of them also get top replaced with a call to
			// aras.getMostTopWindowWithAras, and one has a processCommand call removed.
			if (!string.IsNullOrEmpty(methodNameForHack) && hackedMethodNames.Contains(methodNameForHack.ToUpperInvariant()))
			{
				jsCode = Regex.Replace(jsCode, "\\btop.aras\\b", "aras");
				HashSet<string> topWindowMethodNames = new HashSet<string>
				{
					"PE_AMLEDITORSAVECLICK",
					"CHECKAFFECTEDTYPEONFORM",
					"PM_PROJECTONADD_ONDATECHANGED"
				};
				if (topWindowMethodNames.Contains(methodNameForHack.ToUpperInvariant()))
				{
					jsCode = Regex.Replace(jsCode, "\\btop\\b", "aras.getMostTopWindowWithAras(window)");
				}
				if (methodNameForHack.ToUpperInvariant().Equals("PE_AMLEDITORSAVECLICK"))
				{
					jsCode = jsCode.Replace("fr.processCommand(\"search\");", string.Empty);
				}
			}
			// srcElement is taken from window.event, then event.srcElement, then event.target,
			// whichever is found first.
			string code = "const srcElement = window.event ? window.event.srcElement : event.srcElement ? event.srcElement : event.target;\r\n";
			code = code + "return (function () {" + jsCode + " }.apply(srcElement, arguments));";
			if (useAsAttributeValue)
			{
				code = MethodsExUtils.RegExAmp.Replace(code, "&amp;");
				code = MethodsExUtils.RegExQuot.Replace(code, "&quot;");
			}
			return code;
		}

		/// <summary>
		/// Computes textarea dimensions, with 28 rows and 114 cols used when values are missing.
		/// For example, unit "em" with cols 40 and no rows gives "height: 28px; width: 40em;". A
		/// defaulted value always uses px.
		/// </summary>
		public static MethodsExUtils.TextAreaSizeInfo UiGetTextAreaSizeInfo(Field field)
		{
			if (field == null)
			{
				throw new ArgumentNullException("field");
			}
			MethodsExUtils.TextAreaSizeInfo result = new MethodsExUtils.TextAreaSizeInfo();
			string rows = field.TextAreaRows.Value;
			string cols = field.TextAreaCols.Value;
			bool colsDefaulted = false;
			bool rowsDefaulted = false;
			if (rows == null)
			{
				rows = "28";
				rowsDefaulted = true;
			}
			if (cols == null)
			{
				cols = "114";
				colsDefaulted = true;
			}
			string displayLengthUnit = field.DisplayLengthUnit;
			if (!string.IsNullOrEmpty(displayLengthUnit))
			{
				result.Style = string.Concat(new string[]
				{
					"height: ",
					rows,
					rowsDefaulted ? "px" : displayLengthUnit,
					"; width: ",
					cols,
					colsDefaulted ? "px" : displayLengthUnit,
					";"
				});
			}
			else
			{
				// With no unit, defaulted values become px styles and given values become
				// rows/cols attributes. Style and Attribute start as null, and concatenation
				// treats that as empty.
				if (colsDefaulted)
				{
					result.Style = result.Style + "width: " + cols + "px;";
				}
				else
				{
					result.Attribute = result.Attribute + "cols='" + cols + "'";
				}
				if (rowsDefaulted)
				{
					result.Style = result.Style + " height: " + rows + "px";
				}
				else
				{
					result.Attribute = result.Attribute + "rows='" + rows + "' ";
				}
			}
			return result;
		}

		/// <summary>
		/// &amp; is escaped first so that the &amp; in &amp;lt; and &amp;gt; is not escaped again.
		/// For example, a&lt;b&amp;c becomes a&amp;lt;b&amp;amp;c.
		/// </summary>
		public static string PreserveTags(string input)
		{
			if (string.IsNullOrEmpty(input))
			{
				return input;
			}
			input = MethodsExUtils.RegExAmp.Replace(input, "&amp;");
			input = MethodsExUtils.RegExLt.Replace(input, "&lt;");
			input = MethodsExUtils.RegExGt.Replace(input, "&gt;");
			return input;
		}

		[SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3")]
		public static List<Item> GetListValues(List<Item> listInfo, List<Item> filterListInfo, string listId, string listType)
		{
			List<Item> result;
			// The comparison is case-sensitive. Only the exact text "filter list" reads
			// FilterValue items; any other value reads Value items from listInfo. If the id is not
			// found, an empty list is returned.
			if (listType.Equals("filter list"))
			{
				Item filterList = filterListInfo.FirstOrDefault((Item item) => item.Id == listId);
				result = ((filterList != null) ? (from item in filterList.Relationships.Items
					where item.Type == ItemNodeType.FilterValue
					select item).ToList<Item>() : new List<Item>());
			}
			else
			{
				Item list = listInfo.FirstOrDefault((Item item) => item.Id == listId);
				result = ((list != null) ? (from item in list.Relationships.Items
					where item.Type == ItemNodeType.Value
					select item).ToList<Item>() : new List<Item>());
			}
			return result;
		}

		/// <summary>
		/// Searches the pairs one by one with an ordinal key comparison. A missing name gives the
		/// default pair, whose Value is null.
		/// </summary>
		public static string GetResource(Dictionary<string, string> resources, string resourceName)
		{
			return resources.FirstOrDefault((KeyValuePair<string, string> item) => item.Key.Equals(resourceName)).Value;
		}
	}
}
