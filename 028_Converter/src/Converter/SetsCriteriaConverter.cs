using System;
using System.Collections.Generic;
using System.Xml;
using Aras.Client.Controls;
using Aras.Net;

namespace Converter
{
    /// <summary>
    /// Collects one value per reduced rule of state 1 and turns them into template copies joined
    /// under OR.
    /// </summary>
    internal class SetsCriteriaConverter : IOnReduceDispatcher
    {
        List<string> criterias = new List<string>();

        public List<string> CriteriaList
        {
            get
            {
                return criterias;
            }
        }


        /// <summary>
        /// Clears stack.
        /// </summary>
        public void Clear()
        {
            criterias.Clear();
        }

        /// <summary>
        /// Performs join of tree elements to one xml element AML style.
        /// </summary>
        /// <param name="xmlTemplate">An XML template where the search is performed. </param>
        /// <returns>XML node representing complex search criteria.</returns>
        public XmlNode Parse(string xmlTemplate)
        {
            XmlDocument doc = XmlHelper.CreateXmlDocument();
            XmlHelper.LoadXml(doc, xmlTemplate);
            // The root element serves as the template for each value; it is cloned again per value
            // so that every value gets its own node.
            XmlNode xmlNodeTemplate = doc.DocumentElement.Clone();

            XmlElement xOROperationNode = (XmlElement)doc.CreateNode(XmlNodeType.Element, "OR", String.Empty);

            // Generate xml.
            foreach (string criteria in CriteriaList)
            {
                XmlElement node = (XmlElement)xmlNodeTemplate.Clone();
                node.InnerText = criteria;
                // A single value returns the bare template node with no OR wrapper. With no values
                // at all, an empty OR element is returned.
                if (CriteriaList.Count != 1)
                {
                    xOROperationNode.AppendChild(node);
                }
                else
                {
                    xOROperationNode = node;
                }             
            }
            return xOROperationNode;
        }

        /// <summary>
        /// This method that intercepts the methods of parser.
        /// </summary>
        /// <param name="rule">The rule for which to invoke the method.</param>
        public void DispatchReducedRule(Rule rule)
        {
            if (rule == null)
            {
                throw new ArgumentNullException("rule");
            }

            switch (rule.State)
            {
                // States 0 and 9 need no action; only state 1 carries a value.
                case 0:
                case 9:
                    break;

                case 1:
                    CriteriaList.Add(rule.Chain[0].Text);
                    break;

                default:
                    break;
            }
        }

    }
}
