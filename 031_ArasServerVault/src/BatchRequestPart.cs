/*
 * Parses a multipart batch body into its inner HTTP requests. ParseBatchRequestContent cuts the
 * body at the given boundary and builds one part per segment. Each part's constructor splits its
 * text at the first blank line, reads method and URL from the request line, and keeps the
 * remaining header lines both raw and as a name/value collection.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Aras.Server.Vault
{
    internal class BatchRequestPart : IBatchRequestPart
    {
        internal BatchRequestPart(string batchPartContent)
        {
            Headers = new NameValueCollection();
            // The lazy headers group stops at the first blank line, so later blank lines stay
            // inside Body.
            var headerAndContentRegex = new Regex(@"(?<headers>.*?)\r\n\r\n(?<body>.*)", RegexOptions.Singleline);
            Match match = headerAndContentRegex.Match(batchPartContent);

            string headers = match.Groups["headers"].Value;
            Body = match.Groups["body"].Value;
            // Precondition: a request line before the blank line; without a blank line the match
            // fails and headersArray is empty.
            var headersArray = headers.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            //Request line with method and uri
            string requestLine = headersArray[0];

            //Where "Content-Length" key
            var requestHeaders = headersArray.Skip(1);

            // RawHeadersData keeps Content-Length, which Headers leaves out.
            RawHeadersData = string.Join("\r\n", requestHeaders);

            foreach (var headerLine in requestHeaders)
            {
                // Splits at the first colon only, so "Host: a:8080" keeps "a:8080" as its value.
                var headerData = headerLine.Split(new[] { ':' }, 2);
                if (headerData[0].Trim() != "Content-Length")
                {
                    Headers.Add(headerData[0].Trim(), headerData[1].Trim());
                }
            }

            // E.g. "PATCH Items('1') HTTP/1.1" gives Method "PATCH" and Uri "Items('1')"; an
            // unmatched line leaves both empty.
            var requestLineRegex = new Regex(@"(:?\W*)(?<method>GET|POST|PATCH|PUT|OPTIONS|HEAD|DELETE|CONNECT|TRACE) (?<url>.*?) HTTP/(.*?)", RegexOptions.Singleline);
            Match requestLineMatch = requestLineRegex.Match(requestLine);
            Uri = requestLineMatch.Groups["url"].Value;
            Method = requestLineMatch.Groups["method"].Value;
        }

        /// <summary>
        /// Parses the body content of the request
        /// </summary>
        /// <returns>Returns the parts of the batch request</returns>
        internal static BatchRequestPart[] ParseBatchRequestContent(string requestBody, string boundary)
        {
            // \G makes each match start where the previous ended; the optional prefix skips a
            // leading boundary line and its part headers, and content runs lazily to the next
            // boundary line or the closing "--boundary--".
            const string pattern = "\\G(?:--{0}.*?\\r\\n\\r\\n)?(?<content>.*?)(?:--{0}\\W*\\r\\n|--{0}--)";
            // A null boundary formats as empty text, so separators become bare "--".
            string escapedBoundary = boundary == null ? null : Regex.Escape(boundary);
            var multipartContentSeparator = new Regex(string.Format(CultureInfo.InvariantCulture, pattern, escapedBoundary), RegexOptions.Singleline);

            MatchCollection matches = multipartContentSeparator.Matches(requestBody.Trim());
            var result = new BatchRequestPart[matches.Count];
            for (int i = 0; i < matches.Count; i++)
            {
                result[i] = new BatchRequestPart(matches[i].Groups["content"].Value.Trim());
            }

            return result;
        }

        public string RawHeadersData
        {
            get;
        }
        public NameValueCollection Headers
        {
            get;
        }
        public string Method
        {
            get;
        }
        public string Uri
        {
            get;
        }
        public string Body
        {
            get;
        }
    }
}
