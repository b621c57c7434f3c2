/*
 * Streams a vault file into an HTTP response and honours single or multiple byte ranges from the
 * Range header. FillRequest drives the flow: ParseRequestRange turns the header into inclusive
 * start/end pairs and, for several ranges, per-part header lines. The status it returns then
 * selects Content-Type, Content-Range and Content-Length through the Get* helpers, and the body
 * layout in FillContentBody. The range list and the part-header list are filled once and shared by
 * index, so part i's headers always describe range i, and GetContentLength must count exactly the
 * bytes FillContentBody writes. Only GET requests get a body; other methods receive the headers
 * alone.
 */
using System.Net;
using System.Web;
using Aras.Server.Vault.Interface;
using Aras.Server.Vault.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Security.AntiXss;

namespace Aras.Server.Vault
{
    [global::VeracodeAttributes.NonstandardCryptography("The boundary is just string value")]
    internal static class HttpFileSender
    {
        /// <summary>
        /// Separates the parts of a multi-range body; GetContentLength adds this string's character
        /// count, so the computed length follows any change to it.
        /// </summary>
        private const string BoundaryStringValue = "06640C40D91847DAA4BD0A7F5E2D395E";

        /// <summary>
        /// Formats Content-Range as the inclusive first and last byte plus the total length, e.g.
        /// 'bytes 900-999/1000'.
        /// </summary>
        private const string HeaderContentRangeSatisfailableFormat = "bytes {0}-{1}/{2}";
        private const string HeaderContentRangeUnsatisfailableFormat = "bytes */{0}";

        private const string HeaderContentTypeDefaultValue = CommonHttpConstants.ContentTypeOctetStream;
        private const string HeaderContentTypeMultipartValue = "multipart/byteranges; boundary=" + BoundaryStringValue;
        
        /// <summary>
        /// Name of a request parameter looked up in Params, not a header; the value '1' makes the
        /// response an attachment.
        /// </summary>
        private const string HeaderContentDispositionAttachment = "contentDispositionAttachment";
        
        /// <summary>
        /// Existence is checked before the range is read, so a missing file yields 404 rather than
        /// a range error, and an unsatisfiable range throws 416 before any header is appended. A
        /// null or empty desiredFileName falls back to the vault file's name for
        /// Content-Disposition.
        /// </summary>
        internal static HttpStatusCode FillRequest(IHttpContext context, IVaultFile vaultFile, ContentTypeInfo fileContentInfo, string desiredFileName = null)
        {
            var response = context.Response;
            var request = context.Request;
            var rangeList = new List<long[]>();
            var multipartHeaderList = new List<string[]>();
            var isGetRequest = request.HttpMethod.Equals(CommonHttpConstants.HttpMethodGet);
            var statusCode = default(HttpStatusCode);
            // CR and LF are stripped from values that go into headers; an empty MIME type is
            // replaced by the octet-stream default below.
            var mimeType = HeaderUtilities.RemoveCrLf(fileContentInfo.MimeType);
            var headerFileName = HeaderUtilities.RemoveCrLf(string.IsNullOrEmpty(desiredFileName) ? vaultFile.Name : desiredFileName);
			
            // Clearing output and headers first keeps anything already buffered from mixing with
            // the file response.
            response.Clear();
            response.ClearHeaders();
            if (string.IsNullOrEmpty(mimeType))
                mimeType = HeaderContentTypeDefaultValue;
            
            if (!vaultFile.Exists)
                throw new HttpException((int)HttpStatusCode.NotFound, "File not found");

            // rangeList and multipartHeaderList start empty and are filled only here; every later
            // step reads them.
            statusCode = ParseRequestRange(request, vaultFile.Length, mimeType, ref rangeList, ref multipartHeaderList);
            if (statusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
                throw new HttpException((int)HttpStatusCode.RequestedRangeNotSatisfiable, "Incorrect Request range");

            response.StatusCode = (int)statusCode;
            response.AppendHeader("Content-Type", GetContentType(statusCode, rangeList, mimeType));
            // filename* uses the UTF-8 extended form; UrlEncode writes spaces as '+', which that
            // form does not decode, so they become '%20'. Example: 'my file.txt' gives
            // filename*=utf-8''my%20file.txt.
            response.AppendHeader("Content-Disposition", 
                    (IsFileDownloading(request) ? "attachment; " : string.Empty) + 
                    "filename*=utf-8''" + HttpUtility.UrlEncode(headerFileName, Encoding.UTF8).Replace("+", "%20"));
            response.AppendHeader("Accept-Ranges", "bytes");
            var contentRange = GetContentRange(statusCode, rangeList, vaultFile.Length);
            if (!string.IsNullOrEmpty(contentRange))
                response.AppendHeader("Content-Range", contentRange);

            // Content-Length is sent for every method, so non-GET requests still learn the size of
            // the body they would receive.
            response.AppendHeader("Content-Length", GetContentLength(statusCode, rangeList, multipartHeaderList, vaultFile.Length).ToString(CultureInfo.InvariantCulture));
            if (isGetRequest)
            {
                try
                {
                    FillContentBody(response, (int) statusCode, rangeList, multipartHeaderList, vaultFile);
                }
                catch (IOException ex)
                {
                    // Buffered output is discarded before the IOException is turned into a 500
                    // that carries its message.
                    response.Clear();
                    throw new HttpException((int)HttpStatusCode.InternalServerError, ex.Message);
                }
            }

            return default(HttpStatusCode);
        }

        private static bool IsFileDownloading(IHttpRequest request)
        {
            return request.Params.Get(HeaderContentDispositionAttachment) == "1";
        }

        /// <summary>
        /// Returns OK when there is no Range header, PartialContent when at least one range
        /// survives, and RequestedRangeNotSatisfiable when a header is present but every item is
        /// dropped. 'bytes=' is removed and the rest is split on commas; an item is used only if
        /// splitting on '-' gives exactly two parts, and a part that does not parse as a long
        /// becomes -1.
        /// </summary>
        private static HttpStatusCode ParseRequestRange(IHttpRequest request, long fileLength, string contentType, ref List<long[]> rangeList, ref List<string[]> multipartHeaderList)
        {
            var rangeString = request.Headers["Range"];
            if (string.IsNullOrEmpty(rangeString))
                return HttpStatusCode.OK;

            var ranges = rangeString.Replace("bytes=", string.Empty).Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            string[] range = null;
            long iLBoundary = 0;
            long iUBoundary = 0;

            foreach (var item in ranges)
            {
                range = item.Split("-".ToCharArray());
                if ((range != null) && (range.Length == 2))
                {
                    if (!long.TryParse(range[0], out iLBoundary))
                        iLBoundary = -1;
                    if (!long.TryParse(range[1], out iUBoundary))
                        iUBoundary = -1;

                    // Suffix form '-N' asks for the last N bytes: with fileLength 1000, '-100'
                    // gives 900..999, and an N of 999 or more gives the whole file 0..999. If both
                    // parts are missing, both stay -1 and the item is dropped.
                    if (iLBoundary == -1)
                    {
                        if (iUBoundary >= 0)
                        {
                            if (iUBoundary >= fileLength - 1)
                            {
                                iUBoundary = fileLength - 1;
                                iLBoundary = 0;
                            }
                            else
                            {
                                iLBoundary = fileLength - iUBoundary;
                                iUBoundary = fileLength - 1;
                            }
                        }
                    }
                    else
                    {
                        // The end is clamped to the last byte, e.g. '500-2000' on 1000 bytes gives
                        // 500..999; an end before the start drops the item, which also covers any
                        // start at or beyond the file length.
                        if (iUBoundary >= 0)
                        {
                            if (iUBoundary >= fileLength - 1)
                                iUBoundary = fileLength - 1;
                            if (iUBoundary < iLBoundary)
                            {
                                iUBoundary = -1;
                                iLBoundary = -1;
                            }
                        }
                        else
                        {
                            // Open form 'N-' runs to the last byte, and is dropped when N is at or
                            // past the end of the file.
                            if (iLBoundary < fileLength)
                                iUBoundary = fileLength - 1;
                            else
                                iLBoundary = -1;
                        }
                    }

                    if ((iLBoundary >= 0) && (iUBoundary >= 0))
                        rangeList.Add(new[] { iLBoundary, iUBoundary });
                }
            }

            if (rangeList.Count == 1)
                return HttpStatusCode.PartialContent;

            // Each part gets three header lines: the boundary marker, the file's content type and
            // its own Content-Range.
            if (rangeList.Count > 1)
            {
                foreach (var element in rangeList)
                {
                    multipartHeaderList.Add(new []
                    {
                        "--" + BoundaryStringValue,
                        "Content-Type: " + contentType,
                        "Content-Range: " + string.Format(CultureInfo.InvariantCulture, HeaderContentRangeSatisfailableFormat, element[0], element[1], fileLength)
                    });
                }

                return HttpStatusCode.PartialContent;
            }

            return HttpStatusCode.RequestedRangeNotSatisfiable;
        }

        /// <summary>
        /// Writes the body matching the status chosen by ParseRequestRange. Transmit takes a start
        /// offset and a byte count, so an inclusive range a..b sends b - a + 1 bytes. Any other
        /// status writes nothing.
        /// </summary>
        private static void FillContentBody(IHttpResponse response, int statusCode, List<long[]> rangeList, List<string[]> multipartHeaderList, IVaultFile vaultFile)
        {
            switch (statusCode)
            {
                case ((int)HttpStatusCode.OK):
                    vaultFile.Transmit(response, 0, vaultFile.Length);
                    break;

                case ((int)HttpStatusCode.PartialContent):
                    long[] range = null;

                    if (rangeList.Count == 1)
                    {
                        range = rangeList[0];
                        vaultFile.Transmit(response, range[0], range[1] - range[0] + 1);
                        response.Flush();
                    }
                    else if (rangeList.Count > 1)
                    {
                        // Each part is its header lines each ending in CRLF, a blank CRLF, the
                        // bytes, then a CRLF; after all parts come the closing '--boundary--' CRLF
                        // and one more CRLF, a layout GetContentLength mirrors.
                        for (var iR = 0; iR <= rangeList.Count - 1; iR++)
                        {
                            range = rangeList[iR];
                            var headers = multipartHeaderList[iR];
                            for (var iH = 0; iH <= headers.Length - 1; iH++)
                            {
                                response.Output.Write(HttpUtility.HtmlEncode(headers[iH]) + "\r\n");
                            }
                            response.Output.Write("\r\n");
                            vaultFile.Transmit(response, range[0], (range[1] - range[0] + 1));
                            response.Output.Write("\r\n");
                            response.Flush();
                        }

                        response.Output.Write("--" + BoundaryStringValue + "--\r\n");
                        response.Output.Write("\r\n");
                    }
                    
                    break;
            }
        }

        /// <summary>
        /// Several ranges switch the outer type to multipart/byteranges; the file's own type then
        /// appears inside each part.
        /// </summary>
        private static string GetContentType(HttpStatusCode statusCode, List<long[]> rangeList, string contentType)
        {
            if ((statusCode == HttpStatusCode.PartialContent) && (rangeList.Count > 1))
                return HeaderContentTypeMultipartValue;
            
            return contentType;
        }

        /// <summary>
        /// A single range gives 'bytes first-last/total'; with several ranges the Content-Range
        /// values sit inside the parts, so null here means no header is added.
        /// </summary>
        private static string GetContentRange(HttpStatusCode statusCode, List<long[]> rangeList, long fileLength)
        {
            long[] range = null;

            if ((statusCode == HttpStatusCode.PartialContent) && (rangeList.Count == 1))
            {
                range = rangeList[0];
                return string.Format(CultureInfo.InvariantCulture, HeaderContentRangeSatisfailableFormat, range[0], range[1], fileLength);
            }

            if (statusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
                return string.Format(CultureInfo.InvariantCulture, HeaderContentRangeUnsatisfailableFormat, fileLength);

            return null;
        }

        /// <summary>
        /// Counts what FillContentBody writes: the whole file for OK, and b - a + 1 for one range
        /// (900..999 gives 100). For several ranges each part adds its data, plus each header
        /// line's length plus 2 for its CRLF, plus 4 for the blank line and the trailing CRLF.
        /// Lengths are counted in characters, and any other case yields 0.
        /// </summary>
        private static long GetContentLength(HttpStatusCode statusCode, List<long[]> rangeList, List<string[]> multipartHeaderList, long fileLength)
        {
            if (statusCode == HttpStatusCode.OK)
                return fileLength;

            if (statusCode == HttpStatusCode.PartialContent)
            {
                if (rangeList.Count == 1)
                {
                    var range = rangeList[0];
                    return range[1] - range[0] + 1;
                }

                if (rangeList.Count > 1)
                {
                    long result = 0;
                    string[] headers = null;
                    long[] range = null;

                    for (var i = 0; i <= rangeList.Count - 1; i++)
                    {
                        range = rangeList[i];
                        headers = multipartHeaderList[i];
                        result = result + ((range[1] - range[0] + 1));
                        for (var j = 0; j <= headers.Count() - 1; j++)
                        {
                            result = result + (headers[j].Length + 2);
                        }
                        result = result + 4;
                    }

                    // The closing marker adds the boundary length plus 8 for the two '--' pairs
                    // and two CRLFs; with this 32-character boundary that is 40.
                    return result + BoundaryStringValue.Length + 8;
                }
            }

            return 0;
        }
    }
}
