/*
 * Runs ConversionTaskProcessingCycle in-process over the test session's connection, with settings
 * like those of a configured cycle. Each test makes its own rules, so tasks left pending by other
 * tests do not count. The assertions treat RunOnce's return value as the number of tasks handled
 * in that pass. They check batching, filtering by rule, the stored results and the status and
 * message of a failed task.
 */
using System;
using Aras.ConversionFramework.Processing;
using Aras.IOM;
using Aras.Server.Agent.Configuration;
using Xunit;

namespace ConversionFramework.Tests
{
	/// <summary>The processing cycle against /Server, its tasks converted by /ConversionServer.</summary>
	[Collection("TestReport")]
	public class ProcessingCycleTests
	{
		private readonly ConversionItems _items;

		public ProcessingCycleTests()
		{
			_items = new ConversionItems();
		}

		private ConversionTaskProcessingCycle NewCycle(string ruleName, int maxBatch)
		{
			// The cycle's constructor takes the concrete HttpServerConnection, so the session's
			// connection is cast to it.
			var connection = (HttpServerConnection)_items.Innovator.getConnection();
			// Interval 3000 is the lowest value a configured cycle accepts.
			return new ConversionTaskProcessingCycle(connection, null, new ProcessingCycle
			{
				DB = Web.Database, User = "admin", Password = "innovator", Interval = 3000, MaxBatch = maxBatch, ConversionRuleName = ruleName
			});
		}

		[Fact]
		public void RunOnceConvertsUpToMaxBatchPendingTasksOfItsRuleOnly()
		{
			var rule = _items.AddRule("TestReport");
			var otherRule = _items.AddRule("TestReport");
			var first = _items.AddTask(rule, "one");
			var second = _items.AddTask(rule, "two");
			var other = _items.AddTask(otherRule, "other");
			// With MaxBatch 1, the two pending tasks of rule take one pass each, and a third pass
			// finds none: 1, 1, 0. The task of otherRule is never counted.
			var cycle = NewCycle(rule, 1);

			Assert.Equal(1, cycle.RunOnce());
			Assert.Equal(1, cycle.RunOnce());
			Assert.Equal(0, cycle.RunOnce());

			foreach (var id in new[] { first, second })
			{
				var task = _items.GetTask(id);
				Assert.Equal("Succeeded", task.getProperty("status"));
				var results = task.getRelationships("ConversionTaskResult");
				Assert.Equal(1, results.getItemCount());
				Assert.Equal("F1000000000000000000000000000001", results.getItemByIndex(0).getProperty("file_id"));
				// The status is the converter's report: file name, whether the sandbox existed,
				// the sandbox name (the task id) and the user data. For example,
				// frame.pdf|True|<id>|one.
				Assert.Equal("frame.pdf|True|" + id + "|" + (id == first ? "one" : "two"), results.getItemByIndex(0).getProperty("status"));
			}
			// The other rule's task must still be Pending after all three passes.
			Assert.Equal("Pending", _items.GetTask(other).getProperty("status"));
		}

		[Fact]
		public void ATaskTheConversionServerRefusesEndsInErrorWithItsMessage()
		{
			// The converter type exists on the server, but the conversion service refuses it. The
			// cycle still counts the task, sets it to Error with the service's message and adds no
			// result.
			var rule = _items.AddRule("NoSuchConverter");
			var id = _items.AddTask(rule, "x");

			Assert.Equal(1, NewCycle(rule, 5).RunOnce());

			var task = _items.GetTask(id);
			Assert.Equal("Error", task.getProperty("status"));
			Assert.Contains("NoSuchConverter converter is not specified in config file", task.getProperty("error_message"));
			Assert.Equal(0, task.getRelationships("ConversionTaskResult").getItemCount());
		}
	}
}
