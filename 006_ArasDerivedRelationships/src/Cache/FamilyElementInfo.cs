/*
 * Holds one dr_FamilyElement row, read from the data set's current row when constructed.
 */
using System.Collections.Concurrent;
using Aras.Server.Core;

namespace Aras.DerivedRelationships.Cache
{
    internal class FamilyElementInfo
    {
        internal string Id { get; }

        internal string DrRalationshipId { get; }

        internal string SourceId { get; }

        /// <summary>
        /// Any column that is DBNull becomes an empty string through Utils, never null.
        /// </summary>
        internal FamilyElementInfo(IInnovatorDataSet rs)
        {
			Id = Utils.GetStringPropertyFromDb(Utils.DbColumnNameId, rs);
			DrRalationshipId = Utils.GetStringPropertyFromDb(FamilyElementCommon.DbColumnNameDrRalationshipId, rs);
			SourceId = Utils.GetStringPropertyFromDb(FamilyElementCommon.DbColumnNameSourceId, rs);
        }
    }
}
