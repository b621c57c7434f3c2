/*
 * Creates conversion test data through one logged-in Innovator session and fails the test on any
 * AML error. AddRule chains a new conversion server, a converter type and a rule, and returns the
 * rule's name. AddTask uses that name to attach a pending task, and GetTask reads a task back
 * together with its results.
 */
using System;
using Aras.IOM;
using Xunit;

namespace ConversionFramework.Tests
{
	/// <summary>Conversion servers, converter types, rules and tasks made on /Server for a test.</summary>
	internal class ConversionItems
	{
		private readonly Innovator _innovator;

		internal ConversionItems()
		{
			_innovator = Web.Login();
		}

		internal Innovator Innovator
		{
			get { return _innovator; }
		}

		/// <summary>
		/// Fails the test with the server's own error text and otherwise returns the id of the
		/// added item.
		/// </summary>
		private string Add(string aml)
		{
			var result = _innovator.applyAML(aml);
			Assert.False(result.isError(), result.getErrorString());
			return result.getID();
		}

		/// <summary>A rule of a new name whose converter type, of the given converter name, is hosted by /ConversionServer.</summary>
		internal string AddRule(string converterName)
		{
			var server = Add("<Item type=\"ConversionServer\" action=\"add\"><name>test</name><url>" + Web.ConversionServiceUrl + "</url></Item>");
			var converterType = Add("<Item type=\"ConverterType\" action=\"add\"><name>" + converterName + "</name><conversion_server>" + server + "</conversion_server></Item>");
			// A GUID-based name keeps each rule unique, so cycles of one test never pick up
			// another test's tasks.
			var name = "rule-" + Guid.NewGuid().ToString("N");
			Add("<Item type=\"ConversionRule\" action=\"add\"><name>" + name + "</name><converter_type>" + converterType + "</converter_type></Item>");
			return name;
		}

		internal string AddTask(string ruleName, string userData)
		{
			// rule_id is given as a nested get by name, so the server resolves the rule itself.
			// The Pending status lets a processing cycle take the task.
			return Add("<Item type=\"ConversionTask\" action=\"add\"><rule_id><Item type=\"ConversionRule\" action=\"get\"><name>" + ruleName
				+ "</name></Item></rule_id><file_id>F1000000000000000000000000000001</file_id><user_data>" + userData + "</user_data><status>Pending</status></Item>");
		}

		internal Item GetTask(string id)
		{
			// The nested Relationships get brings the ConversionTaskResult rows in the same call,
			// so callers can use getRelationships on the result.
			var task = _innovator.applyAML("<Item type=\"ConversionTask\" action=\"get\" id=\"" + id + "\"><Relationships><Item type=\"ConversionTaskResult\" action=\"get\"/></Relationships></Item>");
			Assert.False(task.isError(), task.getErrorString());
			return task;
		}
	}
}
