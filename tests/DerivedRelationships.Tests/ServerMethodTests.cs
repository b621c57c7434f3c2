/*
 * Exercises the relationship-family server methods against a running server. Each test creates a
 * disposable Family in a chosen lifecycle state and seeds documents, structure lines or conversion
 * tasks. It then applies AML or a promotion and checks the links, tasks and state the server
 * leaves behind. Links are read back as "parent->child" strings, so the expected values are built
 * the same way. The tests cover direct link generation, the split into conversion tasks when the
 * family is promoted to Persisting, the status report, the guards on moving between states, and
 * the change tracker that keeps an Active family's links current.
 */
using System;
using System.Linq;
using Xunit;

namespace DerivedRelationships.Tests
{
	/// <summary>Part 006's jobs through /Server, as a client calls them.</summary>
	public class ServerMethodTests
	{
		/// <summary>
		/// Puts the expected links in ordinal order so an element-by-element Assert.Equal against
		/// family.Links does not depend on the order the links were written in or on culture rules.
		/// </summary>
		private static string[] Sorted(params string[] links)
		{
			return links.OrderBy(l => l, StringComparer.Ordinal).ToArray();
		}

		[Fact]
		public void GenerateDerivedRelationships_WritesALinkPerChildOfTheGivenDepartures()
		{
			// Not Active, so the change tracker leaves the new parts to the method.
			using (var family = Family.Create(Family.Preliminary))
			{
				var chapter = family.AddDocument(3);
				var appendix = family.AddDocument(4);
				// The first argument is the document's number and the rest are its children:
				// manual points at both chapter and appendix.
				var manual = family.AddDocument(1, chapter, appendix);
				// A second parent of appendix that is not passed as a departure; none of its links
				// may appear, so only the named departures are expanded.
				family.AddDocument(2, appendix);

				// The departures go in as a departure_ids property on an action against the family
				// item itself.
				Family.Ok(Family.Apply(family.Innovator, "<Item type='dr_RelationshipFamily' id='" + family.Id + "' action='dr_GenerateDerivedRelationships'>"
					+ "<departure_ids>" + manual + "</departure_ids></Item>"));

				// One departure with two children gives exactly two links.
				Assert.Equal(Sorted(manual + "->" + chapter, manual + "->" + appendix), family.Links);
			}
		}

		[Fact]
		public void PromoteToPersisting_SplitsTheDeparturesIntoConversionTasks()
		{
			using (var family = Family.Create(Family.Preliminary))
			{
				family.AddDocument(1);
				family.AddDocument(2);
				family.AddDocument(3);

				Family.Ok(family.Promote("Persisting"));

				// dr_DepartureItemsPerConvTask is 2 in the seed: three departures make tasks of 2 and 1.
				var tasks = Family.Ok(family.Tasks());
				// Each task's user_data holds a comma-separated list inside departure_ids tags,
				// and piece [1] of the split on those two tags is that list. Sorting the counts
				// makes the check independent of the order the tasks come back in.
				var departures = Enumerable.Range(0, tasks.getItemCount()).Select(i => tasks.getItemByIndex(i))
					.Select(t => t.getProperty("user_data").Split(new[] { "<departure_ids>", "</departure_ids>" }, StringSplitOptions.None)[1].Split(',').Length)
					.OrderBy(n => n).ToArray();
				Assert.Equal(new[] { 1, 2 }, departures);
				// The first task's ConversionTaskEventHandler relationship must name
				// dr_ConversionTaskOnConvert in its user_data, which ties the task to the method
				// tested below.
				Assert.Equal("dr_ConversionTaskOnConvert", tasks.getItemByIndex(0).getRelationships("ConversionTaskEventHandler").getItemByIndex(0).getProperty("user_data"));
				// While tasks exist the family stays in Persisting rather than moving on.
				Assert.Equal("Persisting", family.State);
			}
		}

		[Fact]
		public void PromoteToPersisting_WithoutDepartures_GoesOnToActive()
		{
			using (var family = Family.Create(Family.Preliminary))
			{

				// With no departures there is nothing to split, so the promotion is expected to
				// pass straight through Persisting to Active.
				Family.Ok(family.Promote("Persisting"));

				Assert.Equal("Active", family.State);
				// An error from Tasks() is how "no tasks were created" shows up here.
				Assert.True(family.Tasks().isError());
			}
		}

		[Fact]
		public void ConversionTaskOnConvert_GeneratesTheLinksOfTheTasksDepartures()
		{
			using (var family = Family.Create(Family.Preliminary))
			{
				var child = family.AddDocument(9);
				var parent = family.AddDocument(1, child);
				Family.Ok(family.Promote("Persisting"));
				// Picks, out of the family's tasks, the one whose user_data contains the parent's
				// id, using an XPath contains() test.
				var task = Family.Ok(family.Tasks()).getItemsByXPath("//Item[@type='ConversionTask'][contains(user_data, '" + parent + "')]");

				// The method is applied on the task item, not on the family, and must still
				// produce the parent's link.
				Family.Ok(task.apply("dr_ConversionTaskOnConvert"));

				Assert.Contains(parent + "->" + child, family.Links);
			}
		}

		[Fact]
		public void GetPersistingStatus_CountsSucceededTasksDeparturesAndFailures()
		{
			using (var family = Family.Create(Family.Persisting))
			{
				family.AddTask("Succeeded", "A", "B");
				var failed = family.AddTask("Error", "C");

				// One of two tasks succeeded, so percent_complete is 50. Departures are counted
				// over all tasks: A and B plus C make 3. The failed task's id is listed, and
				// end_date stays empty, unlike the no-task case further down.
				var status = Family.Ok(Family.Apply(family.Innovator, "<Item type='dr_RelationshipFamily' id='" + family.Id + "' action='dr_GetPersistingStatus'/>"));

				Assert.Equal("50", status.getProperty("percent_complete"));
				Assert.Equal("3", status.getProperty("departure_items_count"));
				Assert.Equal(failed, status.getProperty("failed_conversion_task_ids"));
				Assert.Equal("", status.getProperty("end_date"));
			}
		}

		[Fact]
		public void PromoteToActive_IsRefusedUntilEveryTaskSucceeded()
		{
			using (var family = Family.Create(Family.Persisting))
			{
				family.AddTask("Succeeded", "A");
				var pending = family.AddTask("InProgress", "B");
				// A task still in progress whose convert handler has succeeded counts as succeeded.
				var converted = family.AddTask("InProgress", "C");
				family.SetHandlerStatus(converted, "Succeed");

				// The promotion is refused because the pending task is InProgress with no
				// succeeded handler. Once that task is set to Succeeded, the same promotion goes
				// through.
				var refused = family.Promote("Active");
				Assert.True(refused.isError());
				Assert.Contains("should be Succeeded", refused.getErrorString());

				family.SetTaskStatus(pending, "Succeeded");
				Family.Ok(family.Promote("Active"));
				Assert.Equal("Active", family.State);
			}
		}

		[Fact]
		public void PromoteRelationshipFamilyToActiveOnAfterConvert_PromotesTheTasksFamily()
		{
			using (var family = Family.Create(Family.Persisting))
			{
				var taskId = family.AddTask("Succeeded", "A");
				var task = Family.Ok(Family.Apply(family.Innovator, "<Item type='ConversionTask' id='" + taskId + "' action='get'/>"));

				// Applied on a ConversionTask: it must promote that task's family to Active and
				// answer with the task itself, whose id the reply carries.
				var answer = Family.Ok(task.apply("dr_PromoteRelationshipFamilyToActiveOnAfterConvert"));

				Assert.Equal("Active", family.State);
				Assert.Equal(taskId, answer.getID());
			}
		}

		[Fact]
		public void PromoteBackToPreliminary_WaitsForTheTasksThenDropsLinksAndTasks()
		{
			using (var other = Family.Create(Family.Preliminary))
			using (var family = Family.Create(Family.Preliminary))
			{
				var otherChild = other.AddDocument(2);
				var otherParent = other.AddDocument(1, otherChild);
				// A second family with a link of its own, made first, shows that dropping links on
				// demotion stays limited to the family being demoted.
				Family.Ok(Family.Apply(other.Innovator, "<Item type='dr_RelationshipFamily' id='" + other.Id + "' action='dr_GenerateDerivedRelationships'><departure_ids>" + otherParent + "</departure_ids></Item>"));
				var child = family.AddDocument(2);
				var parent = family.AddDocument(1, child);
				Family.Ok(Family.Apply(family.Innovator, "<Item type='dr_RelationshipFamily' id='" + family.Id + "' action='dr_GenerateDerivedRelationships'><departure_ids>" + parent + "</departure_ids></Item>"));
				// Sets Persisting by editing state and current_state directly instead of
				// promoting. The single Pending task is then added by hand.
				Family.Ok(Family.Apply(family.Innovator, "<Item type='dr_RelationshipFamily' id='" + family.Id + "' action='edit'><state>Persisting</state><current_state>" + Family.Persisting + "</current_state></Item>"));
				var task = family.AddTask("Pending", parent);

				// A Pending task blocks the demotion; only Succeeded or Discarded tasks let it
				// through.
				var refused = family.Promote("Preliminary");
				Assert.True(refused.isError());
				Assert.Contains("Succeeded or Discarded", refused.getErrorString());

				family.SetTaskStatus(task, "Discarded");
				Family.Ok(family.Promote("Preliminary"));

				// After the demotion, this family's links and tasks are both gone.
				Assert.Empty(family.Links);
				Assert.True(family.Tasks().isError());
				Assert.Equal("Preliminary", family.State);
				// Another family's links stay.
				Assert.Equal(new[] { otherParent + "->" + otherChild }, other.Links);
			}
		}

		[Fact]
		public void PromoteBackToPreliminary_WithoutTasks()
		{
			using (var family = Family.Create(Family.Active))
			{
				// An Active family with no tasks can be demoted directly.
				Family.Ok(family.Promote("Preliminary"));

				Assert.Equal("Preliminary", family.State);
			}
		}

		[Fact]
		public void DomainDefinitionAndFamily_KeepEachOtherActive()
		{
			using (var family = Family.Create(Family.Preliminary))
			{
				// The domain definition is tied to the family through dr_relationshipfamily_id and
				// starts in Preliminary. promoteDomain sends promoteItem with the target state.
				var domain = Family.Ok(Family.Apply(family.Innovator, "<Item type='dac_DomainDefinition' action='add'><name>" + family.Prefix + " domain</name>"
					+ "<dr_relationshipfamily_id>" + family.Id + "</dr_relationshipfamily_id><state>Preliminary</state><current_state>" + Family.Preliminary + "</current_state></Item>")).getID();
				Func<string, Aras.IOM.Item> promoteDomain = state => Family.Apply(family.Innovator, "<Item type='dac_DomainDefinition' id='" + domain + "' action='promoteItem'><state>" + state + "</state></Item>");

				// The domain cannot become Active while its family is Preliminary, and the error
				// names the domain.
				var refused = promoteDomain("Active");
				Assert.True(refused.isError());
				Assert.Contains(family.Prefix + " domain", refused.getErrorString());

				Family.Ok(family.Promote("Persisting"));
				Assert.Equal("Active", family.State);
				// Once the family is Active the domain may follow, and from then on the family is
				// refused when it tries to go back to Preliminary.
				Family.Ok(promoteDomain("Active"));

				refused = family.Promote("Preliminary");
				Assert.True(refused.isError());
				Assert.Contains("can be Active only while", refused.getErrorString());
			}
		}
	
		[Fact]
		public void ChangeTracker_KeepsTheLinksOfAnActiveFamilyInStepWithStructureLines()
		{
			using (var family = Family.Create(Family.Active))
			{
				var child = family.AddDocument(2);
				var parent = family.AddDocument(1);
				// Documents added without children give no links.
				Assert.Empty(family.Links);

				// Adding a Document Structure line under the parent of an Active family must
				// create the link at once, with no method call in between.
				Family.Ok(Family.Apply(family.Innovator, "<Item type='Document' id='" + parent + "' action='edit'><Relationships>"
					+ "<Item type='Document Structure' action='add'><related_id>" + child + "</related_id><quantity>1</quantity></Item></Relationships></Item>"));
				Assert.Equal(new[] { parent + "->" + child }, family.Links);

				var line = Family.Ok(Family.Apply(family.Innovator, "<Item type='Document Structure' action='get'><source_id>" + parent + "</source_id></Item>")).getID();
				Family.Ok(Family.Apply(family.Innovator, "<Item type='Document Structure' id='" + line + "' action='delete'/>"));
				// Deleting that line, found by its source_id, must remove the link again.
				Assert.Empty(family.Links);
			}
		}
	
		[Fact]
		public void GetPersistingStatus_WithoutTasksIsComplete_AndIsRefusedForPreliminary()
		{
			using (var family = Family.Create(Family.Active))
			{
				// With no tasks at all the status is complete: 100 percent and an end date set.
				var status = Family.Ok(Family.Apply(family.Innovator, "<Item type='dr_RelationshipFamily' id='" + family.Id + "' action='dr_GetPersistingStatus'/>"));
				Assert.Equal("100", status.getProperty("percent_complete"));
				Assert.NotEqual("", status.getProperty("end_date"));
			}
			using (var family = Family.Create(Family.Preliminary))
			{
				// A Preliminary family has no persisting status, so the request is refused with an
				// error naming the state.
				var refused = Family.Apply(family.Innovator, "<Item type='dr_RelationshipFamily' id='" + family.Id + "' action='dr_GetPersistingStatus'/>");
				Assert.True(refused.isError());
				Assert.Contains("Preliminary", refused.getErrorString());
			}
		}

		[Fact]
		public void ChangeTracker_RefusesChangesToTheItemTypesOfAPersistingFamily()
		{
			using (var family = Family.Create(Family.Persisting))
			{
				// A Document numbered with the family's prefix falls under the family, so while
				// the family is Persisting even adding one is refused.
				var refused = Family.Apply(family.Innovator, "<Item type='Document' action='add'><item_number>" + family.Prefix + "-1</item_number></Item>");
				Assert.True(refused.isError());
				Assert.Contains("Persisting state", refused.getErrorString());
			}
		}
	
		[Fact]
		public void GenerateDerivedRelationships_ReachesGrandchildrenThroughItemsNoRelationshipMaps()
		{
			using (var family = Family.Create(Family.Preliminary, true))
			{
				var grandchild = family.AddDocument(3);
				var child = family.AddDocument(2, grandchild);
				var parent = family.AddDocument(1, child);

				// Both parent and child are departures. The direct links go to the family's own
				// relationship, while the two-step parent->grandchild link is kept apart under
				// GrandchildRelationshipId.
				Family.Ok(Family.Apply(family.Innovator, "<Item type='dr_RelationshipFamily' id='" + family.Id + "' action='dr_GenerateDerivedRelationships'>"
					+ "<departure_ids>" + parent + "," + child + "</departure_ids></Item>"));

				Assert.Equal(Sorted(parent + "->" + child, child + "->" + grandchild), family.Links);
				Assert.Equal(new[] { parent + "->" + grandchild }, family.LinksOf(family.GrandchildRelationshipId));
			}
		}
	
		[Fact]
		public void ChangeTracker_DropsTheLinksOfADepartureThatNoLongerMeetsTheCondition()
		{
			using (var family = Family.Create(Family.Active))
			{
				var child = family.AddDocument(2);
				var parent = family.AddDocument(1, child);
				Assert.Equal(new[] { parent + "->" + child }, family.Links);

				// After this edit the parent's number no longer begins with the family's prefix,
				// and the tracker is expected to remove its link.
				Family.Ok(Family.Apply(family.Innovator, "<Item type='Document' id='" + parent + "' action='edit'><item_number>X" + family.Prefix + "</item_number></Item>"));

				Assert.Empty(family.Links);
			}
		}
	}
}
