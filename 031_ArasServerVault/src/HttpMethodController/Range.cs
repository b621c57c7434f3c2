/*
 * Describes one uploaded chunk as a start offset and byte count, built from an HTTP Content-Range
 * header.
 */
using System;
using System.Net.Http.Headers;

namespace Aras.Server.Vault.HttpMethodController
{
    internal class Range
    {
        public long Start { get; }
        public long Length { get; }

        public Range(long start, long length)
        {
            Start = start;
            Length = length;
        }

        public static Range FromContentRangeHeader(ContentRangeHeaderValue contentRangeHeader)
        {
            long? length = contentRangeHeader.Length;
            if (length == null)
            {
                return null;
            }

            if (contentRangeHeader.From != null && contentRangeHeader.To != null)
            {
                long from = (long) contentRangeHeader.From;
                long to = (long) contentRangeHeader.To;
                long len = to - (long) contentRangeHeader.From + 1;

                return new Range(from, len);
            }

            if (length == 0)
            {
                return new Range(0, 0);
            }

            return null;
        }
    }
}
