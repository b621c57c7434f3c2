/*
 * Holds one dr_RelationshipFamily row. The row can be built from explicit values or read from a
 * data set's current row.
 */
using System;
using System.Collections.Concurrent;
using Aras.Server.Core;

namespace Aras.DerivedRelationships.Cache
{
    internal class RelationshipFamilyInfo
    {
        internal string Id { get; }
        
        internal string Name { get; }
        
        internal string QueryDefinitionId { get; }
        
        internal string StateId { get; }

		public DateTime ModifiedOn { get; }

        internal RelationshipFamilyInfo(string id, string name, string queryDefinitionId, string stateId, DateTime modifiedOn)
        {
            Id = id;
            Name = name;
            QueryDefinitionId = queryDefinitionId;
            StateId = stateId;
            ModifiedOn = modifiedOn;
        }

        /// <summary>
        /// Reads only the current row and never advances the data set;
        /// RelationshipFamilyList.GetInstance moves it on. The four string columns become empty
        /// strings when DBNull. modified_on goes through Convert.ToDateTime, which throws for
        /// DBNull instead of giving a default.
        /// </summary>
        internal static RelationshipFamilyInfo GetInstance(InnovatorDataSet rs)
        {
			string id = Utils.GetStringPropertyFromDb(Utils.DbColumnNameId, rs);
			string name = Utils.GetStringPropertyFromDb(RelationshipFamilyCommon.NameDbColumnName, rs);
			string queryDefinitionId = Utils.GetStringPropertyFromDb(RelationshipFamilyCommon.DbColumnNameQueryDefinitionId, rs);
			string stateId = Utils.GetStringPropertyFromDb(RelationshipFamilyCommon.DbColumnNameCurrentStateId, rs);
			DateTime modifiedOn = Utils.GetDatePropertyFromDb(RelationshipFamilyCommon.DbColumnNameModifiedOn, rs);
            return new RelationshipFamilyInfo(id, name, queryDefinitionId, stateId, modifiedOn);
        }
    }
}
