/*
 * Creates one conversion task for a relationship family and a batch of its departure ids, using
 * the fixed generator conversion rule as its template. Execute loads the rule and lets the
 * conversion manager create the task. While the task is created, its user data is set to an AML
 * fragment naming the family and the comma-joined departure ids, and its on-convert handler is
 * pointed at a method name. The new task id is then written back into the context.
 */
using Aras.ConversionFramework.Management;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.ConversionFramework.Models;
using System;
using System.Linq;

namespace Aras.DerivedRelationships
{
    internal sealed class CreateDerivedRelationshipsConversionTaskCommand : ICommand<CreateDerivedRelationshipsConversionTaskContext>
    {
        private const string DerivedRelationshipGeneratorRuleId = "56FBFE9272D34D50BD8811AEB7F5B76C";
        private const string ConversionTaskOnConvertMethodName = "dr_ConversionTaskOnConvert";

        private readonly Aras.IOM.Innovator _innovator;

        public CreateDerivedRelationshipsConversionTaskCommand(Aras.IOM.Innovator innovator)
        {
            _innovator = innovator;
        }

        public void Execute(CreateDerivedRelationshipsConversionTaskContext context)
        {
            var ruleGetItem = _innovator.newItem("ConversionRule", "get");
            
            ruleGetItem.setID(DerivedRelationshipGeneratorRuleId);
            ruleGetItem.setAttribute("levels", "1");
            
            ruleGetItem = ruleGetItem.apply();

            // A failed rule fetch is rethrown as a server exception carrying the error response,
            // so no task is created.
            if (ruleGetItem.isError())
            {
                throw new Aras.Server.Core.InnovatorServerException(ruleGetItem.dom);
            }

            var derivedRelationshipGeneratorRuleModel = new ConversionRule()
                {
                    Item = ruleGetItem
                };
            
            var manager = new InnovatorConversionManager(_innovator.getConnection());

            var result = manager.CreateConversionTask(derivedRelationshipGeneratorRuleModel, task =>
            {
                // For family "F" with departures "A" and "B", the fragment holds an Item of type
                // dr_RelationshipFamily with id "F" and departure_ids "A,B". Invariant formatting
                // keeps the text independent of the server culture.
                task.UserData = FormattableString.Invariant(
                    $"<AML>\r\n\t<Item type=\"dr_RelationshipFamily\" id=\"{context.RelationshipFamilyId}\">\r\n\t\t<departure_ids>{string.Join(",", context.DepartureIds)}</departure_ids>\r\n\t</Item>\r\n</AML>");
                // Single throws unless the task has exactly one ConversionTaskOnConvert handler.
                task.ConversionTaskEventHandlers.Single(handler => handler.EventType == ConversionTaskEventType.ConversionTaskOnConvert).UserData = ConversionTaskOnConvertMethodName;
            });

            // The caller reads the created task id from the context after Execute returns.
            context.CreatedConversionTaskId = result;
        }
    }
}
