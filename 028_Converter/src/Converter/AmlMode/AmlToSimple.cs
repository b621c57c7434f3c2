/*
 * Builds a tree of DataXmlNode objects from the reduced rules of an AML parse and flattens the
 * conditions under each Item into rows. The syntax analyzer calls DispatchReducedRule for each
 * reduction. Open elements sit on a static stack, and each finished element is attached to the one
 * below it; nested OR and AND elements are folded into combined values for their parent.
 * Afterwards Parse pops the root, fills in XPaths and returns one row per child of each Item. The
 * stacks are static and shared by all instances, while the Item list belongs to each instance;
 * Clear resets both before a new run.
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
        /// Holds one counter for each opened element, and states 3 and 4 increment the top counter.
        /// Being static, it is shared by all instances and kept until Clear.
        /// </summary>
        private static Stack<int> inLastNode = new Stack<int>();
        /// <summary>
        /// Elements still being built; the top is the current element. Being static, it is shared
        /// across instances.
        /// </summary>
        private static Stack<DataXmlNode> xmlNodes = new Stack<DataXmlNode>();
        private static string itemName = "Item";
        /// <summary>
        /// Every Item element opened during the parse, in opening order and including nested ones;
        /// Parse emits rows for the direct children of each.
        /// </summary>
        private List<DataXmlNode> itemsList = new List<DataXmlNode>();
        public void BuildXPath(DataXmlNode root)
        {
            foreach (DataXmlNode childNode in root.Childs)
            {
                // Walks ancestors nearest-first and inserts each at the front, so the finished
                // path reads from the root down.
                for (DataXmlNode ancestor = (DataXmlNode)childNode.Parent; ancestor != null; ancestor = (DataXmlNode)ancestor.Parent)
                {
                    string itemType;
                    ancestor.Attributes.TryGetValue("type", out itemType);
                    if (ancestor.Name == itemName && (!string.IsNullOrEmpty(itemType)))
                    {
                        childNode.XPath = childNode.XPath.Insert(0, ancestor.Name + "[@type='" + itemType + "']/");
                    }
                    else
                    {
                        childNode.XPath = childNode.XPath.Insert(0, ancestor.Name + "/");
                    }
                }
                this.BuildXPath(childNode);
            }
        }

        /// <summary>
        /// Without this, nodes and counters left by an earlier or failed parse would stay on the
        /// static stacks and be popped by the next run.
        /// </summary>
        public void Clear()
        {
            AmlToSimple.inLastNode.Clear();
            AmlToSimple.xmlNodes.Clear();
            this.itemsList.Clear();
        }

        /// <summary>
        /// Doubles every backslash (one becomes four characters) and puts two backslashes before
        /// every '|', so a|b becomes a\\|b. Backslashes are replaced first; in the other order, the
        /// backslashes just added before each '|' would be doubled too.
        /// </summary>
        private static void ByteStuffing(StringBuilder data)
        {
            data.Replace("\\", @"\\\\");
            data.Replace("|", "\\" + @"\|");
        }
        
        /// <summary>
        /// Folds an AND element's children into nodes for its parent. Exactly two children with
        /// conditions ge and le, in either order, become one range node valued low...high with no
        /// condition; for example, ge 5 and le 10 give 5...10. Otherwise, children with the same
        /// name and condition merge, joining values with '&amp;': two eq children named state with
        /// values a and b give a&amp;b. Under a parent other than Item, each merged value is
        /// wrapped, giving (a&amp;b). node.Parent must already be set, as state 11 does.
        /// </summary>
        private static List<DataXmlNode> ReduceANDOperation(DataXmlNode node)
        {
            Dictionary<string, DataXmlNode> mergedByKey = new Dictionary<string, DataXmlNode>();
            if (node.Childs.Count == 2)
            {
                DataXmlNode firstChild = node.Childs[0] as DataXmlNode;
                DataXmlNode secondChild = node.Childs[1] as DataXmlNode;
                string firstCondition;
                firstChild.Attributes.TryGetValue("condition", out firstCondition);
                string secondCondition;
                secondChild.Attributes.TryGetValue("condition", out secondCondition);
                if (firstCondition == "ge" && secondCondition == "le" || firstCondition == "le" && secondCondition == "ge")
                {
                    // Swap so that firstChild is the ge bound and its value comes first in the
                    // range.
                    if (firstCondition == "le")
                    {
                        firstChild = node.Childs[1] as DataXmlNode;
                        secondChild = node.Childs[0] as DataXmlNode;
                    }
                    List<DataXmlNode> rangeNodes = new List<DataXmlNode>();
                    DataXmlNode rangeNode = new DataXmlNode(firstChild.Name, firstChild.Value + "..." + secondChild.Value)
                                                  {XPath = firstChild.Name};
                    rangeNodes.Add(rangeNode);
                    return rangeNodes;
                }
            }
            foreach (DataXmlNode childNode in node.Childs)
            {
                string condition;
                childNode.Attributes.TryGetValue("condition", out condition);
                // The key joins name and condition with ';'. A missing condition gives an empty
                // part, so a child without a condition and one with an empty condition share a
                // key.
                string key = string.Concat(childNode.Name, ";", string.IsNullOrEmpty(condition) ? string.Empty : condition);
                DataXmlNode merged;
                if (mergedByKey.TryGetValue(key, out merged))
                {
                    merged.Value = string.Format(CultureInfo.CurrentCulture, "{0}&{1}", merged.Value, childNode.Value);
                }
                else
                {
                    // A new node is built instead of the child being reused; its XPath starts as
                    // the bare name for BuildXPath to extend.
                    DataXmlNode mergedNode = new DataXmlNode(string.Empty, string.Empty)
                                                   {XPath = childNode.Name, Name = childNode.Name};
                    mergedNode.Attributes["condition"] = condition;
                    mergedNode.Value = childNode.Value;
                    mergedByKey.Add(key, mergedNode);
                }
            }
            List<DataXmlNode> mergedNodes = new List<DataXmlNode>();
            using (Dictionary<string, DataXmlNode>.Enumerator enumerator = mergedByKey.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    DataXmlNode merged = enumerator.Current.Value;
                    if (node.Parent.Name != AmlToSimple.itemName)
                    {
                        merged.Value = string.Format(CultureInfo.CurrentCulture, "({0})", merged.Value);
                    }
                    mergedNodes.Add(merged);
                }
            }
            return mergedNodes;
        }
        
        /// <summary>
        /// Folds all children of an OR element into one node whose value joins their values with
        /// '|'. Each value gets the prefix &gt;, &lt;, &gt;= or &lt;= when its condition is gt, lt,
        /// ge or le, and the whole value is wrapped in parentheses unless the OR's parent is Item.
        /// For example, children price gt 5 and price lt 2 under an AND give (&gt;5|&lt;2). The
        /// node takes the last child's name. Other attributes and other conditions are copied, with
        /// later children overwriting earlier ones. The four comparison conditions are never
        /// copied, so Parse does not add a prefix a second time.
        /// </summary>
        private static DataXmlNode ReduceOROperation(DataXmlNode node)
        {
            DataXmlNode folded = new DataXmlNode(string.Empty, string.Empty);
            StringBuilder stringBuilder = new StringBuilder();
            List<string> alternatives = new List<string>();
            if (node.Parent.Name != AmlToSimple.itemName)
            {
                stringBuilder.Append("(");
            }
            for (int i = 0; i < node.Childs.Count; i++)
            {
                string value = node.Childs[i].Value;
                folded.Name = node.Childs[i].Name;
                folded.XPath = folded.Name;
                // A child that is not a DataXmlNode adds its bare value with no prefix and no
                // attributes.
                DataXmlNode childNode = node.Childs[i] as DataXmlNode;
                if (childNode != null)
                {
                    using (Dictionary<string, string>.Enumerator enumerator = childNode.Attributes.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            KeyValuePair<string, string> attribute = enumerator.Current;
                            string aCondition = attribute.Value;
                            if (attribute.Key == "condition")
                            {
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
                                            folded.Attributes[attribute.Key] = aCondition;
                                            break;
                                        }
                                }
                            }
                            else
                            {
                                folded.Attributes[attribute.Key] = aCondition;
                            }
                        }
                    }
                }
                alternatives.Add(value);
            }
            // Values were byte-stuffed in states 8 and 10, so a literal '|' from the data appears
            // escaped, while the '|' joining alternatives is bare.
            stringBuilder.Append(string.Join("|", alternatives.ToArray()));
            if (node.Parent.Name != AmlToSimple.itemName)
            {
                stringBuilder.Append(")");
            }
            folded.Value = stringBuilder.ToString();
            return folded;
        }
        
        /// <summary>
        /// Pops the finished root, so the dispatch must have left it on the shared stack; an empty
        /// stack throws InvalidOperationException. Each row holds the XPath, name, value and
        /// condition of one direct child of an Item. gt, lt, ge and le add a comparison prefix: a
        /// child cost with condition ge and value 10 gives &gt;=10 and ge. Other conditions leave
        /// the value unchanged, and a child with no condition gets null in the fourth entry.
        /// </summary>
        public IList<string[]> Parse()
        {
            DataXmlNode root = AmlToSimple.xmlNodes.Pop();
            this.BuildXPath(root);
            IList<string[]> rows = new List<string[]>();
            foreach (DataXmlNode item in this.itemsList)
            {
                foreach (DataXmlNode childNode in item.Childs)
                {
                    string condition;
                    childNode.Attributes.TryGetValue("condition", out condition);
                    string value = childNode.Value;
                    switch (condition)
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
                    rows.Add(new string[] { childNode.XPath, childNode.Name, value, condition });
                }
            }
            return rows;
        }
        
        /// <summary>
        /// Called once for each reduced grammar rule: rule.State selects the action and rule.Chain
        /// holds the matched tokens. An opening pushes a new element, and attributes and text go
        /// onto the top element. An ending pops the element and attaches it to the one below, or
        /// leaves it as the root when nothing is below. A null rule throws ArgumentNullException,
        /// and states 2 and 7, like unknown states, do nothing.
        /// </summary>
        public void DispatchReducedRule(Rule rule)
        {
            if (rule == null)
            {
                throw new ArgumentNullException("rule");
            }
            switch (rule.State)
            {
                case 1:
                    {
                        AmlToSimple.inLastNode.Push(0);
                        // The first token's text names the element. Items are also recorded in
                        // itemsList, so Parse finds them at any depth.
                        DataXmlNode element = new DataXmlNode(rule.Chain[0].Text, string.Empty);
                        element.XPath = element.Name;
                        if (rule.Chain[0].Text == AmlToSimple.itemName)
                        {
                            this.itemsList.Add(element);
                        }
                        AmlToSimple.xmlNodes.Push(element);
                        return;
                    }
                case 2:
                    {
                        return;
                    }
                case 3:
                    {
                        // Increment the counter for the current element in place.
                        int count = AmlToSimple.inLastNode.Pop();
                        count++;
                        AmlToSimple.inLastNode.Push(count);
                        return;
                    }
                case 4:
                    {
                        int count = AmlToSimple.inLastNode.Pop();
                        count++;
                        AmlToSimple.inLastNode.Push(count);
                        return;
                    }
                case 5:
                    {
                        DataXmlNode element = AmlToSimple.xmlNodes.Pop();
                        // The attribute token's text is name=value, split on '='. A value that
                        // contains '=' keeps only the text before its next '='. A repeated
                        // attribute name makes Dictionary.Add throw ArgumentException.
                        string[] nameAndValue = rule.Chain[1].Text.Split("=".ToCharArray());
                        element.Attributes.Add(nameAndValue[0], nameAndValue[1]);
                        AmlToSimple.xmlNodes.Push(element);
                        return;
                    }
                case 6:
                    {
                        DataXmlNode element = AmlToSimple.xmlNodes.Pop();
                        // Same as state 5, but the attribute token is the first in the chain.
                        string[] nameAndValue = rule.Chain[0].Text.Split("=".ToCharArray());
                        element.Attributes.Add(nameAndValue[0], nameAndValue[1]);
                        AmlToSimple.xmlNodes.Push(element);
                        return;
                    }
                case 7:
                    {
                        return;
                    }
                case 8:
                    {
                        DataXmlNode element = AmlToSimple.xmlNodes.Pop();
                        // Element with text in the third token. The text is byte-stuffed, then the
                        // element is attached to its parent or, with nothing below it, kept as the
                        // root.
                        StringBuilder value = new StringBuilder(rule.Chain[2].Text);
                        AmlToSimple.ByteStuffing(value);
                        element.Value = value.ToString();
                        if (AmlToSimple.xmlNodes.Count == 0)
                        {
                            element.Parent = null;
                            AmlToSimple.xmlNodes.Push(element);
                            return;
                        }
                        DataXmlNode parent = AmlToSimple.xmlNodes.Pop();
                        element.Parent = parent;
                        parent.Childs.Add(element);
                        AmlToSimple.xmlNodes.Push(parent);
                        return;
                    }
                case 9:
                    {
                        DataXmlNode element = AmlToSimple.xmlNodes.Pop();
                        element.Value = string.Empty;
                        string upperName = element.Name.ToUpper(CultureInfo.CurrentCulture);
                        // True for any name other than OR and AND. An empty OR or AND is popped
                        // and neither attached nor pushed back, so it leaves nothing in the tree.
                        if ((upperName == "OR" ? false : upperName != "AND"))
                        {
                            if (AmlToSimple.xmlNodes.Count == 0)
                            {
                                element.Parent = null;
                                AmlToSimple.xmlNodes.Push(element);
                                return;
                            }
                            DataXmlNode parent = AmlToSimple.xmlNodes.Pop();
                            element.Parent = parent;
                            parent.Childs.Add(element);
                            AmlToSimple.xmlNodes.Push(parent);
                            return;
                        }
                        return;
                    }
                case 10:
                    {
                        DataXmlNode element = AmlToSimple.xmlNodes.Pop();
                        // Same handling as state 8.
                        StringBuilder value = new StringBuilder(rule.Chain[2].Text);
                        AmlToSimple.ByteStuffing(value);
                        element.Value = value.ToString();
                        if (AmlToSimple.xmlNodes.Count == 0)
                        {
                            element.Parent = null;
                            AmlToSimple.xmlNodes.Push(element);
                            return;
                        }
                        DataXmlNode parent = AmlToSimple.xmlNodes.Pop();
                        element.Parent = parent;
                        parent.Childs.Add(element);
                        AmlToSimple.xmlNodes.Push(parent);
                        return;
                    }
                case 11:
                    {
                        // End of an element with children. It is attached to the element below,
                        // with OR and AND replaced by their folded result. When nothing is below,
                        // it is pushed back as the root for Parse.
                        DataXmlNode element = AmlToSimple.xmlNodes.Pop();
                        if (AmlToSimple.xmlNodes.Count == 0)
                        {
                            AmlToSimple.xmlNodes.Push(element);
                            return;
                        }
                        DataXmlNode parent = AmlToSimple.xmlNodes.Pop();
                        // Set before folding because ReduceOROperation and ReduceANDOperation read
                        // node.Parent.Name to decide on parentheses.
                        element.Parent = parent;
                        string upperName = element.Name.ToUpper(CultureInfo.CurrentCulture);
                        switch (upperName)
                        {
                            case "OR":
                                {
                                    DataXmlNode folded = AmlToSimple.ReduceOROperation(element);
                                    folded.Parent = parent;
                                    parent.Childs.Add(folded);
                                    break;
                                }
                            case "AND":
                                {
                                    List<DataXmlNode> foldedNodes = AmlToSimple.ReduceANDOperation(element);
                                    foreach (DataXmlNode foldedNode in foldedNodes)
                                    {
                                        foldedNode.Parent = parent;
                                        parent.Childs.Add(foldedNode);
                                    }
                                    break;
                                }
                            default:
                                {
                                    element.Parent = parent;
                                    parent.Childs.Add(element);
                                    break;
                                }
                        }
                        AmlToSimple.xmlNodes.Push(parent);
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
