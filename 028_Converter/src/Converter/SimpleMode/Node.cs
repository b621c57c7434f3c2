/*
 * Models a simple-mode expression as a binary tree. A combined DataNode holds left and right
 * operands plus an OperationNode for | or &, while a DataNode without an operator is a leaf
 * holding one search term. SetXmlParameterRecursive first gives every DataNode the target document
 * and template element. GetValue on the root then produces XML: each leaf becomes a copy of the
 * template with the term as its text, and each combined node becomes an OR or AND element.
 */
using System;
using System.Xml;
using Aras.Client.Controls;

namespace Converter.SimpleMode
{
    /// <summary>
    /// Base node that holds the three links and returns null from GetValue; the subclasses override
    /// GetValue.
    /// </summary>
    internal class Node
    {
        private Node left_arg;
        private Node operation;
        private Node right_arg;

        public Node()
        {
        }

        public Node LeftArgument
        {
            get
            {
                return this.left_arg;
            }
            set
            {
                this.left_arg = value;
            }
        }

        public virtual object GetValue()
        {
            return null;
        }

        public Node Operator
        {
            get
            {
                return this.operation;
            }
            set
            {
                this.operation = value;
            }
        }

        public Node RightArgument
        {
            get
            {
                return this.right_arg;
            }
            set
            {
                this.right_arg = value;
            }
        }
    }

    internal class OperationNode : Node
    {
        Operation operation;
        /// <summary>
        /// Maps "|" to Or and "&amp;" to And. Any other text leaves the field at the enum's default
        /// value.
        /// </summary>
        public OperationNode(string operation)
        {
            switch (operation)
            {
                case "|":
                    this.operation = Operation.Or;
                    break;
                case "&":
                    this.operation = Operation.And;
                    break;
                default:
                    break;
            }
        }

        public override object GetValue()
        {
            return this.operation;
        }
    }

    internal class DataNode : Node
    {
        private string data;
        private XmlDocument _doc;
        private XmlNode _xmlNodeTemplate;

        /// <summary>
        /// Sets the saved xml parameters.
        /// </summary>
        /// <param name="doc">An XML document</param>
        /// <param name="xmlNodeTemplate">An XML node that stores a template</param>
        public void SetXmlParameterRecursive(XmlDocument doc, XmlNode xmlNodeTemplate)
        {
            // Must be called on the root before GetValue, because leaves clone _xmlNodeTemplate
            // and combined nodes create their elements in _doc.
            _doc = doc;
            _xmlNodeTemplate = xmlNodeTemplate;

            // The recursion follows only DataNode operands. The Operator link holds an
            // OperationNode, which needs no XML parameters.
            DataNode left = LeftArgument as DataNode;
            DataNode right = RightArgument as DataNode;

            if (left != null)
            {
                left.SetXmlParameterRecursive(doc, xmlNodeTemplate);
            }
            if (right != null)
            {
                right.SetXmlParameterRecursive(doc, xmlNodeTemplate);
            }
        }

        public DataNode(string data)
        {
            this.data = data;
        }

        /// <summary>
        /// Performs join of tree elements to one xml element AML style.
        /// </summary>
        /// <returns>XML node representing complex search criteria.</returns>
        public override object GetValue()
        {
            XmlNode res = null;
            XmlNode leftXmlResult = null;
            XmlNode rightXmlResult = null;

            // Operands are converted first, bottom-up, so this level receives finished XML
            // elements from below.
            if (LeftArgument != null)
            {
                leftXmlResult = LeftArgument.GetValue() as XmlNode;
            }
            if (RightArgument != null)
            {
                rightXmlResult = RightArgument.GetValue() as XmlNode;
            }

            // A node with an operator is combined, and one without is a leaf. The combined
            // branches read both operand results, so both links are expected to be set, as
            // SimpleToAml's rule 0 does.
            if (Operator != null)
            {
                switch ((Operation)Operator.GetValue())
                {
                    case Operation.Or:
                        res = _doc.CreateNode(XmlNodeType.Element, "OR", String.Empty);

                        // An operand that is already an OR contributes its children rather than
                        // itself. So (a|b)|c gives one OR with three children, while a&(b|c) gives
                        // an AND whose second child is the OR.
                        if (leftXmlResult.Name == "OR")
                        {
                            foreach (XmlNode node in leftXmlResult.ChildNodes)
                            {
                                // Copies are appended because the originals stay attached to the
                                // operand's element.
                                res.AppendChild(node.Clone());
                            }
                        }
                        else
                        {
                            res.AppendChild(leftXmlResult.Clone());
                        }

                        if (rightXmlResult.Name == "OR")
                        {
                            foreach (XmlNode node in rightXmlResult.ChildNodes)
                            {
                               res.AppendChild(node.Clone());
                            }
                        }
                        else
                        {
                            res.AppendChild(rightXmlResult.Clone());
                        }

                        return res;

                    case Operation.And:
                        res = _doc.CreateNode(XmlNodeType.Element, "AND", String.Empty);

                        if (leftXmlResult.Name == "AND")
                        {
                            foreach (XmlNode node in leftXmlResult.ChildNodes)
                            {
                                res.AppendChild(node.Clone());
                            }
                        }
                        else
                        {
                            res.AppendChild(leftXmlResult.Clone());
                        }

                        if (rightXmlResult.Name == "AND")
                        {
                            foreach (XmlNode node in rightXmlResult.ChildNodes)
                            {
                                res.AppendChild(node.Clone());
                            }
                        }
                        else
                        {
                            res.AppendChild(rightXmlResult.Clone());
                        }

                        return res;

                    default:
                        break;
                }
                // An operator value other than Or or And yields null.
                return null;
            }
            else
            {
                // A leaf becomes a copy of the template element, with its text replaced by the
                // search term.
                XmlNode conditionValue = _xmlNodeTemplate.Clone();
                conditionValue.InnerText = data;
                return conditionValue;
            }

        }
    }
}
