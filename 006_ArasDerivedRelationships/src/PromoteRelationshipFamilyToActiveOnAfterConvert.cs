/*
 * Runs after a conversion and promotes to the Active state the item described in the conversion
 * task's user data. The incoming request item is wrapped as a ConversionTask. Its UserData is
 * loaded as AML into an IOM item, whose id and type drive the promote. The Administrators identity
 * is granted only for the duration of the promote. A promote that fails with
 * InnovatorServerException is traced rather than rethrown. The request is then echoed unchanged
 * into the output document.
 */
using Aras.ConversionFramework.Converter;
using Aras.ConversionFramework.Models;
using Aras.DerivedRelationships.BusinessLogic;
using Aras.IOM;
using Aras.Net;
using Aras.Server.Core;
using Aras.Server.Security;
using System;
using System.Diagnostics;
using System.Xml;

namespace Aras.DerivedRelationships
{
    internal sealed class PromoteRelationshipFamilyToActiveOnAfterConvert : IInternalMethod
    {
        private readonly Innovator _innovator;
        private readonly ILifecycle _lifecycle;
        private readonly ISecurityPermissions _permissions;
        private readonly IErrorLookup _errorLookup;

        public PromoteRelationshipFamilyToActiveOnAfterConvert(
            Innovator innovator,
            ISecurityPermissions permissions,
            ILifecycle lifecycle,
            IErrorLookup errorLookup)
        {
            _innovator = innovator;
            _lifecycle = lifecycle;
            _permissions = permissions;
            _errorLookup = errorLookup;
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            if (inDom == null)
            {
                throw new ArgumentNullException(nameof(inDom));
            }

            if (outDom == null)
            {
                throw new ArgumentNullException(nameof(outDom));
            }

            ConversionTask conversionTask = CreateConversionTask(inDom);
            Item generateDerivedRelationshipsCommand = ExtractUserDataAsItem(conversionTask);
            TryPromoteToActive(generateDerivedRelationshipsCommand);

            // Runs whether or not the promote succeeded, because the result of TryPromoteToActive
            // is ignored here.
            XmlHelper.LoadXml(outDom, inDom.OuterXml);
        }

        private Item ExtractUserDataAsItem(IConversionTask conversionTask)
        {
            string userData = conversionTask.UserData;

            Item item = _innovator.newItem();
            // UserData has to hold AML for the item to promote; TryPromoteToActive reads its id
            // and type back.
            item.loadAML(userData);
            return item;
        }

        private ConversionTask CreateConversionTask(XmlDocument inDom)
        {
            XmlElement requestItemNode = Soap.GetNotNullRequestItem(inDom, _errorLookup);
            Item requestItem = _innovator.newItem();
            requestItem.dom = inDom;
            requestItem.node = requestItemNode;
            var conversionTask = new ConversionTask
                                     {
                                         Item = requestItem
                                     };
            return conversionTask;
        }

        private bool TryPromoteToActive(Item generateRelationshipsItemCommand)
        {
            string id = generateRelationshipsItemCommand.getID();
            string type = generateRelationshipsItemCommand.getType();
            string stateLabel = RelationshipFamilyLifeCycleState.Active;
            var administratorIdentity = Identity.GetById(SysIdentities.Administrators);
            // Records whether GrantIdentity actually added the identity, so finally revokes only a
            // grant made by this call.
            bool permissionIdentityAdded = false;

            try
            {
                // There's not to check permissions for a promote operation, an user should't know permission request isn't succeeded.
                permissionIdentityAdded = _permissions.GrantIdentity(administratorIdentity);
                _lifecycle.PromoteItem(type, id, stateLabel, "Promoted automatically.");
            }
            catch (InnovatorServerException ex)
            {
                Trace.WriteLine(FormattableString.Invariant($"Auto promote to {stateLabel} has been failed. Exception: {ex}"));
                return false;
            }
            finally
            {
                if (permissionIdentityAdded)
                {
                    _permissions.RevokeIdentity(administratorIdentity);
                }
            }

            return true;
        }
    }
}
