/*
 * Turns AML query text into rows of advanced search criteria by reacting to the grammar reductions
 * the parser reports. DispatchReducedRule builds a DataXmlNode tree on the xmlNodes stack. Opening
 * an element pushes it, attributes go onto the top node, and each closed element is popped and
 * attached to the node beneath it. OR groups are merged into one node, and NOT groups are folded
 * into their parent with inverted conditions. Each Item element is also recorded as it opens.
 * After the parse ends, Parse pops the remaining root, fills in node paths and emits one row per
 * child of each recorded Item.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Aras.Client.Controls;
using Converter.AdvancedMode;

namespace Converter.AmlMode
{
    internal class AmlToAdvanced : IOnReduceDispatcher
    {
        /// <summary>
        /// Holds a counter for each open element: state 1 pushes zero, and states 3 and 4 increment
        /// the top entry.
        /// </summary>
        Stack<int> inLastNode = new Stack<int>();
        /// <summary>
        /// Holds the elements still being built. When a closing rule is reduced, the top entry is
        /// that element and the entry beneath it is its parent.
        /// </summary>
        Stack<DataXmlNode> xmlNodes = new Stack<DataXmlNode>();
        /// <summary>
        /// Holds the Item elements in the order they were opened. Parse reads rows only from these.
        /// </summary>
        List<DataXmlNode> itemsList = new List<DataXmlNode>();
        private static string itemName = "Item";

        public void BuildXPath(DataXmlNode root)
        {
            foreach (DataXmlNode node in root.Childs)
            {
                // Walks from the nearest ancestor outward, so each name is put in front of the
                // ones already added.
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
                // Recursion gives every descendant a path, and each node is visited once, as a
                // child of its parent.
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

        private static void ByteStuffing(StringBuilder data)
        {
            // Backslashes are replaced before pipes. Otherwise the backslashes added for pipes
            // would be doubled again. For example, a|b becomes a\\|b, which keeps a literal pipe
            // apart from the OR separator.
            data.Replace(@"\", @"\\\\");
            data.Replace(@"|", @"\\|");
        }

        /// <summary>
        /// Merges an OR element's children into one node whose value joins their values with "|".
        /// For example, children name=a and name=b give name with value "a|b". The name comes from
        /// the last child, and attributes from all children are merged, with later values
        /// overwriting earlier ones.
        /// </summary>
        private static DataXmlNode ReduceOROperation(DataXmlNode node)
        {
            DataXmlNode result = new DataXmlNode(string.Empty, string.Empty);
            StringBuilder orResult = new StringBuilder();
            List<string> values = new List<string>();
            
            for (int i = 0; i < node.Childs.Count; i++)
            {
                result.Name = node.Childs[i].Name;
                // The path is reset to the bare name; BuildXPath later adds the ancestors in front
                // of it.
                result.XPath = result.Name;

                DataXmlNode child = node.Childs[i] as DataXmlNode;
                if (child != null)
                {
                   foreach (KeyValuePair<string, string> attr in child.Attributes)
                   {
                       result.Attributes[attr.Key] = attr.Value;
                   } 
                }
                    
                values.Add(node.Childs[i].Value);
                
            }

            orResult.Append(string.Join("|", values.ToArray()));

           result.Value = orResult.ToString();
           return result;
        }

        public IList<string[]> Parse()
        {
            // Needs a finished parse: only the root should remain on the stack, with the whole
            // tree attached to it.
            DataXmlNode root = xmlNodes.Pop();
            BuildXPath(root);
            IList<string[]> result = new List<string[]>();
            foreach (DataXmlNode criteriaItem in itemsList)
            {
                // Each direct child becomes one row of path, name, value and condition. Nested
                // elements become rows too, with their own value.
                foreach (DataXmlNode condition in criteriaItem.Childs)
                {
                    string propertyCondition;
                    // A child without a condition attribute leaves the fourth cell null, and
                    // Json.Serialize writes that as "".
                    condition.Attributes.TryGetValue("condition", out propertyCondition);
                    string[] row = new string[] {condition.XPath,
                                                condition.Name, 
                                                condition.Value,  
                                                propertyCondition }; 
                    result.Add(row);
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
                    inLastNode.Push(0);
                    DataXmlNode openedElement = new DataXmlNode(rule.Chain[0].Text, string.Empty);
                    openedElement.XPath = openedElement.Name;
                    // The comparison with "Item" is case-sensitive, unlike the OR and NOT checks,
                    // which upper-case the name first.
                    if (rule.Chain[0].Text == itemName)
                    {
                        itemsList.Add(openedElement);
                    }
                    
                    xmlNodes.Push(openedElement);
                    break;

                case 3:
                    int childCount = inLastNode.Pop();
                    childCount++;
                    inLastNode.Push(childCount);
                    break;

                case 4:
                    int firstChildCount = inLastNode.Pop();
                    firstChildCount++;
                    inLastNode.Push(firstChildCount);
                    break;

                case 5:
                    DataXmlNode attributeOwner = xmlNodes.Pop();
                    // Splits "key=value" on every '='. Only the first two pieces are used, and
                    // text with no '=' makes the attribute[1] index fail.
                    string[] attribute = rule.Chain[1].Text.Split("=".ToCharArray());
                    attributeOwner.Attributes.Add(attribute[0], attribute[1]);
                    xmlNodes.Push(attributeOwner);
                    break;

                case 6:
                    DataXmlNode firstAttributeOwner = xmlNodes.Pop();
                    string[] firstAttribute = rule.Chain[0].Text.Split("=".ToCharArray());
                    firstAttributeOwner.Attributes.Add(firstAttribute[0], firstAttribute[1]);
                    xmlNodes.Push(firstAttributeOwner);
                    break;

                case 8:
                    DataXmlNode valueElement = xmlNodes.Pop();
                    StringBuilder value = new StringBuilder(rule.Chain[2].Text);
                    // Escapes backslashes and pipes so that later OR joining stays unambiguous.
                    ByteStuffing(value);
                    valueElement.Value = value.ToString();
                    // With no element open, this node is the root and goes back on the stack for
                    // Parse.
                    if (xmlNodes.Count != 0)
                    {
                        DataXmlNode parent = xmlNodes.Pop();
                        valueElement.Parent = parent;
                        parent.Childs.Add(valueElement);
                        xmlNodes.Push(parent);
                    }
                    else
                    {
                        valueElement.Parent = null;
                        xmlNodes.Push(valueElement);
                    }
                    break;

                case 9:
                    DataXmlNode emptyElement = xmlNodes.Pop(); 
                    emptyElement.Value = string.Empty;
                    string operationType = emptyElement.Name.ToUpper(System.Globalization.CultureInfo.CurrentCulture);
                    // State 9 is an element without children, so an empty OR is dropped; an OR
                    // with children is reduced by state 11.
                    if (operationType == "OR")
                    {
                        break;
                    }
                    
                    if (xmlNodes.Count != 0)
                    {
                        DataXmlNode parent = xmlNodes.Pop();
                        emptyElement.Parent = parent;
                        parent.Childs.Add(emptyElement);
                        xmlNodes.Push(parent);
                    }
                    else
                    {
                        emptyElement.Parent = null;
                        xmlNodes.Push(emptyElement);
                    }
                    break;

                // Does the same as state 8: the text in the third chain slot becomes the value,
                // after escaping.
                case 10:
                    DataXmlNode blankElement = xmlNodes.Pop();
                    StringBuilder whitespace = new StringBuilder(rule.Chain[2].Text);
                    ByteStuffing(whitespace);
                    blankElement.Value = whitespace.ToString();
                    if (xmlNodes.Count != 0)
                    {
                        DataXmlNode parent = xmlNodes.Pop();
                        blankElement.Parent = parent;
                        parent.Childs.Add(blankElement);
                        xmlNodes.Push(parent);
                    }
                    else
                    {
                        blankElement.Parent = null;
                        xmlNodes.Push(blankElement);
                    }
                    break;
                    
                case 11:
                    // The element with child elements is on top, and its parent is beneath it.
                    DataXmlNode contentElement = xmlNodes.Pop();
                    if (xmlNodes.Count != 0)
                    {
                        DataXmlNode parent = xmlNodes.Pop();
                        contentElement.Parent = parent;
                        string type = contentElement.Name.ToUpper(System.Globalization.CultureInfo.CurrentCulture);
                        switch (type)
                        {
                            case "OR":
                                // The merged node replaces the OR element, which is not attached.
                                DataXmlNode nodeOR = ReduceOROperation(contentElement);
                                nodeOR.Parent = parent;
                                parent.Childs.Add(nodeOR);
                                break;
                                
                            case "NOT":
                                // Only leaf children are moved up to the parent. A child with its
                                // own children is dropped along with the NOT element.
                                foreach (DataXmlNode child in contentElement.Childs)
                                {
                                   if (child.Childs.Count == 0)
                                   {
                                       string cond;
                                       if (child.Attributes.TryGetValue("condition", out cond))
                                       {
                                           // Looks up the operation by its condition text, inverts
                                           // it with ~, and stores the name of the inverted
                                           // operation. A condition missing from the table makes
                                           // the lookup throw.
                                           Operation op = AdvancedModeCriteriaConverter.Operations[cond];
                                           cond = AdvancedModeCriteriaConverter.GetOperationName(~op);
                                       }
                                       
                                    // A leaf without a condition attribute gets a null condition
                                    // here.
                                    child.Attributes["condition"] = cond;
                                    child.Parent = parent;
                                    parent.Childs.Add(child);   
                                   } 
                                }
                                break;
                                
                            default:
                                contentElement.Parent = parent;
                                parent.Childs.Add(contentElement);
                                break;
                        }
                        xmlNodes.Push(parent);
                    }
                    else
                    {
                        xmlNodes.Push(contentElement);
                    }
                    break;

                default:
                    break;
            }
        }

    }
}
