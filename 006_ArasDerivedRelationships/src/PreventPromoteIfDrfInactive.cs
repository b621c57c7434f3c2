/*
 * Runs before a lifecycle promotion and blocks promotion of a domain definition to Active unless
 * its relationship family is itself Active. For each such id, it reads the domain definition's
 * dr_relationshipfamily_id and fetches that dr_RelationshipFamily item with its state and name. It
 * throws a server exception on the first family whose state is not exactly "Active", and no
 * further ids are checked after a throw.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.Server.Core;

namespace Aras.DerivedRelationships
{
    internal sealed class PreventPromoteIfDrfInactive : IInternalMethod
	{
        private readonly Aras.IOM.Innovator _innovator;
        private readonly IErrorLookup _errorLookup;

        public PreventPromoteIfDrfInactive(Aras.IOM.Innovator innovator, IErrorLookup errorLookup)
        {
            _innovator = innovator;
            _errorLookup = errorLookup;
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            var data = eventData as OnBeforePromoteEventArgs;

            // Event data of any other type, or null, ends the method with no check.
            if (!(eventData is OnBeforePromoteEventArgs)) return;

            data.ItemTransitions
                .Where(p => IsPromoteToActive(p.Value))
                .Select(p => p.Key)
                .ToList()
                .ForEach(CheckDerivedRelationshipFamilyStateBeforePromote);
        }

        private void CheckDerivedRelationshipFamilyStateBeforePromote(string id)
        {
            var domainDefinitionItem = _innovator.newItem("dac_DomainDefinition", "get");

            domainDefinitionItem.setID(id);
            domainDefinitionItem.setAttribute("select", "id, dr_relationshipfamily_id, name");

            domainDefinitionItem = domainDefinitionItem.apply();

            var derivedRelationshipFamilyItem = _innovator.newItem("dr_RelationshipFamily", "get");

            // The family is fetched by the id stored on the domain definition, so the select list
            // above must keep dr_relationshipfamily_id.
            derivedRelationshipFamilyItem.setID(domainDefinitionItem.getProperty("dr_relationshipfamily_id"));
            derivedRelationshipFamilyItem.setAttribute("select", "id, state, name");

            derivedRelationshipFamilyItem = derivedRelationshipFamilyItem.apply();

            // The comparison is ordinal, so a state such as "active" in another case, or a missing
            // state, counts as inactive and throws.
            if (!string.Equals(derivedRelationshipFamilyItem.getProperty("state"), "Active", StringComparison.Ordinal))
            {
                throw new InnovatorServerException(string.Format(
                    CultureInfo.InvariantCulture,
                    _errorLookup.Lookup("dac_PromoteWithInactiveDRF"),
                    domainDefinitionItem.getProperty("name"),
                    derivedRelationshipFamilyItem.getProperty("name")));
            }
        }

        /// <summary>
        /// Only the target state matters, so a promotion to Active from any state is checked.
        /// </summary>
        private static bool IsPromoteToActive(LifeCycleTransitionInfo info)
        {
            return string.Equals(info.ToState.Name, "Active", StringComparison.Ordinal);
        }
    }
}
