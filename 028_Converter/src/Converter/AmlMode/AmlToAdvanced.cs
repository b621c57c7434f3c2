using System;
using System.Collections.Generic;
using System.Text;
using Aras.Client.Controls;
using Converter.AdvancedMode;

namespace Converter.AmlMode
{
    /// <summary>
    /// Builds a DataXmlNode tree from parser reductions and turns each child of an Item element
    /// into a row: XPath, name, value, condition.
    /// </summary>
    internal class AmlToAdvanced : IOnReduceDispatcher
    {
        Stack<int> inLastNode = new Stack<int>();
        Stack<DataXmlNode> xmlNodes = new Stack<DataXmlNode>();
        List<DataXmlNode> itemsList = new List<DataXmlNode>();
        private static string itemName = "Item";

        public void BuildXPath(DataXmlNode root)
        {
            foreach (DataXmlNode node in root.Childs)
            {
                for (DataXmlNode tempNode = (DataXmlNode)node.Parent; tempNode != null; tempNode = (DataXmlNode)tempNode.Parent)
                {
                    string type;
                    tempNode.Attributes.TryGetValue("type", out type);
                    if (tempNode.Name == itemName && !String.IsNullOrEmpty(type))
                    {
                        node.XPath = node.XPath.Insert(0, tempNode.Name + "[@type='" + type + "']/");
                    }
                    else
                    {
                        node.XPath = node.XPath.Insert(0, tempNode.Name + "/");
                    }
                }
                BuildXPath(node);
            }
        }


        /// <summary>
        /// Clears stack.
        /// </summary>
        public void Clear()
        {
            inLastNode.Clear();
            xmlNodes.Clear();
            itemsList.Clear();
        }

        /// <summary>
        /// Escapes backslash and pipe so that values joined with | in ReduceOROperation stay
        /// separable. The backslash is replaced first so that the escapes added for pipes are not
        /// doubled again.
        /// </summary>
        private static void ByteStuffing(StringBuilder data)
        {
            data.Replace(@"\", @"\\\\");
            data.Replace(@"|", @"\\|");
        }

        /// <summary>
        /// Collapses OR children into one node that takes its name and the union of attributes from
        /// the children, where later children overwrite earlier ones; values are joined with |.
        /// Example: children a and b yield the value "a|b".
        /// </summary>
        private static DataXmlNode ReduceOROperation(DataXmlNode node)
        {
            DataXmlNode result = new DataXmlNode(string.Empty, string.Empty);
            StringBuilder orResult = new StringBuilder();
            List<string> strs = new List<string>();
            
            for (int i = 0; i < node.Childs.Count; i++)
            {
                result.Name = node.Childs[i].Name;
                result.XPath = result.Name;

                DataXmlNode item = node.Childs[i] as DataXmlNode;
                if (item != null)
                {
                   foreach (KeyValuePair<string, string> attr in item.Attributes)
                   {
                       string val = attr.Value;
                       result.Attributes[attr.Key] = val;
                   } 
                }
                    
                strs.Add(node.Childs[i].Value);
                
            }

            orResult.Append(string.Join("|", strs.ToArray()));

           result.Value = orResult.ToString();
           return result;
        }

        public IList<string[]> Parse()
        {
            // Assumes the parse left exactly one root on the stack.
            DataXmlNode node = xmlNodes.Pop();
            BuildXPath(node);
            IList<string[]> result = new List<string[]>();
            foreach (DataXmlNode criteriaItem in itemsList)
            {
                foreach (DataXmlNode condition in criteriaItem.Childs)
                {
                    string propertyCondition;
                    // A condition missing its condition attribute gives null in the fourth slot,
                    // which serializes as "".
                    condition.Attributes.TryGetValue("condition", out propertyCondition);
                    string[] res = new string[] {condition.XPath,
                                                condition.Name, 
                                                condition.Value,  
                                                propertyCondition }; 
                    result.Add(res);
                }

            }
            return result;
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
                case 1:
                    // Each opened element gets a child counter; states 3 and 4 increment the
                    // counter of the innermost open element.
                    inLastNode.Push(0);
                    DataXmlNode node = new DataXmlNode(rule.Chain[0].Text, string.Empty);
                    node.XPath = node.Name;
                    if (rule.Chain[0].Text == itemName)
                    {
                        itemsList.Add(node);
                    }
                    
                    xmlNodes.Push(node);
                    break;

                case 3:
                    int preCountEl1 = inLastNode.Pop();
                    preCountEl1++;
                    inLastNode.Push(preCountEl1);
                    break;

                case 4:
                    int preCountEl2 = inLastNode.Pop();
                    preCountEl2++;
                    inLastNode.Push(preCountEl2);
                    break;

                case 5:
                    DataXmlNode node1 = xmlNodes.Pop();
                    // Chain text has the form name=value; it splits on every '=', so only the part
                    // before the second '=' is kept as the value.
                    string[] attr1 = rule.Chain[1].Text.Split("=".ToCharArray());
                    // Add throws on a duplicate attribute name on the same element.
                    node1.Attributes.Add(attr1[0], attr1[1]);
                    xmlNodes.Push(node1);
                    break;

                case 6:
                    DataXmlNode node2 = xmlNodes.Pop();
                    string[] attr2 = rule.Chain[0].Text.Split("=".ToCharArray());
                    node2.Attributes.Add(attr2[0], attr2[1]);
                    xmlNodes.Push(node2);
                    break;

                case 8:
                    DataXmlNode node3 = xmlNodes.Pop();
                    StringBuilder text1 = new StringBuilder(rule.Chain[2].Text);
                    ByteStuffing(text1);
                    node3.Value = text1.ToString();
                    // Attaches to the parent that is still open. With none open, the node stays on
                    // the stack as the root.
                    if (xmlNodes.Count != 0)
                    {
                        DataXmlNode parent = xmlNodes.Pop();
                        node3.Parent = parent;
                        parent.Childs.Add(node3);
                        xmlNodes.Push(parent);
                    }
                    else
                    {
                        node3.Parent = null;
                        xmlNodes.Push(node3);
                    }
                    break;

                case 9:
                    DataXmlNode node4 = xmlNodes.Pop(); 
                    node4.Value = string.Empty;
                    string operationType = node4.Name.ToUpper(System.Globalization.CultureInfo.CurrentCulture);
                    // State 9 is an element without children, so an empty OR is dropped; an OR
                    // with children is reduced by state 11.
                    if (operationType == "OR")
                    {
                        break;
                    }
                    
                    if (xmlNodes.Count != 0)
                    {
                        DataXmlNode parent = xmlNodes.Pop();
                        node4.Parent = parent;
                        parent.Childs.Add(node4);
                        xmlNodes.Push(parent);
                    }
                    else
                    {
                        node4.Parent = null;
                        xmlNodes.Push(node4);
                    }
                    break;

                case 10:
                    DataXmlNode node6 = xmlNodes.Pop();
                    StringBuilder text2 = new StringBuilder(rule.Chain[2].Text);
                    ByteStuffing(text2);
                    node6.Value = text2.ToString();
                    if (xmlNodes.Count != 0)
                    {
                        DataXmlNode parent = xmlNodes.Pop();
                        node6.Parent = parent;
                        parent.Childs.Add(node6);
                        xmlNodes.Push(parent);
                    }
                    else
                    {
                        node6.Parent = null;
                        xmlNodes.Push(node6);
                    }
                    break;
                    
                case 11:
                    DataXmlNode node7 = xmlNodes.Pop();
                    if (xmlNodes.Count != 0)
                    {
                        DataXmlNode parent = xmlNodes.Pop();
                        node7.Parent = parent;
                        string type = node7.Name.ToUpper(System.Globalization.CultureInfo.CurrentCulture);
                        switch (type)
                        {
                            case "OR":
                                // Replaces the OR with one merged node under the parent.
                                DataXmlNode nodeOR = ReduceOROperation(node7);
                                nodeOR.Parent = parent;
                                parent.Childs.Add(nodeOR);
                                break;
                                
                            case "NOT":
                                // Only leaf children are lifted; children of NOT that have
                                // children are dropped.
                                foreach (DataXmlNode children in node7.Childs)
                                {
                                   if (children.Childs.Count == 0)
                                   {
                                       string cond;
                                       if (children.Attributes.TryGetValue("condition", out cond))
                                       {
                                           Operation op = AdvancedModeCriteriaConverter.Operations[cond];
                                           // The condition is negated with the bitwise complement
                                           // of its Operation; an unknown condition name throws
                                           // KeyNotFoundException.
                                           cond = AdvancedModeCriteriaConverter.GetOperationName(~op);
                                       }
                                       
                                    // A child without a condition gets a null entry stored.
                                    children.Attributes["condition"] = cond;
                                    children.Parent = parent;
                                    parent.Childs.Add(children);   
                                   } 
                                }
                                break;
                                
                            default:
                                node7.Parent = parent;
                                parent.Childs.Add(node7);
                                break;
                        }
                        xmlNodes.Push(parent);
                    }
                    else
                    {
                        xmlNodes.Push(node7);
                    }
                    break;

                default:
                    break;
            }
        }

    }
}
