/*
 * Static helpers that rewrite HTML and CSS strings for report output. They mark repeater regions,
 * rebase relative CSS urls onto a root folder, strip a resources/html/ prefix from href and src
 * values in MVC mode, and inject a network-blocking script flag. The rest are small conversions
 * for colours, entities and inner text. Each method works on its own input only, and no state is
 * kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;

namespace Teltera.AdHoc.Toolkits
{
    internal static class HtmlToolkit
    {
        #region Methods

        /// <summary>
        /// Parses the markup with HtmlAgilityPack and returns the document's OuterHtml with two
        /// kinds of repeater markers. Elements whose class attribute is exactly iz-repeater are
        /// wrapped in &lt;!-- [repeater] --&gt; comments. &lt;repeater&gt; elements are replaced by
        /// their own children, framed by plain [repeater] and [/repeater] text.
        /// </summary>
        internal static string NormalizeRepeaterTags(string html)
        {
            var htmlDocument = new HtmlAgilityPack.HtmlDocument();
            htmlDocument.LoadHtml(html);

            // Matches are copied into a list first, because inserting siblings and removing nodes
            // while walking the live selection would disturb it.
            var nodes = new List<HtmlAgilityPack.HtmlNode>();
            HtmlAgilityPack.HtmlNodeCollection htmlNodeCollection = htmlDocument.DocumentNode.SelectNodes(".//*[@class='iz-repeater']");
            if (htmlNodeCollection != null)
            {
                foreach (HtmlAgilityPack.HtmlNode htmlNode in htmlNodeCollection)
                    nodes.Add(htmlNode);

                foreach (HtmlAgilityPack.HtmlNode node in nodes)
                {
                    // The XPath equality only matches a class of exactly iz-repeater, so this
                    // leaves an empty value and the attribute is then dropped.
                    node.Attributes["class"].Value = node.Attributes["class"].Value.Replace("iz-repeater", null);
                    if (string.IsNullOrEmpty(node.Attributes["class"].Value))
                        node.Attributes["class"].Remove();

                    node.ParentNode.InsertBefore(HtmlAgilityPack.HtmlNode.CreateNode("<!-- [repeater] -->"), node);
                    node.ParentNode.InsertAfter(HtmlAgilityPack.HtmlNode.CreateNode("<!-- [/repeater] -->"), node);
                }
                // Cleared so the second pass works only on <repeater> elements.
                nodes.Clear();
            }
            htmlNodeCollection = htmlDocument.DocumentNode.SelectNodes(".//repeater");
            if (htmlNodeCollection != null)
            {
                foreach (HtmlAgilityPack.HtmlNode htmlNode in htmlNodeCollection)
                {
                    nodes.Add(htmlNode);
                }

                foreach (HtmlAgilityPack.HtmlNode node in nodes)
                {
                    node.ParentNode.InsertBefore(HtmlAgilityPack.HtmlNode.CreateNode("[repeater]"), node);
                    node.ParentNode.InsertAfter(HtmlAgilityPack.HtmlNode.CreateNode("[/repeater]"), node);
                    // Passing true keeps the element's children in place, so only the tag itself
                    // disappears between the two markers.
                    node.ParentNode.RemoveChild(node, true);
                }
            }

            return htmlDocument.DocumentNode.OuterHtml;
        }

        internal static string ReplaceRelativePaths(string value, string root)
        {
            Regex regexUrlReplacement = StringToolkit.GetRegex("(?<before>(?:@import\\s*['\"])|(?:@import\\s+url\\(\\s*['\"]?)|(?:url\\(\\s*['\"]?))(?<url>.*?)(?<after>(?:['\"](?:\\s*\\))?)|(?:\\s*\\)))", RegexOptions.None);
            return regexUrlReplacement.Replace(value, match =>
                {
                    // The match is rebuilt from its three groups, so quotes and the closing
                    // parenthesis around the url survive the rewrite.
                    string matchValue = match.Groups[0].Value;
                    string before = match.Groups["before"].Value;
                    string urlReference = match.Groups["url"].Value;
                    string after = match.Groups["after"].Value;

                    // Trim the url.
                    urlReference = urlReference.Trim();

                    // Remove url inside css comments
                    urlReference = StringToolkit.GetRegex("\\/\\*([\\s\\S]*?)\\*\\/", RegexOptions.None).Replace(urlReference, "");

                    if (StringToolkit.GetRegex("data:(.*?);base64,", RegexOptions.None).Match(urlReference).Success)
                    {
                        return matchValue;
                    }

                    if (StringToolkit.GetRegex("^(((\\w+):)?\\/\\/|(\\.\\.)?/)").Match(urlReference).Success)
                    {
                        return matchValue;
                    }

                    var endingSlash = StringToolkit.GetRegex("(?<!\\/)$");
                    var leadingSlash = StringToolkit.GetRegex("^\\./");

                    string cssFilePathWithinZip = endingSlash.Replace(root, "/") + leadingSlash.Replace(urlReference, "");

                    return String.Format("{0}{1}{2}", before, cssFilePathWithinZip, after);
                });
        }

        internal static string GetHtmlNodeInnerText(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "";
            // Null or empty input yields an empty string rather than null; otherwise the fragment
            // is parsed as a single node and its InnerText is returned.
            HtmlAgilityPack.HtmlNode htmlNode = HtmlAgilityPack.HtmlNode.CreateNode(value);
            return htmlNode.InnerText;
        }

        internal static string AppendBlockNetworkActivityFlag(string html)
        {
            // The flag script goes just before the first <script tag (case-insensitive), so it is
            // defined before any existing script runs. Null, empty or script-free html is returned
            // unchanged.
            int scriptStartAt = string.IsNullOrEmpty(html) ? -1 : html.IndexOf("<script", StringComparison.OrdinalIgnoreCase);

            if (scriptStartAt >= 0)
                return html.Substring(0, scriptStartAt) + "<script type=\"text/javascript\">var blockNetworkActivity = true;</script>" + html.Substring(scriptStartAt);

            return html;
        }

        internal static string ColorToHexHtmlString(Color color)
        {
            // Alpha is ignored; for example R=255, G=128, B=0 gives #FF8000.
            return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }

        /// <summary>
        /// In MVC mode only, shortens each href="..." and src="..." value that contains
        /// resources/html/ to the part after that prefix. For example,
        /// href="/app/Resources/Html/css/a.css" becomes href="css/a.css". Searching runs on a
        /// lower-cased copy so the prefix is found in any case, while the cut is made on the
        /// original text.
        /// </summary>
        internal static string FixPathsAfterMvc(string data)
        {
            if (!AdHocSettings.IsMVCApp) return data;

            string[] htmlAttributeNames = {"href=\"", "src=\""};

            string dataInLowerCase = data.ToLower();

            foreach (string htmlAttributeName in htmlAttributeNames)
            {
                int startHrefIndex = dataInLowerCase.IndexOf(htmlAttributeName, StringComparison.Ordinal);
                int endHrefIndex = -1;
                int resourcesIndex = -1;

                if (startHrefIndex >= 0)
                {
                    endHrefIndex = dataInLowerCase.IndexOf("\"", startHrefIndex + htmlAttributeName.Length, StringComparison.Ordinal);
                    resourcesIndex = dataInLowerCase.IndexOf("resources/html/", startHrefIndex, StringComparison.Ordinal);
                }

                while (startHrefIndex >= 0 && endHrefIndex >= 0)
                {
                    // The prefix only counts when it lies inside this attribute's quotes; an
                    // occurrence past the closing quote belongs to later markup.
                    if (resourcesIndex > startHrefIndex && resourcesIndex < endHrefIndex)
                    {
                        string correctPath = data.Substring(resourcesIndex + "resources/html/".Length, endHrefIndex - resourcesIndex - "resources/html/".Length);
                        
                        data = data.Substring(0, startHrefIndex + htmlAttributeName.Length) + correctPath + data.Substring(endHrefIndex);
                        
                        // The lower-cased copy is rebuilt after each edit, because the removed
                        // text shifts every later position.
                        dataInLowerCase = data.ToLower();
                    }

                    startHrefIndex = dataInLowerCase.IndexOf(htmlAttributeName, startHrefIndex + 1, StringComparison.Ordinal);
                    if (startHrefIndex >= 0)
                    {
                        endHrefIndex = dataInLowerCase.IndexOf("\"", startHrefIndex + htmlAttributeName.Length, StringComparison.Ordinal);
                        resourcesIndex = dataInLowerCase.IndexOf("resources/html/", startHrefIndex, StringComparison.Ordinal);
                    }
                }
            }
            
            return data;
        }

        internal static string GetHTMLUnescaped(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            // &amp; is decoded last, so text such as &amp;lt; becomes &lt; rather than <. No other
            // entities are handled.
            return value.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&");
        }

        #endregion Methods
    }
}
