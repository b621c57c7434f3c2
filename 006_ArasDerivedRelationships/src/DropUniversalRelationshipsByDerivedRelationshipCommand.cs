/*
 * Deletes rows of innovator.unidr_Relationship that belong to a set of derived relationship ids,
 * using one SQL statement with a single parameter.
 */
using System;
using System.Linq;
using Aras.Server.Core;
using Aras.Server.Core.AccessControl.Mandatory;

namespace Aras.DerivedRelationships
{
    internal sealed class DropUniversalRelationshipsByDerivedRelationshipCommand : ICommand<DropUniversalRelationshipsByDerivedRelationshipContext>
    {
        /// <summary>
        /// The ids arrive as one comma-joined string, and a row is deleted when its
        /// DR_RELATIONSHIP_ID occurs anywhere in that string. The binary collation makes the match
        /// case- and accent-sensitive.
        /// </summary>
        private const string DeleteCommandTemplate = @"DELETE FROM innovator.unidr_Relationship
WHERE CHARINDEX(DR_RELATIONSHIP_ID COLLATE Latin1_General_BIN2, @relationshipIds) > 0";
        private readonly IDatabase _database;

        public DropUniversalRelationshipsByDerivedRelationshipCommand(
            IDatabase database)
        {
            _database = database;
        }

        public void Execute(DropUniversalRelationshipsByDerivedRelationshipContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var parameters = new InnovatorDBCommandParameterCollection();

            // Ids "A" and "B" become the parameter value "A,B"; an empty set gives an empty
            // string.
            var value = string.Join(",", context.DerivedRelationshipIds);

            parameters.Add("@relationshipIds", InnovatorDataType.Char, value);

            _database.InnDatabase.ExecuteSQL(DeleteCommandTemplate, parameters);
        }
    }
}
