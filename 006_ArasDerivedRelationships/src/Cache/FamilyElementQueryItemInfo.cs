/*
 * Holds one row of the family element query item table. The constructor reads the data set's
 * current row by column name, using the shared id column and the two column names from
 * FamilyElementQueryItemCommon. The values cannot change after construction.
 */
using Aras.Server.Core;

namespace Aras.DerivedRelationships.Cache
{
    /// <summary>
    /// One dr_FamilyElement_qry_QueryItem row; DBNull columns become empty strings.
    /// </summary>
    internal class FamilyElementQueryItemInfo
    {
        internal string Id { get; }
        internal string SourceId { get; }
        internal string ParentQueryReferenceRefId { get; }

        internal FamilyElementQueryItemInfo(IInnovatorDataSet rs)
        {
            Id = Utils.GetStringPropertyFromDb(Utils.DbColumnNameId, rs);
            SourceId = Utils.GetStringPropertyFromDb(FamilyElementQueryItemCommon.DbColumnNameSourceId, rs);
            ParentQueryReferenceRefId = Utils.GetStringPropertyFromDb(FamilyElementQueryItemCommon.DbColumnNameParentQueryReferenceRefId, rs);
        }
    }
}
