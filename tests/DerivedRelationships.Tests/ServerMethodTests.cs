using System.Linq;
using Xunit;

namespace DerivedRelationships.Tests
{
	/// <summary>Part 006's jobs through /Server, as a client calls them.</summary>
	public class ServerMethodTests
	{
		[Fact]
		public void GenerateDerivedRelationships_WritesALinkPerBomChildOfTheGivenDepartures()
		{
			var family = Family.Create(Family.Active);
			var wheel = family.AddPart(3);
			var spoke = family.AddPart(4);
			var frame = family.AddPart(1, wheel, spoke);
			family.AddPart(2, spoke);

			Family.Ok(Family.Apply(family.Innovator, "<Item type='dr_RelationshipFamily' id='" + family.Id + "' action='dr_GenerateDerivedRelationships'>"
				+ "<departure_ids>" + frame + "</departure_ids></Item>"));

			Assert.Equal(new[] { frame + "->" + wheel, frame + "->" + spoke }.OrderBy(l => l, System.StringComparer.Ordinal), family.Links);
		}
	}
}
