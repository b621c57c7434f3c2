using System;
using Aras.ConversionFramework.Processing;
using Aras.IOM;
using Aras.Server.Agent.Configuration;
using Xunit;

namespace ConversionFramework.Tests
{
	/// <summary>The processing cycle against /Server, its tasks converted by /ConversionServer.</summary>
	public class ProcessingCycleTests
	{
		private readonly Innovator _innovator;

		public ProcessingCycleTests()
		{
			Web.PlaceTestConverter();
			_innovator = Web.Login();
		}

		private string Add(string aml)
		{
			var result = _innovator.applyAML(aml);
			Assert.False(result.isError(), result.getErrorString());
			return result.getID();
		}

		/// <summary>A rule of a new name whose converter type, of the given converter name, is hosted by /ConversionServer.</summary>
		private string AddRule(string converterName)
		{
			var server = Add("<Item type=\"ConversionServer\" action=\"add\"><name>test</name><url>" + Web.ConversionServiceUrl + "</url></Item>");
			var converterType = Add("<Item type=\"ConverterType\" action=\"add\"><name>" + converterName + "</name><conversion_server>" + server + "</conversion_server></Item>");
			var name = "rule-" + Guid.NewGuid().ToString("N");
			Add("<Item type=\"ConversionRule\" action=\"add\"><name>" + name + "</name><converter_type>" + converterType + "</converter_type></Item>");
			return name;
		}

		private string AddTask(string ruleName, string userData)
		{
			return Add("<Item type=\"ConversionTask\" action=\"add\"><rule_id><Item type=\"ConversionRule\" action=\"get\"><name>" + ruleName
				+ "</name></Item></rule_id><file_id>F1000000000000000000000000000001</file_id><user_data>" + userData + "</user_data><status>Pending</status></Item>");
		}

		private Item GetTask(string id)
		{
			var task = _innovator.applyAML("<Item type=\"ConversionTask\" action=\"get\" id=\"" + id + "\"><Relationships><Item type=\"ConversionTaskResult\" action=\"get\"/></Relationships></Item>");
			Assert.False(task.isError(), task.getErrorString());
			return task;
		}

		private ConversionTaskProcessingCycle NewCycle(string ruleName, int maxBatch)
		{
			var connection = (HttpServerConnection)_innovator.getConnection();
			return new ConversionTaskProcessingCycle(connection, null, new ProcessingCycle
			{
				DB = Web.Database, User = "admin", Password = "innovator", Interval = 3000, MaxBatch = maxBatch, ConversionRuleName = ruleName
			});
		}

		[Fact]
		public void RunOnceConvertsUpToMaxBatchPendingTasksOfItsRuleOnly()
		{
			var rule = AddRule("TestReport");
			var otherRule = AddRule("TestReport");
			var first = AddTask(rule, "one");
			var second = AddTask(rule, "two");
			var other = AddTask(otherRule, "other");
			var cycle = NewCycle(rule, 1);

			Assert.Equal(1, cycle.RunOnce());
			Assert.Equal(1, cycle.RunOnce());
			Assert.Equal(0, cycle.RunOnce());

			foreach (var id in new[] { first, second })
			{
				var task = GetTask(id);
				Assert.Equal("Succeeded", task.getProperty("status"));
				var results = task.getRelationships("ConversionTaskResult");
				Assert.Equal(1, results.getItemCount());
				Assert.Equal("F1000000000000000000000000000001", results.getItemByIndex(0).getProperty("file_id"));
				Assert.Equal("frame.pdf|True|" + id + "|" + (id == first ? "one" : "two"), results.getItemByIndex(0).getProperty("status"));
			}
			Assert.Equal("Pending", GetTask(other).getProperty("status"));
		}

		[Fact]
		public void ATaskTheConversionServerRefusesEndsInErrorWithItsMessage()
		{
			var rule = AddRule("NoSuchConverter");
			var id = AddTask(rule, "x");

			Assert.Equal(1, NewCycle(rule, 5).RunOnce());

			var task = GetTask(id);
			Assert.Equal("Error", task.getProperty("status"));
			Assert.Contains("NoSuchConverter converter is not specified in config file", task.getProperty("error_message"));
			Assert.Equal(0, task.getRelationships("ConversionTaskResult").getItemCount());
		}
	}
}
