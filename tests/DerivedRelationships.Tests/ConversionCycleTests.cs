using Aras.ConversionFramework.Processing;
using Aras.IOM;
using Aras.Server.Agent.Configuration;
using Xunit;

namespace DerivedRelationships.Tests
{
	/// <summary>The generator rule's conversion tasks run by the agent's processing cycle (027), in process against /Server over HTTP as the agent runs it.</summary>
	public class ConversionCycleTests
	{
		/// <summary>Runs the generator rule's cycle until no task of the rule is pending.</summary>
		private static void RunCycle(Family family)
		{
			var cycle = new ConversionTaskProcessingCycle((HttpServerConnection)family.Innovator.getConnection(), null, new ProcessingCycle
			{
				DB = Family.Database, User = "admin", Password = "innovator", Interval = 3000, MaxBatch = 5, ConversionRuleName = "dr_DerivedRelationshipGeneratorRule"
			});
			while (cycle.RunOnce() > 0)
			{
			}
		}

		[Fact]
		public void TheCycleRunsTheTasksHandlers_SoAPersistingFamilyReachesActiveWithItsLinks()
		{
			using (var family = Family.Create(Family.Preliminary))
			{
				var child = family.AddDocument(3);
				var parent = family.AddDocument(1, child);
				family.AddDocument(2);
				// Three departures: tasks of 2 and 1.
				Family.Ok(family.Promote("Persisting"));

				RunCycle(family);

				Assert.Equal("Active", family.State);
				Assert.Equal(new[] { parent + "->" + child }, family.Links);
				var status = Family.Ok(Family.Apply(family.Innovator, "<Item type='dr_RelationshipFamily' id='" + family.Id + "' action='dr_GetPersistingStatus'/>"));
				Assert.Equal("100", status.getProperty("percent_complete"));
			}
		}

		[Fact]
		public void ATaskWhoseHandlerFailsEndsInErrorWithItsMessage_AndTheFamilyStaysPersisting()
		{
			using (var family = Family.Create(Family.Persisting))
			{
				var task = family.AddTask("Pending", "A");
				var handler = Family.Ok(Family.Apply(family.Innovator, "<Item type='ConversionTaskEventHandler' action='get'><source_id>" + task + "</source_id></Item>")).getID();
				Family.Ok(Family.Apply(family.Innovator, "<Item type='ConversionTaskEventHandler' id='" + handler + "' action='edit'><user_data>dr_NoSuchMethod</user_data></Item>"));

				RunCycle(family);

				var stored = Family.Ok(family.Tasks());
				Assert.Equal("Error", stored.getProperty("status"));
				Assert.Contains("dr_NoSuchMethod", stored.getProperty("error_message"));
				Assert.Equal("Failed", stored.getRelationships("ConversionTaskEventHandler").getItemByIndex(0).getProperty("status"));
				Assert.Equal("Persisting", family.State);
			}
		}

		[Fact]
		public void ATaskWhoseGeneratorFails_EndsInError()
		{
			using (var family = Family.Create(Family.Persisting))
			{
				family.AddTask("Pending", "A");
				// With its family deleted, the task's generator call answers with an error.
				Family.Ok(Family.Apply(family.Innovator, "<Item type='dr_RelationshipFamily' id='" + family.Id + "' action='delete'/>"));

				RunCycle(family);

				Assert.Equal("Error", Family.Ok(family.Tasks()).getProperty("status"));
			}
		}
	}
}
