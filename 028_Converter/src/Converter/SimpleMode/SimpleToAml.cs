using System;
using System.Collections.Generic;
using System.Xml;
using Aras.Client.Controls;
using Aras.Net;

namespace Converter.SimpleMode
{
    internal class SimpleToAml : IOnReduceDispatcher
    {
        Stack<Node> stack = new Stack<Node>();

        public Stack<Node> LogicExpressionStack
        {
            get
            {
                return stack;
            }
            
        }

        /// <summary>
        /// Clears stack.
        /// </summary>
        public void Clear()
        {
            stack.Clear();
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
            XmlNode xmlNodeTemplate = doc.DocumentElement.Clone();

            // A full parse leaves exactly one node on the stack; any other count means an
            // incomplete expression.
            if (stack.Count != 1)
            {
                return null;
            }
            DataNode root = stack.Pop() as DataNode;
            if (root == null)
            {
                return null;
            }

            root.SetXmlParameterRecursive(doc, xmlNodeTemplate);

            return (XmlNode)root.GetValue();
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
                // Binary rule: the right operand was pushed last, so it is popped first; Chain[1]
                // is the operator symbol.
                case 0:
                    DataNode expression = new DataNode(String.Empty);

                    Node rightArg = LogicExpressionStack.Pop();
                    OperationNode operation = new OperationNode(rule.Chain[1].Text);
                    Node leftArg = LogicExpressionStack.Pop();

                    expression.RightArgument = rightArg;
                    expression.Operator = operation;
                    expression.LeftArgument = leftArg;

                    LogicExpressionStack.Push(expression);
                    break;

                // Operand rule: Chain[0] is the leaf text.
                case 1:
                    Node operand = new DataNode(rule.Chain[0].Text);
                    LogicExpressionStack.Push(operand);
                    break;

                default:
                    break;
            }
        }

    }
}
