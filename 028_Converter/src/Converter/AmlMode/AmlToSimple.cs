/*
 * Rebuilds an AML query as a tree of DataXmlNode objects while a grammar parser reports each
 * reduced rule, then flattens that tree into rows. DispatchReducedRule keeps the element under
 * construction on a stack. Opening tags push a node, attributes are added to the top node, and
 * closing rules pop it and attach it to its parent, collapsing OR and AND groups into combined
 * values along the way. Parse runs after the whole input is reduced: it takes the remaining root,
 * fills in full XPaths and returns one row per child of every Item element. Clear resets the state
 * between runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Aras.Client.Controls;
using System.Text;

namespace Converter.AmlMode
{
    internal class AmlToSimple : IOnReduceDispatcher
    {
        /// <summary>
        /// Both stacks are static, so they are shared by every instance and every run until Clear
        /// empties them.
        /// </summary>
        private static Stack<int> inLastNode = new Stack<int>();
        private static Stack<DataXmlNode> xmlNodes = new Stack<DataXmlNode>();
        private static string itemName = "Item";
        /// <summary>
        /// Per instance: every element named Item, in the order opened. Parse turns their direct
        /// children into rows.
        /// </summary>
        private List<DataXmlNode> itemsList = new List<DataXmlNode>();
        public void BuildXPath(DataXmlNode root)
        {
            foreach (DataXmlNode axmlNode in root.Childs)
            {
                for (DataXmlNode item = (DataXmlNode)axmlNode.Parent; item != null; item = (DataXmlNode)item.Parent)
                {
                    string value;
                    item.Attributes.TryGetValue("type", out value);
                    if (item.Name == itemName && (!string.IsNullOrEmpty(value)))
                    {
                        axmlNode.XPath = axmlNode.XPath.Insert(0, item.Name + "[@type='" + value + "']/");
                    }
                    else
                    {
                        axmlNode.XPath = axmlNode.XPath.Insert(0, item.Name + "/");
                    }
                }
                this.BuildXPath(axmlNode);
            }
        }

        /// <summary>
        /// Resets the shared static stacks as well as this instance's list; this is needed before
        /// new input, because the stacks outlive the instance.
        /// </summary>
        public void Clear()
        {
            AmlToSimple.inLastNode.Clear();
            AmlToSimple.xmlNodes.Clear();
            this.itemsList.Clear();
        }

        /// <summary>
        /// Backslashes are escaped before pipes, so the backslashes added for a pipe are not
        /// doubled again. Each backslash becomes four, and each pipe gets two backslashes in front.
        /// Pipes matter because ReduceOROperation joins alternatives with them.
        /// </summary>
        private static void ByteStuffing(StringBuilder data)
        {
            data.Replace("\\", @"\\\\");
            data.Replace("|", "\\" + @"\|");
        }
        
        /// <summary>
        /// Turns an AND element into replacement nodes for its parent. Exactly two children with ge
        /// and le, in either order, collapse into one range node valued low...high with no
        /// condition; for example, ge 5 and le 10 give 5...10.
        /// </summary>
        private static List<DataXmlNode> ReduceANDOperation(DataXmlNode node)
        {
            Dictionary<string, DataXmlNode> dictionary = new Dictionary<string, DataXmlNode>();
            if (node.Childs.Count == 2)
            {
                DataXmlNode node1 = node.Childs[0] as DataXmlNode;
                DataXmlNode node2 = node.Childs[1] as DataXmlNode;
                string str;
                node1.Attributes.TryGetValue("condition", out str);
                string str1;
                node2.Attributes.TryGetValue("condition", out str1);
                if (str == "ge" && str1 == "le" || str == "le" && str1 == "ge")
                {
                    // Swaps the children so that node1 is always the ge bound.
                    if (str == "le")
                    {
                        node1 = node.Childs[1] as DataXmlNode;
                        node2 = node.Childs[0] as DataXmlNode;
                    }
                    List<DataXmlNode> nodes = new List<DataXmlNode>();
                    DataXmlNode dataXmlNode = new DataXmlNode(node1.Name, node1.Value + "..." + node2.Value)
                                                  {XPath = node1.Name};
                    nodes.Add(dataXmlNode);
                    return nodes;
                }
            }
            // Otherwise, children are grouped by name and condition, and values sharing a key are
            // joined with &. For example, two name children with eq and values a and b become one
            // node valued a&b.
            foreach (DataXmlNode childNode in node.Childs)
            {
                string str2;
                childNode.Attributes.TryGetValue("condition", out str2);
                // The key is name;condition, such as name;eq, or just name; when the child has no
                // condition.
                string str3 = string.Concat(childNode.Name, ";", string.IsNullOrEmpty(str2) ? string.Empty : str2);
                DataXmlNode value;
                if (dictionary.TryGetValue(str3, out value))
                {
                    value.Value = string.Format(CultureInfo.CurrentCulture, "{0}&{1}", value.Value, childNode.Value);
                }
                else
                {
                    DataXmlNode dataXmlNode1 = new DataXmlNode(string.Empty, string.Empty)
                                                   {XPath = childNode.Name, Name = childNode.Name};
                    // A child without a condition stores null here, and Parse then gives it no
                    // comparison prefix.
                    dataXmlNode1.Attributes["condition"] = str2;
                    dataXmlNode1.Value = childNode.Value;
                    dictionary.Add(str3, dataXmlNode1);
                }
            }
            List<DataXmlNode> nodes1 = new List<DataXmlNode>();
            using (Dictionary<string, DataXmlNode>.Enumerator enumerator = dictionary.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    DataXmlNode value = enumerator.Current.Value;
                    // Relies on case 11 having set node.Parent before the call. Groups under
                    // anything but an Item are wrapped in parentheses.
                    if (node.Parent.Name != AmlToSimple.itemName)
                    {
                        value.Value = string.Format(CultureInfo.CurrentCulture, "({0})", value.Value);
                    }
                    nodes1.Add(value);
                }
            }
            return nodes1;
        }
        
        /// <summary>
        /// Collapses an OR element into one node. Its value joins every child's value with |, each
        /// prefixed by its comparison symbol for gt, lt, ge or le; for example, gt 5 and lt 2 give
        /// &gt;5|&lt;2. Parentheses are added when the parent, set by case 11, is not an Item.
        /// </summary>
        private static DataXmlNode ReduceOROperation(DataXmlNode node)
        {
            DataXmlNode dataXmlNode = new DataXmlNode(string.Empty, string.Empty);
            StringBuilder stringBuilder = new StringBuilder();
            List<string> strs = new List<string>();
            if (node.Parent.Name != AmlToSimple.itemName)
            {
                stringBuilder.Append("(");
            }
            for (int i = 0; i < node.Childs.Count; i++)
            {
                string value = node.Childs[i].Value;
                // Name and XPath are overwritten on each pass, so the result takes the last
                // child's name.
                dataXmlNode.Name = node.Childs[i].Name;
                dataXmlNode.XPath = dataXmlNode.Name;
                DataXmlNode childNode = node.Childs[i] as DataXmlNode;
                if (childNode != null)
                {
                    using (Dictionary<string, string>.Enumerator enumerator = childNode.Attributes.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            KeyValuePair<string, string> current = enumerator.Current;
                            string aCondition = current.Value;
                            if (current.Key == "condition")
                            {
                                // Comparison conditions are folded into the value instead of being
                                // copied as attributes, so Parse does not prefix them a second
                                // time. Any other condition is copied, with later children
                                // overwriting earlier ones.
                                switch (aCondition)
                                {
                                    case "gt":
                                        {
                                            value = ">" + value;
                                            break;
                                        }
                                    case "lt":
                                        {
                                            value = "<" + value;
                                            break;
                                        }
                                    case "ge":
                                        {
                                            value = ">=" + value;
                                            break;
                                        }
                                    case "le":
                                        {
                                            value = "<=" + value;
                                            break;
                                        }
                                    default:
                                        {
                                            dataXmlNode.Attributes[current.Key] = aCondition;
                                            break;
                                        }
                                }
                            }
                            else
                            {
                                dataXmlNode.Attributes[current.Key] = aCondition;
                            }
                        }
                    }
                }
                strs.Add(value);
            }
            stringBuilder.Append(string.Join("|", strs.ToArray()));
            if (node.Parent.Name != AmlToSimple.itemName)
            {
                stringBuilder.Append(")");
            }
            dataXmlNode.Value = stringBuilder.ToString();
            return dataXmlNode;
        }
        
        public IList<string[]> Parse()
        {
            DataXmlNode dataXmlNode = AmlToSimple.xmlNodes.Pop();
            this.BuildXPath(dataXmlNode);
            IList<string[]> strArrays = new List<string[]>();
            foreach (DataXmlNode item in this.itemsList)
            {
                foreach (DataXmlNode childNode in item.Childs)
                {
                    string str;
                    childNode.Attributes.TryGetValue("condition", out str);
                    string value = childNode.Value;
                    // Other conditions, such as eq or like, and a missing condition leave the
                    // value unchanged.
                    switch (str)
                    {
                        case "gt":
                            {
                                value = ">" + value;
                                break;
                            }
                        case "lt":
                            {
                                value = "<" + value;
                                break;
                            }
                        case "ge":
                            {
                                value = ">=" + value;
                                break;
                            }
                        case "le":
                            {
                                value = "<=" + value;
                                break;
                            }
                    }
                    string[] strArrays1 = new string[] { childNode.XPath, childNode.Name, value, str };
                    strArrays.Add(strArrays1);
                }
            }
            return strArrays;
        }
        
        /// <summary>
        /// Called once per reduced grammar rule; rule.State picks the action and rule.Chain
        /// supplies its texts. States 2 and 7, and any unlisted state, do nothing. A null rule
        /// throws ArgumentNullException.
        /// </summary>
        public void DispatchReducedRule(Rule rule)
        {
            if (rule == null)
            {
                throw new ArgumentNullException("rule");
            }
            int state = rule.State;
            switch (state)
            {
                // Opening tag: starts a zero count for this element and pushes a new node named by
                // the tag, whose XPath begins as its own name. Item nodes are also recorded for
                // Parse.
                case 1:
                    {
                        AmlToSimple.inLastNode.Push(0);
                        DataXmlNode dataXmlNode = new DataXmlNode(rule.Chain[0].Text, string.Empty);
                        dataXmlNode.XPath = dataXmlNode.Name;
                        if (rule.Chain[0].Text == AmlToSimple.itemName)
                        {
                            this.itemsList.Add(dataXmlNode);
                        }
                        AmlToSimple.xmlNodes.Push(dataXmlNode);
                        return;
                    }
                case 2:
                    {
                        return;
                    }
                case 3:
                    {
                        // States 3 and 4 add one to the count on top of inLastNode, which was
                        // pushed by the most recent opening tag.
                        int num = AmlToSimple.inLastNode.Pop();
                        num++;
                        AmlToSimple.inLastNode.Push(num);
                        return;
                    }
                case 4:
                    {
                        int num1 = AmlToSimple.inLastNode.Pop();
                        num1++;
                        AmlToSimple.inLastNode.Push(num1);
                        return;
                    }
                case 5:
                    {
                        DataXmlNode dataXmlNode1 = AmlToSimple.xmlNodes.Pop();
                        // Attribute text arrives as name=value, and only the first two split
                        // pieces are used, so condition=a=b stores a under condition. A repeated
                        // attribute name makes Add throw.
                        string[] strArrays = rule.Chain[1].Text.Split("=".ToCharArray());
                        dataXmlNode1.Attributes.Add(strArrays[0], strArrays[1]);
                        AmlToSimple.xmlNodes.Push(dataXmlNode1);
                        return;
                    }
                case 6:
                    {
                        DataXmlNode dataXmlNode2 = AmlToSimple.xmlNodes.Pop();
                        // Same as state 5, except that the attribute text is the rule's first
                        // chain element.
                        string[] strArrays1 = rule.Chain[0].Text.Split("=".ToCharArray());
                        dataXmlNode2.Attributes.Add(strArrays1[0], strArrays1[1]);
                        AmlToSimple.xmlNodes.Push(dataXmlNode2);
                        return;
                    }
                case 7:
                    {
                        return;
                    }
                case 8:
                    {
                        // Element closed with a text value: the value from the third chain element
                        // is escaped and set on the popped node. The node is then attached to the
                        // node below it, or pushed back alone as the root when nothing lies below.
                        DataXmlNode dataXmlNode3 = AmlToSimple.xmlNodes.Pop();
                        StringBuilder stringBuilder = new StringBuilder(rule.Chain[2].Text);
                        AmlToSimple.ByteStuffing(stringBuilder);
                        dataXmlNode3.Value = stringBuilder.ToString();
                        if (AmlToSimple.xmlNodes.Count == 0)
                        {
                            dataXmlNode3.Parent = null;
                            AmlToSimple.xmlNodes.Push(dataXmlNode3);
                            return;
                        }
                        DataXmlNode item = AmlToSimple.xmlNodes.Pop();
                        dataXmlNode3.Parent = item;
                        item.Childs.Add(dataXmlNode3);
                        AmlToSimple.xmlNodes.Push(item);
                        return;
                    }
                // Element closed without a value: it gets an empty value and is attached to its
                // parent, as in state 8.
                case 9:
                    {
                        DataXmlNode item1 = AmlToSimple.xmlNodes.Pop();
                        item1.Value = string.Empty;
                        string str = item1.Name.ToUpper(CultureInfo.CurrentCulture);
                        // An OR or AND element ending here is popped and not pushed back, so it
                        // drops out of the tree.
                        if ((str == "OR" ? false : str != "AND"))
                        {
                            if (AmlToSimple.xmlNodes.Count == 0)
                            {
                                item1.Parent = null;
                                AmlToSimple.xmlNodes.Push(item1);
                                return;
                            }
                            DataXmlNode dataXmlNode4 = AmlToSimple.xmlNodes.Pop();
                            item1.Parent = dataXmlNode4;
                            dataXmlNode4.Childs.Add(item1);
                            AmlToSimple.xmlNodes.Push(dataXmlNode4);
                            return;
                        }
                        return;
                    }
                case 10:
                    {
                        // Same as state 8; both take the value from the third chain element.
                        DataXmlNode dataXmlNode5 = AmlToSimple.xmlNodes.Pop();
                        StringBuilder stringBuilder1 = new StringBuilder(rule.Chain[2].Text);
                        AmlToSimple.ByteStuffing(stringBuilder1);
                        dataXmlNode5.Value = stringBuilder1.ToString();
                        if (AmlToSimple.xmlNodes.Count == 0)
                        {
                            dataXmlNode5.Parent = null;
                            AmlToSimple.xmlNodes.Push(dataXmlNode5);
                            return;
                        }
                        DataXmlNode item2 = AmlToSimple.xmlNodes.Pop();
                        dataXmlNode5.Parent = item2;
                        item2.Childs.Add(dataXmlNode5);
                        AmlToSimple.xmlNodes.Push(item2);
                        return;
                    }
                // Element closed after child elements: a lone node stays as the root. Otherwise
                // its parent is set first, because the OR and AND reducers read it. OR and AND are
                // then replaced by their reduced node or nodes, while any other element is
                // attached as it is.
                case 11:
                    {
                        DataXmlNode dataXmlNode6 = AmlToSimple.xmlNodes.Pop();
                        if (AmlToSimple.xmlNodes.Count == 0)
                        {
                            AmlToSimple.xmlNodes.Push(dataXmlNode6);
                            return;
                        }
                        DataXmlNode item3 = AmlToSimple.xmlNodes.Pop();
                        dataXmlNode6.Parent = item3;
                        string str1 = dataXmlNode6.Name.ToUpper(CultureInfo.CurrentCulture);
                        switch (str1)
                        {
                            case "OR":
                                {
                                    DataXmlNode dataXmlNode7 = AmlToSimple.ReduceOROperation(dataXmlNode6);
                                    dataXmlNode7.Parent = item3;
                                    item3.Childs.Add(dataXmlNode7);
                                    break;
                                }
                            case "AND":
                                {
                                    List<DataXmlNode> dataXmlNodes = AmlToSimple.ReduceANDOperation(dataXmlNode6);
                                    foreach (DataXmlNode dataXmlNode8 in dataXmlNodes)
                                    {
                                        dataXmlNode8.Parent = item3;
                                        item3.Childs.Add(dataXmlNode8);
                                    }
                                    break;
                                }
                            default:
                                {
                                    dataXmlNode6.Parent = item3;
                                    item3.Childs.Add(dataXmlNode6);
                                    break;
                                }
                        }
                        AmlToSimple.xmlNodes.Push(item3);
                        return;
                    }
                default:
                    {
                        return;
                    }
            }
        }
    }
}
