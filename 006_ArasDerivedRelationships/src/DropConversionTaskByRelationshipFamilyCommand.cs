/*
 * Deletes, in a single delete request, every ConversionTask whose user data contains the given
 * relationship family id.
 */
using System;
using System.Globalization;
using Aras.DerivedRelationships.BusinessLogic;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.AccessControl.Mandatory;

namespace Aras.DerivedRelationships
{
    internal sealed class DropConversionTaskByRelationshipFamilyCommand : ICommand<DropConversionTaskByRelationshipFamilyContext>
    {
        private readonly Aras.IOM.Innovator _innovator;

        public DropConversionTaskByRelationshipFamilyCommand(Aras.IOM.Innovator innovator)
        {
            _innovator = innovator;
        }

        public void Execute(DropConversionTaskByRelationshipFamilyContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var relationshipFamilyId = context.RelationshipFamilyId;

            Item item = _innovator.newItem("ConversionTask");

            // Single quotes in the id are doubled before it goes into the LIKE pattern, so id
            // "A'B" yields USER_DATA LIKE '%A''B%'. A null id leaves an empty term between the two
            // wildcards.
            item.setAttribute("where", string.Format(CultureInfo.InvariantCulture, @"USER_DATA LIKE '%{0}%'", relationshipFamilyId?.Replace("'", "''")));

            Item response = item.apply("delete");

            // An error response is rethrown as a server exception.
            if (response.isError())
            {
                throw new InnovatorServerException(response.dom);
            }
        }
    }
}
