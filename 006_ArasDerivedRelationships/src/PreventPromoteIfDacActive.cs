/*
 * Runs before a lifecycle promotion and blocks promotion of an item to Preliminary while an Active
 * domain definition refers to it as its relationship family. For each such item id, it fetches the
 * dr_RelationshipFamily item and then queries Active dac_DomainDefinition items carrying that
 * family id. It throws on the first match, so the remaining ids are not checked.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.Server.Core;

namespace Aras.DerivedRelationships
{
    internal sealed class PreventPromoteIfDacActive : IInternalMethod
    {
        private readonly Aras.IOM.Innovator _innovator;
        private readonly IErrorLookup _errorLookup;

        public PreventPromoteIfDacActive(Aras.IOM.Innovator innovator, IErrorLookup errorLookup)
        {
            _innovator = innovator;
            _errorLookup = errorLookup;
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            // Event data of any other type, or null, makes the method return without checking
            // anything.
            var data = eventData as OnBeforePromoteEventArgs; 

        if(!(eventData is OnBeforePromoteEventArgs)) return;

        data.ItemTransitions
                .Where(p => IsPromoteToPreliminary(p.Value))
                .Select(p => p.Key)
                .ToList()
                .ForEach(CompilePermissionItemsForDomainDefinition);
        }

        private void CompilePermissionItemsForDomainDefinition(string id)
        {
            var derivedRelationshipFamilyItem = _innovator.newItem("dr_RelationshipFamily", "get");

            derivedRelationshipFamilyItem.setID(id);
            derivedRelationshipFamilyItem.setAttribute("select", "id, name");

            derivedRelationshipFamilyItem = derivedRelationshipFamilyItem.apply();

            var domainDefinitionItem = _innovator.newItem("dac_DomainDefinition", "get");

            // The family id used in the query is taken from the fetched family item, not from the
            // input id.
            domainDefinitionItem.setProperty("dr_relationshipfamily_id", derivedRelationshipFamilyItem.getID());
            domainDefinitionItem.setAttribute("select", "id, name");
            domainDefinitionItem.setProperty("state", "Active");

            domainDefinitionItem = domainDefinitionItem.apply();

            // The message text comes from the "dac_PromoteWithInactiveDRF" lookup and is formatted
            // with the domain definition name first and the family name second.
            if (domainDefinitionItem.getItemCount() > 0)
            {
                throw new InnovatorServerException(string.Format(
                    CultureInfo.InvariantCulture,
                    _errorLookup.Lookup("dac_PromoteWithInactiveDRF"),
                    domainDefinitionItem.getProperty("name"),
                    derivedRelationshipFamilyItem.getProperty("name")));
            }
        }

        private static bool IsPromoteToPreliminary(LifeCycleTransitionInfo info)
        {
            // The target state is compared ordinally, so its case must match exactly; the source
            // state is ignored.
            return string.Equals(info.ToState.Name, "Preliminary", StringComparison.Ordinal);
        }
    }
}
