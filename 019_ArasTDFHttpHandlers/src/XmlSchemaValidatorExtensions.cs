/*
 * Drives an XmlSchemaValidator with element events alone, without a reader, to ask which children
 * a schema allows at a position. Each query opens the context element, closes its attribute phase,
 * and replays the context's existing element children with their content skipped, so the validator
 * ends up at the wanted point of the parent's content model. GetExpectedParticles then lists what
 * may come next, or trial elements are opened and their validity is checked. The validator must
 * already be initialized for the context element, and each query leaves it inside that element.
 * The low-level wrappers catch validator exceptions and turn them into Invalid or false.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

namespace Aras.TDF.HttpHandlers
{
    internal static class XmlSchemaValidatorExtensions
    {
        /// <summary>
        /// childIndexInContextNode counts element children only, because text and other nodes are
        /// passed over. Elements 0 through that index are replayed. With children a, b, c and index
        /// 1, a and b are skipped, so the particles returned are those allowed after b.
        /// </summary>
        internal static XmlSchemaParticle[] GetAppendCandidates(this XmlSchemaValidator validator, XmlSchemaValidatorHelper validatorHelper, XmlNode contextNode, int childIndexInContextNode)
        {
            var contextElementName = validatorHelper.GetXmlQualifiedNameByNodeName(contextNode.Name);

            // The attribute phase has to be closed before the validator accepts child elements, so
            // every query opens the context and then ends its attributes in this order.
            StartElementValidation(validator, contextElementName);
            SkipAttibutesValidation(validator, null);
            var index = 0;
            foreach (XmlNode node in contextNode.ChildNodes)
            {
                var element = node as XmlElement;
                if (element != null)
                {
                    XmlQualifiedName elementName = validatorHelper.GetXmlQualifiedNameByNodeName(element.Name);
                    SkipElementValidation(validator, elementName);
                    if (index >= childIndexInContextNode)
                        break;
                    index++;
                }
            }
            
            // The result may be a lone xs:any wildcard rather than element declarations; callers
            // in XmlSchemaValidatorHelper expand that case.
            return validator.GetExpectedParticles();
        }

        /// <summary>
        /// Replays no children, so the particles returned are those allowed as the first child of
        /// the context element.
        /// </summary>
        internal static XmlSchemaParticle[] GetInsertCandidates(this XmlSchemaValidator validator, XmlSchemaValidatorHelper validatorHelper, XmlNode contextNode)
        {
            var contextElementName = validatorHelper.GetXmlQualifiedNameByNodeName(contextNode.Name);

            StartElementValidation(validator, contextElementName);
            SkipAttibutesValidation(validator, null);
            
            return validator.GetExpectedParticles();
        }

        /// <summary>
        /// Here the index counts all ChildNodes, including text, and non-elements are skipped. With
        /// children a, b and index 1, a is replayed, then the candidate is opened, then b is
        /// opened. Only element openings are checked and the context element is never closed, so a
        /// required child missing at the end does not make the result false.
        /// </summary>
        internal static bool TryCandidateAt(this XmlSchemaValidator validator, XmlSchemaValidatorHelper validatorHelper, XmlNode contextNode, int childIndexInContextNode, XmlQualifiedName candidateName)
        {
            var result = true;
            var contextNodeName = validatorHelper.GetXmlQualifiedNameByNodeName(contextNode.Name);

            StartElementValidation(validator, contextNodeName);
            SkipAttibutesValidation(validator, null);

            // Marks the whole test as failed when the opening is Invalid. Once result is false it
            // is never set back to true.
            Action<XmlQualifiedName> tryOneCandidate = elementName =>
            {
                var elementInfo = StartElementValidation(validator, elementName);
                if (elementInfo.Validity == XmlSchemaValidity.Invalid)
                {
                    result = false;
                    return;
                }
                SkipAttibutesValidation(validator, null);
                validator.SkipToEndElement(elementInfo);
            };

            var childCount = contextNode.ChildNodes.Count;
            Func<int, XmlQualifiedName> getQualifaiedName = index =>
            {
                XmlNode childNode = contextNode.ChildNodes[index];
                if (!(childNode is XmlElement))
                    return null;
                return validatorHelper.GetXmlQualifiedNameByNodeName(childNode.Name);
            };

            var i = 0;
            // Children before the position are replayed with their validity ignored.
            for (; i < childIndexInContextNode; i++) // first P elements
            {
                var qualifredName = getQualifaiedName(i);
                if (qualifredName != null)
                {
                    SkipElementValidation(validator, qualifredName);
                }
            }

            tryOneCandidate(candidateName);

            // i now equals the position, so the child that sat there and every later child are
            // opened after the candidate. A candidate that pushes them out of their allowed order
            // makes the result false.
            for (; i < childCount; i++) // secondary peaces
            {
                var qualifredName = getQualifaiedName(i);
                if (qualifredName != null)
                {
                    tryOneCandidate(qualifredName);
                }
            }
            
            return result;
        }

        /// <summary>
        /// Uses the same replay as TryCandidateAt, except that every name in candidates is opened
        /// in order at the position, so a whole run of nodes is tested as one insertion.
        /// </summary>
        internal static bool TryCandidatesAt(this XmlSchemaValidator validator, XmlSchemaValidatorHelper validatorHelper, XmlNode contextNode, int childIndexInContextNode, IEnumerable<XmlQualifiedName> candidates)
        {
            var result = true;
            var contextNodeName = validatorHelper.GetXmlQualifiedNameByNodeName(contextNode.Name);

            StartElementValidation(validator, contextNodeName);
            SkipAttibutesValidation(validator, null);

            Action<XmlQualifiedName> tryOneCandidate = elementName =>
            {
                var elementInfo = StartElementValidation(validator, elementName);
                if (elementInfo.Validity == XmlSchemaValidity.Invalid)
                {
                    result = false;
                    return;
                }
                SkipAttibutesValidation(validator, null);
                validator.SkipToEndElement(elementInfo);
            };

            var childCount = contextNode.ChildNodes.Count;
            Func<int, XmlQualifiedName> getQualifaiedName = index =>
                                                              {
                        XmlNode childNode = contextNode.ChildNodes[index];
                        if (!(childNode is XmlElement))
                            return null;
                        return validatorHelper.GetXmlQualifiedNameByNodeName(childNode.Name);
                            };

            var i = 0;
            for (; i < childIndexInContextNode; i++) // first P elements
            {
                var qualifredName = getQualifaiedName(i);
                if (qualifredName != null)
                {
                    SkipElementValidation(validator, qualifredName);
                }
            }

            // An empty sequence only re-checks the existing children from the position onward.
            foreach (var candidate in candidates)
                tryOneCandidate(candidate);

            for (; i < childCount; i++) // secondary peaces
            {
                var qualifredName = getQualifaiedName(i);
                if (qualifredName != null)
                {
                    tryOneCandidate(qualifredName);
                }
            }

            return result;
        }

        // XmlSchemaValidator.ValidateElement API is a string-based API which requires the caller to explicitly pass schema type information. 
        // It is designed to be called by schema unaware callers. 
        // Upon return, the XmlSchemaInfo parameter is populated with the schema information of the element being validated.
        // Current element name gets incorporated in the expected content model of its parent.
        internal static XmlSchemaInfo StartElementValidation(this XmlSchemaValidator validator, XmlQualifiedName nodeName)
        {
            var elementInfo = new XmlSchemaInfo();
            // Any exception from ValidateElement, such as one for an element that is not allowed
            // here, becomes an Invalid result instead of propagating.
            try
            {
                validator.ValidateElement(nodeName.Name, nodeName.Namespace, elementInfo);
            }
            catch (Exception)
            {
                elementInfo.Validity = XmlSchemaValidity.Invalid;
            }
            return elementInfo;
        }

        /// <summary>
        ///This method should be called by caller when content of the simple type is valid and complete. 
        ///This method is schema type aware and considers element definition when creating the schema info result. 
        /// </summary>
        internal static bool EndSimpleElementValidation(this XmlSchemaValidator validator, object value)
        {
            // Returns false when the end-element call throws or reports Invalid, and true
            // otherwise.
            var elementInfo = new XmlSchemaInfo();
            try
            {
                validator.ValidateEndElement(elementInfo, value);
            }
            catch (Exception)
            {
                return false;
            }
            if (elementInfo.Validity == XmlSchemaValidity.Invalid)
                return false;
            return true;
        }

        /// <summary>
        /// This method should be called by caller when content of the element that is of complex type is valid and complete. 
        /// </summary>
        internal static bool EndComplexElementValidation(this XmlSchemaValidator validator)
        {
            // Same rule as EndSimpleElementValidation, but no typed value is passed for the
            // element's content.
            var elementInfo = new XmlSchemaInfo();
            try
            {
                validator.ValidateEndElement(elementInfo);
            }
            catch (Exception)
            {
                return false;
            }
            if (elementInfo.Validity == XmlSchemaValidity.Invalid)
                return false;
            return true;
        }

        /// <summary>
        /// Replays an existing child with its validity result discarded and its content skipped, so
        /// an earlier child that breaks the schema does not stop the replay.
        /// </summary>
        internal static void SkipElementValidation(this XmlSchemaValidator validator, XmlQualifiedName nodeName)
        {
            validator.StartElementValidation(nodeName);
            validator.SkipAttibutesValidation(null);
            validator.SkipToEndElement(null);
        }

        /// <summary>
        /// Any exception from ending the attribute phase is swallowed. Every caller shown passes
        /// null, so no schema info comes back.
        /// </summary>
        internal static void SkipAttibutesValidation(this XmlSchemaValidator validator, XmlSchemaInfo info)
        {
            try
            {
                validator.ValidateEndOfAttributes(info);
            }
            catch (Exception)
            {
            }
        }
    }
}
