/*
 * Builds, through AML over HTTP, a throwaway relationship family under a unique DR-prefixed name.
 * It creates a query definition over Document and Document Structure, one or two derived
 * relationships, and the family that maps them, in a chosen state. Tests then add documents whose
 * item numbers match the query's departure filter and promote the family. They read back its
 * state, derived links and conversion tasks, and edit task and handler statuses. Create must come
 * first, since every instance member uses the Innovator, Prefix or Id it sets. Dispose deletes the
 * family.
 */
using System;
using System.Linq;
using Aras.IOM;
using Xunit;

namespace DerivedRelationships.Tests
{
	/// <summary>
	/// A relationship family made through AML as a client makes it: documents numbered PREFIX-n are its
	/// departures (query item P); the query goes P -> Document Structure (B) -> child Document (C), and its
	/// one family element maps a new derived relationship to the reference BC, so each departure reaches its children.
	/// (Documents, which no other tests use: a family in Persisting state freezes the item types it queries.)
	/// </summary>
	internal sealed class Family : IDisposable
	{
		internal const string Database = "InnovatorSolutions";
		/// <summary>
		/// State ids passed to Create; StateName maps each one to the name stored alongside it.
		/// </summary>
		internal const string Preliminary = "D5000000000000000000000000000001";
		internal const string Persisting = "D5000000000000000000000000000002";
		internal const string Active = "D5000000000000000000000000000003";
		/// <summary>
		/// The trailing slash is kept, because this URL ends at the /Server/ folder.
		/// </summary>
		private static readonly string BaseUrl = (Environment.GetEnvironmentVariable("PLM_BASE_URL") ?? "http://127.0.0.1:8780").TrimEnd('/') + "/Server/";

		internal Innovator Innovator { get; private set; }
		internal string Prefix { get; private set; }
		internal string Id { get; private set; }
		internal string DerivedRelationshipId { get; private set; }
		internal string GrandchildRelationshipId { get; private set; }

		/// <summary>
		/// Opens a new connection for each family and fails the test on a login error.
		/// </summary>
		internal static Innovator Login()
		{
			var connection = IomFactory.CreateHttpServerConnection(BaseUrl, Database, "admin", "innovator");
			var login = connection.Login();
			Assert.False(login.isError(), login.getErrorString());
			return IomFactory.CreateInnovator(connection);
		}

		/// <summary>
		/// Loads the AML into a new item and applies it. An IOM error comes back as an error item,
		/// not an exception, so callers wrap the call in Ok wherever failure must stop the test.
		/// </summary>
		internal static Item Apply(Innovator innovator, string aml)
		{
			var item = innovator.newItem();
			item.loadAML(aml);
			return item.apply();
		}

		/// <summary>
		/// Fails the test with the server's error text and otherwise passes the item through, so
		/// calls chain.
		/// </summary>
		internal static Item Ok(Item result)
		{
			Assert.False(result.isError(), result.getErrorString());
			return result;
		}

		/// <summary>With grandchildren, the query goes on C -> Document Structure (B2) -> Document (G), and a second element maps a second derived relationship to B2G.</summary>
		internal static Family Create(string stateId, bool grandchildren = false)
		{
			// Eight hex characters of a new GUID keep each family's documents apart, since the
			// departure filter matches item numbers by this prefix.
			var family = new Family { Innovator = Login(), Prefix = "DR" + Guid.NewGuid().ToString("N").Substring(0, 8) };
			var innovator = family.Innovator;
			// Both document query items use the Document item type, whose id is looked up by name.
			var partType = Ok(Apply(innovator, "<Item type='ItemType' action='get'><name>Document</name></Item>")).getID();
			var bomType = Ok(Apply(innovator, "<Item type='ItemType' action='get'><name>Document Structure</name></Item>")).getID();
			// Reference S has an empty parent, which makes P the root. PB joins structure lines
			// whose source_id is the parent document. BC joins the document named by a line's
			// related_id. The optional CB2 and B2G references repeat that pattern one level down.
			var definition = Ok(Apply(innovator, "<Item type='qry_QueryDefinition' action='add'><name>" + family.Prefix + "</name><Relationships>"
				+ QueryItem("P", partType, "<condition><like><property name='item_number'/><constant>" + family.Prefix + "-%</constant></like></condition>")
				+ QueryItem("B", bomType, null) + QueryItem("C", partType, null)
				+ Reference("S", "", "P", null)
				+ Reference("PB", "P", "B", ChildOfParent)
				+ Reference("BC", "B", "C", RelatedOfParent)
				+ (grandchildren ? QueryItem("B2", bomType, null) + QueryItem("G", partType, null) + Reference("CB2", "C", "B2", ChildOfParent) + Reference("B2G", "B2", "G", RelatedOfParent) : "")
				+ "</Relationships></Item>")).getID();
			family.DerivedRelationshipId = Ok(Apply(innovator, "<Item type='dr_Relationship' action='add'><name>" + family.Prefix + " children</name></Item>")).getID();
			// Each element is built as text after its query item is fetched, so the definition
			// must already exist; the elements are then added together with the family.
			var elements = Element(innovator, definition, "C", "BC", family.DerivedRelationshipId);
			if (grandchildren)
			{
				family.GrandchildRelationshipId = Ok(Apply(innovator, "<Item type='dr_Relationship' action='add'><name>" + family.Prefix + " grandchildren</name></Item>")).getID();
				elements += Element(innovator, definition, "G", "B2G", family.GrandchildRelationshipId);
			}
			// The state is written both by name and by id, with the name derived from the id so
			// the two agree.
			family.Id = Ok(Apply(innovator, "<Item type='dr_RelationshipFamily' action='add'><name>" + family.Prefix + "</name>"
				+ "<query_definition_id>" + definition + "</query_definition_id><state>" + StateName(stateId) + "</state><current_state>" + stateId + "</current_state>"
				+ "<Relationships>" + elements + "</Relationships></Item>")).getID();
			return family;
		}

		/// <summary>Deletes the family, so that no family of a test is left Persisting (which freezes parts).</summary>
		public void Dispose()
		{
			Apply(Innovator, "<Item type='dr_RelationshipFamily' id='" + Id + "' action='delete'/>");
		}

		/// <summary>
		/// Matches a structure line whose source_id equals the id of the query item above it.
		/// </summary>
		private const string ChildOfParent = "<condition><eq><property name='source_id'/><property name='id' query_items_xpath='parent::Item'/></eq></condition>";
		/// <summary>
		/// Matches a document whose id equals the related_id of the structure line above it.
		/// </summary>
		private const string RelatedOfParent = "<condition><eq><property name='id'/><property name='related_id' query_items_xpath='parent::Item'/></eq></condition>";

		/// <summary>A family element mapping the derived relationship to the query item reached through the reference.</summary>
		private static string Element(Innovator innovator, string definition, string queryItemRefId, string referenceRefId, string derivedRelationshipId)
		{
			// Fetches the stored query item by definition and ref_id to get the id the element
			// relates to; the reference is named by its ref_id only.
			var queryItem = Ok(Apply(innovator, "<Item type='qry_QueryItem' action='get'><source_id>" + definition + "</source_id><ref_id>" + queryItemRefId + "</ref_id></Item>")).getID();
			return "<Item type='dr_FamilyElement'><dr_relationship_id>" + derivedRelationshipId + "</dr_relationship_id>"
				+ "<Relationships><Item type='dr_FamilyElement qry_QueryItem'><related_id>" + queryItem + "</related_id><parent_query_reference_ref_id>" + referenceRefId + "</parent_query_reference_ref_id></Item></Relationships>"
				+ "</Item>";
		}

		private static string StateName(string stateId)
		{
			// Any id other than Preliminary and Persisting is named Active.
			return stateId == Preliminary ? "Preliminary" : stateId == Persisting ? "Persisting" : "Active";
		}

		private static string QueryItem(string refId, string itemTypeId, string condition)
		{
			// The condition is escaped because filter_xml stores it as text; each query item
			// selects only id.
			return "<Item type='qry_QueryItem'><ref_id>" + refId + "</ref_id><item_type>" + itemTypeId + "</item_type><alias>" + refId + "</alias>"
				+ (condition == null ? "" : "<filter_xml>" + System.Security.SecurityElement.Escape(condition) + "</filter_xml>")
				+ "<Relationships><Item type='qry_QueryItemSelectProperty'><property_name>id</property_name></Item></Relationships></Item>";
		}

		private static string Reference(string refId, string parentRefId, string childRefId, string condition)
		{
			return "<Item type='qry_QueryReference'><ref_id>" + refId + "</ref_id><parent_ref_id>" + parentRefId + "</parent_ref_id><child_ref_id>" + childRefId + "</child_ref_id>"
				+ (condition == null ? "" : "<filter_xml>" + System.Security.SecurityElement.Escape(condition) + "</filter_xml>") + "</Item>";
		}

		/// <summary>Adds a document PREFIX-number with structure lines to the given child document ids; returns its id.</summary>
		internal string AddDocument(int number, params string[] childIds)
		{
			// Children are Document Structure lines of quantity 1 to existing documents; an item
			// number such as PREFIX-3 is what the filter PREFIX-% matches.
			return Ok(Apply(Innovator, "<Item type='Document' action='add'><item_number>" + Prefix + "-" + number + "</item_number><name>" + Prefix + "</name><Relationships>"
				+ string.Concat(childIds.Select(c => "<Item type='Document Structure'><related_id>" + c + "</related_id><quantity>1</quantity></Item>"))
				+ "</Relationships></Item>")).getID();
		}

		internal Item Promote(string state)
		{
			// Returns the raw result, so a test can assert either success or a refusal.
			return Apply(Innovator, "<Item type='dr_RelationshipFamily' id='" + Id + "' action='promoteItem'><state>" + state + "</state></Item>");
		}

		internal string State
		{
			// Read fresh from the server on each access.
			get { return Ok(Apply(Innovator, "<Item type='dr_RelationshipFamily' id='" + Id + "' action='get'/>")).getProperty("state"); }
		}

		/// <summary>The derived links (departure -> destination) the family's (first) relationship holds, sorted.</summary>
		internal string[] Links
		{
			get { return LinksOf(DerivedRelationshipId); }
		}

		internal string[] LinksOf(string derivedRelationshipId)
		{
			// A get that finds nothing comes back as an error, which is taken as no links; ordinal
			// sorting makes comparisons independent of server order.
			var links = Apply(Innovator, "<Item type='unidr_Relationship' action='get'><dr_relationship_id>" + derivedRelationshipId + "</dr_relationship_id></Item>");
			return Enumerable.Range(0, links.isError() ? 0 : links.getItemCount()).Select(links.getItemByIndex)
				.Select(l => l.getProperty("departure_id") + "->" + l.getProperty("destination_id")).OrderBy(l => l, StringComparer.Ordinal).ToArray();
		}

		/// <summary>The family's conversion tasks, with their event handlers.</summary>
		internal Item Tasks()
		{
			// Matches any task whose user_data contains the family id, using * as the wildcard,
			// which AddTask's user data satisfies.
			return Apply(Innovator, "<Item type='ConversionTask' action='get'><user_data condition='like'>*" + Id + "*</user_data>"
				+ "<Relationships><Item type='ConversionTaskEventHandler' action='get'/></Relationships></Item>");
		}

		/// <summary>Adds a task of the generator rule for the family and departures, with the given status.</summary>
		internal string AddTask(string status, params string[] departureIds)
		{
			// An AML fragment naming the family and the comma-joined departures, escaped into the
			// task's user_data.
			var userData = "<AML><Item type=\"dr_RelationshipFamily\" id=\"" + Id + "\"><departure_ids>" + string.Join(",", departureIds) + "</departure_ids></Item></AML>";
			// Each task gets one Pending OnConvert handler whose user_data names the method to
			// run.
			return Ok(Apply(Innovator, "<Item type='ConversionTask' action='add'><rule_id>56FBFE9272D34D50BD8811AEB7F5B76C</rule_id><status>" + status + "</status>"
				+ "<user_data>" + System.Security.SecurityElement.Escape(userData) + "</user_data>"
				+ "<Relationships><Item type='ConversionTaskEventHandler'><event_type>OnConvert</event_type><user_data>dr_ConversionTaskOnConvert</user_data><status>Pending</status></Item></Relationships></Item>")).getID();
		}

		internal void SetHandlerStatus(string taskId, string status)
		{
			// Finds the task's handler by source_id, then edits its status.
			var handler = Ok(Apply(Innovator, "<Item type='ConversionTaskEventHandler' action='get'><source_id>" + taskId + "</source_id></Item>")).getID();
			Ok(Apply(Innovator, "<Item type='ConversionTaskEventHandler' id='" + handler + "' action='edit'><status>" + status + "</status></Item>"));
		}

		internal void SetTaskStatus(string taskId, string status)
		{
			Ok(Apply(Innovator, "<Item type='ConversionTask' id='" + taskId + "' action='edit'><status>" + status + "</status></Item>"));
		}
	}
}
