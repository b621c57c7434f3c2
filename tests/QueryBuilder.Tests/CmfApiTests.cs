/*
 * Calls the cmf_ actions over HTTP with the IOM client, logged in as admin at PLM_BASE_URL,
 * against a seeded document, chapter and paragraph whose ids are the constants here. Apply loads
 * AML into a new item and applies it, and Ok also asserts there is no error. The tests add
 * elements (bound to a part or placed under a parent element), find them by property condition or
 * as a whole document tree, update values and styles, and delete them. They check both the results
 * and the exact error messages for bad input.
 */
using System;
using System.Xml;
using Aras.IOM;
using Xunit;

namespace QueryBuilder.Tests
{
	/// <summary>Part 004's CMF API as a client calls it, on /Server (PLM_BASE_URL): the seeded document "Bike spec" has chapter "Overview" with one paragraph.</summary>
	public class CmfApiTests
	{
		private const string Document = "D4000000000000000000000000000001";
		private const string Chapter = "E4000000000000000000000000000001";
		private const string Paragraph = "E4000000000000000000000000000002";
		/// <summary>
		/// Id of a seeded item used as a bound item; the tests expect its name, Frame, to become
		/// the chapter title.
		/// </summary>
		private const string Frame = "A1000000000000000000000000000001";
		private static readonly string BaseUrl = (Environment.GetEnvironmentVariable("PLM_BASE_URL") ?? "http://127.0.0.1:8780").TrimEnd('/') + "/Server/";
		/// <summary>
		/// xUnit creates a new instance for each test, so every test logs in again.
		/// </summary>
		private readonly Innovator _innovator = Login();

		private static Innovator Login()
		{
			var connection = IomFactory.CreateHttpServerConnection(BaseUrl, "InnovatorSolutions", "admin", "innovator");
			// A refused login fails the test here, before the test body runs.
			Assert.False(connection.Login().isError());
			return IomFactory.CreateInnovator(connection);
		}

		private Item Apply(string aml)
		{
			var item = _innovator.newItem();
			item.loadAML(aml);
			return item.apply();
		}

		private Item Ok(string aml)
		{
			var result = Apply(aml);
			// The server's error string is the assertion message, so a failed call shows its
			// reason.
			Assert.False(result.isError(), result.getErrorString());
			return result;
		}

		private string AddParagraph(string chapterId, string text)
		{
			// With doGetItem='1' the reply is read as the new element, and its id is returned.
			return Ok("<Item type='Spec Paragraph' action='cmf_addElement' doGetItem='1'><document_id>" + Document + "</document_id><parent_element_id>" + chapterId
				+ "</parent_element_id><Paragraph_Text>" + text + "</Paragraph_Text></Item>").getID();
		}

		[Fact]
		public void AddElement_BindsToTheBoundItemAndOrdersBelowItsParent()
		{
			// A chapter bound to a part takes its title from the part's name.
			var chapter = Ok("<Item type='Spec Chapter' action='cmf_addElement' doGetItem='1'><document_id>" + Document + "</document_id><bound_item_id>" + Frame + "</bound_item_id></Item>");
			Assert.Equal("Frame", chapter.getProperty("Chapter_Title"));
			Assert.Equal(Frame, chapter.getProperty("bound_item_id"));

			// Paragraphs go after their last sibling: 128 apart.
			var first = Ok("<Item type='Spec Paragraph' action='cmf_addElement' doGetItem='1'><document_id>" + Document + "</document_id><parent_element_id>" + chapter.getID()
				+ "</parent_element_id><Paragraph_Text>One</Paragraph_Text></Item>");
			var second = Ok("<Item type='Spec Paragraph' action='cmf_addElement' doGetItem='1'><document_id>" + Document + "</document_id><parent_element_id>" + chapter.getID()
				+ "</parent_element_id><Paragraph_Text>Two</Paragraph_Text></Item>");
			// The new chapter has no paragraphs yet, so the first gets 128 and the next 128 + 128
			// = 256.
			Assert.Equal(new[] { "128", "256" }, new[] { first.getProperty("sort_order"), second.getProperty("sort_order") });
			Assert.Equal(chapter.getID(), second.getProperty("parent_element_id"));
			Assert.Equal("Two", second.getProperty("Paragraph_Text"));
		}

		[Fact]
		public void AddElement_RefusesABadDocumentIdOrAMissingBoundItem()
		{
			// Only the case of the document id differs, yet the call is refused. The second call
			// names a bound item id that does not exist.
			Assert.Contains("\"document_id\" property has invalid value",
				Apply("<Item type='Spec Chapter' action='cmf_addElement'><document_id>" + Document.ToLowerInvariant() + "</document_id></Item>").getErrorString());
			Assert.Contains("\"bound item\" with id=\"B0000000000000000000000000000000\" is not found",
				Apply("<Item type='Spec Chapter' action='cmf_addElement'><document_id>" + Document + "</document_id><bound_item_id>B0000000000000000000000000000000</bound_item_id></Item>").getErrorString());
		}

		[Fact]
		public void GetElement_FindsByPropertyConditionWithChildren()
		{
			// levels='1' brings the chapter's direct children under Relationships, where the
			// paragraph is looked up next. The like condition with * matches Overview.
			var chapter = Ok("<Item type='Spec Chapter' action='cmf_getElement' levels='1'><document_id>" + Document + "</document_id><Chapter_Title condition='like'>Over*</Chapter_Title></Item>");
			Assert.Equal(1, chapter.getItemCount());
			Assert.Equal(Chapter, chapter.getID());
			Assert.Equal("Overview", chapter.getProperty("Chapter_Title"));
			var paragraph = (XmlElement)chapter.node.SelectSingleNode("Relationships/Item[@id='" + Paragraph + "']");
			Assert.Equal("The frame carries the wheels.", paragraph.SelectSingleNode("Paragraph_Text").InnerText);

			// A condition that matches nothing comes back as an error, not as an empty result.
			Assert.True(Apply("<Item type='Spec Chapter' action='cmf_getElement'><document_id>" + Document + "</document_id><Chapter_Title condition='eq'>Nothing</Chapter_Title></Item>").isError());
		}

		[Fact]
		public void GetDocument_ReturnsTheDocumentWithItsElementTree()
		{
			// The document is returned with its element tree nested: the chapter under the
			// document's Relationships, and the paragraph under the chapter's.
			var document = Ok("<Item type='Spec' action='cmf_getDocument' id='" + Document + "'/>");
			Assert.Equal(Document, document.getID());
			var chapter = (XmlElement)document.node.SelectSingleNode("Relationships/Item[@id='" + Chapter + "']");
			Assert.Equal("Overview", chapter.SelectSingleNode("Chapter_Title").InnerText);
			Assert.NotNull(chapter.SelectSingleNode("Relationships/Item[@id='" + Paragraph + "']"));
		}

		[Fact]
		public void UpdateElement_ChangesValuesAndStyles_RefusesBadStylesAndReadOnlyBoundProperties()
		{
			var paragraph = AddParagraph(Chapter, "Draft");
			// The style attribute holds escaped XML and is read back as the attribute value on
			// Paragraph_Text.
			var updated = Ok("<Item type='Spec Paragraph' action='cmf_updateElement' doGetItem='1' id='" + paragraph + "'><document_id>" + Document
				+ "</document_id><Paragraph_Text style='&lt;style bold=\"1\"/&gt;'>Final</Paragraph_Text></Item>");
			Assert.Equal("Final", updated.getProperty("Paragraph_Text"));
			Assert.Equal("<style bold=\"1\"/>", updated.getPropertyAttribute("Paragraph_Text", "style"));

			// A style that is not in that XML form is refused with a format error.
			Assert.Contains("\"style\" attribute on property Paragraph_Text has invalid format",
				Apply("<Item type='Spec Paragraph' action='cmf_updateElement' id='" + paragraph + "'><document_id>" + Document + "</document_id><Paragraph_Text style='bold;'>x</Paragraph_Text></Item>").getErrorString());

			// A chapter bound to a part takes its title from that part, so editing the title is
			// refused as read only.
			var bound = Ok("<Item type='Spec Chapter' action='cmf_addElement'><document_id>" + Document + "</document_id><bound_item_id>" + Frame + "</bound_item_id></Item>").getID();
			Assert.Contains("is \"read only\"",
				Apply("<Item type='Spec Chapter' action='cmf_updateElement' id='" + bound + "'><document_id>" + Document + "</document_id><Chapter_Title>Other</Chapter_Title></Item>").getErrorString());
		}

		[Fact]
		public void DeleteElement_RemovesIt()
		{
			var paragraph = AddParagraph(Chapter, "Gone soon");
			// Delete answers with the deleted id, and a later get by that id finds no items.
			// Passing both id and idlist is refused as more than one criterion.
			Assert.Equal(paragraph, Ok("<Item type='Spec Paragraph' action='cmf_deleteElement' id='" + paragraph + "'/>").getID());
			Assert.Contains("No items of type Spec Paragraph found", Apply("<Item type='Spec Paragraph' action='cmf_getElement' id='" + paragraph + "'/>").getErrorString());
			Assert.Contains("Only one criterion is possible", Apply("<Item type='Spec Paragraph' action='cmf_deleteElement' id='" + paragraph + "' idlist='" + paragraph + "'/>").getErrorString());
		}
	}
}
