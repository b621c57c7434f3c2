namespace Aras.DerivedRelationships.Persistence
{
	/// <summary>
	/// One unidr_Relationship row: a departure item reaches a destination item through a derived
	/// relationship. A null part matches any value when fetching.
	/// </summary>
	internal class UnidrRecord
	{
		internal UnidrRecord(string departureId, string destinationId, string relationshipId)
		{
			DepartureId = departureId;
			DestinationId = destinationId;
			RelationshipId = relationshipId;
		}

		internal string DepartureId { get; }
		internal string DestinationId { get; }
		internal string RelationshipId { get; }
	}
}
