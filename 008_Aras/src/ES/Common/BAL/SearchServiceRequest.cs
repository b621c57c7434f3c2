/*
 * Builds a Solr-style search request that is sent with POST to the "/hierarchy" path through the
 * base class. Callers set the query text, paging and output format, then fill the facet list and
 * field collections and may add raw parameters before calling Run. Run calls getParams, which is
 * empty, and getPayload, which joins everything into one query string and wraps it XML-escaped in
 * a search/query element. Selected facet values become fq filters tagged with their field name. A
 * facet, pivot or range entry for a field that has a Facet in Fq excludes that tag, so its counts
 * ignore that field's own filter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Security;
using System.Linq;
using System.Web;
using Aras.ES.Common.Helpers;
using Aras.ES.Common.VO;

namespace Aras.ES.Common.BAL
{
    public class SearchServiceRequest : ServiceRequestBase
    {
        /// <summary>
        /// Field used as the first pivot level in every pivot entry, and as the presence filter
        /// when SkipItemsWithoutType is on.
        /// </summary>
        private const string FACET_PIVOT_FILTER = "aes_doc_type";
        private const string ServicePath = "/hierarchy";

        private List<Facet> facets;
        private Collection<string> fields;
        private Collection<string> rangeFields;
        private Collection<string> pivotFields;
		private Collection<string> pivotRangeFields;
		private Collection<string> facetMissingFields;
        private int start;
        private int rows;

        /// <summary>
        /// Extra parameters appended last, each as "&amp;key=value", with no URL encoding here.
        /// </summary>
        Dictionary<string, string> _customParams;

        /// <summary>
        /// Defaults give a match-all query (empty Q), rows 0 to 49, XML output, faceting on, and
        /// only items that have aes_doc_type.
        /// </summary>
        public SearchServiceRequest(Uri baseServiceUrlAddress, string password)
            : base(baseServiceUrlAddress, ServicePath, "POST", password)
        {
            Q = string.Empty;
            Start = 0;
            Rows = 50;
            Wt = "xml";
            Facet = true;
            SkipItemsWithoutType = true;
            facets = new List<Facet>();
            _customParams = new Dictionary<string, string>();
            fields = new Collection<string>();
            rangeFields = new Collection<string>();
            pivotFields = new Collection<string>();
            this.pivotRangeFields = new Collection<string>();
            this.facetMissingFields = new Collection<string>();
        }

        public string Q { get; set; }

        public string Hl { get; set; }

        /// <summary>
        /// Offset of the first returned row; zero is valid and a negative value throws before the
        /// field changes.
        /// </summary>
        public int Start
        {
            get
            {
                return start;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentException("Start must be non-negative number.");
                }
                start = value;
            }
        }

        public bool Facet { get; set; }

        public bool SkipItemsWithoutType { get; set; }

        public int MaxAnalyzedChars { get; set; }

        /// <summary>
        /// Page size; zero is accepted, only negative values throw.
        /// </summary>
        public int Rows
        {
            get
            {
                return rows;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentException("Rows must be non-negative number.");
                }
                rows = value;
            }
        }

        public string Wt { get; set; }

        /// <summary>
        /// Returns the live list rather than a copy, so callers add Facet objects to it directly
        /// and getPayload reads them.
        /// </summary>
        public IList<Facet> Fq
        {
            get
            {
                return facets;
            }
        }

        public Collection<string> Fields
        {
            get
            {
                return fields;
            }
        }

        public Collection<string> RangeFields
        {
            get
            {
                return rangeFields;
            }
        }

        public Collection<string> PivotFields
        {
            get
            {
                return pivotFields;
            }
        }

		public Collection<string> PivotRangeFields
		{
			get
			{
				return pivotRangeFields;
			}
		}

		public Collection<string> FacetMissingFields
		{
			get
			{
				return facetMissingFields;
			}
		}
		/// <summary>
		/// Returns nothing because every parameter travels in the POST payload instead.
		/// </summary>
		protected override string getParams()
        {
            return string.Empty;
        }

        protected override string getPayload()
        {
            string query = string.Empty;
            // An empty Q becomes the URL-encoded form of "*:*", which matches every document; any
            // other Q is URL-encoded.
            string prmQ = string.IsNullOrEmpty(Q) ? "*%3A*" : HttpUtility.UrlEncode(Q);
            string prmFqStart = string.Empty;
            string prmFq;
            string prmFacetStart;
            string prmPivotStart;
            string prmRangeStart;
            string prmFacetMissingStart;
            string customParamsStart;

            foreach (Facet facet in facets)
            {
                List<String> values = new List<String>();
                bool emptyValuesRequested = false;

                foreach (FacetValue selectedValue in facet.Values)
                {
                    if (selectedValue.IsSelected)
                    {
                        if (facet.IsRange)
                        {
                            // A range facet treats the value as a year, so "2015" becomes
                            // [2015-01-01T00:00:00Z TO 2015-12-31T23:59:59Z]; this range text is
                            // not URL-encoded.
                            values.Add(String.Format(CultureInfo.InvariantCulture, "[{0}-01-01T00:00:00Z TO {0}-12-31T23:59:59Z]", selectedValue.Value));
                        }
                        else if (String.IsNullOrEmpty(selectedValue.Value))
                        {
                            // A selected empty value means "items with no value in this field" and
                            // is added later as a negative clause.
                            emptyValuesRequested = true;
                        }
                        else
                        {
                            // Plain values are escaped, quoted so multi-word values match as one
                            // term, then URL-encoded.
                            values.Add(HttpUtility.UrlEncode(String.Format(CultureInfo.InvariantCulture, "\"{0}\"", SolrHelper.EscapeSpecialCharacters(selectedValue.Value))));
                        }
                    }
                }

                int? maxCount = facet.MaxCount;
                if (maxCount.HasValue) {
                    // The per-field facet limit is written whenever MaxCount is set, even if no
                    // value of this facet is selected.
                    prmFqStart += String.Format(CultureInfo.InvariantCulture, "&f.{0}.facet.limit={1}", facet.SolrName, facet.MaxCount);
                }

                // A facet with no selected values adds no fq at all.
                if (emptyValuesRequested || values.Count > 0)
                {
                    string filter = "&fq=";
                    // aes_root is never tagged, so no {!ex=...} exclusion can lift this filter.
                    if (facet.SolrName != "aes_root") {
                        filter += String.Format(CultureInfo.InvariantCulture, "{{!tag={0}}}", facet.SolrName);
                    }

                    if (emptyValuesRequested) {
                        // If "color" has the empty value and "red" selected, this builds
                        // &fq={!tag=color}(* -color:*) OR color:(%22red%22), which matches items
                        // missing color or having red.
                        filter += String.Format(CultureInfo.InvariantCulture, "(* -{0}:*)", facet.SolrName);
                    }

                    if (values.Count > 0)
                    {
                        if (emptyValuesRequested) {
                            filter += " OR ";
                        }

                        filter += String.Format(CultureInfo.InvariantCulture, "{0}:({1})", facet.SolrName, String.Join(" OR ", values.ToArray()));
                    }

                    prmFqStart += filter;
                }
            }

            if (SkipItemsWithoutType)
            {
                // The presence filter is skipped when any Facet for aes_doc_type exists, whether
                // or not it has selections.
                if (facets.Find(x => x.SolrName == FACET_PIVOT_FILTER) == null)
                {
                    prmFqStart += "&fq=aes_doc_type:[* TO *]";
                }
            }

            prmFq = string.Empty;
            foreach(string field in Fields)
            {
                if(facets.Find(x => x.SolrName == field) != null)
                {
                    // For field "color" with a Facet present this gives
                    // &facet.field={!ex=color}color.
                    prmFq += String.Format(CultureInfo.InvariantCulture, "&facet.field={{!ex={0}}}{1}", field, field);
                }
                else
                {
                    prmFq += String.Format(CultureInfo.InvariantCulture, "&facet.field={0}", field);
                }
            }

            prmPivotStart = string.Empty;
            foreach(string pivotField in PivotFields)
            {
                if (facets.Find(x => x.SolrName == pivotField) != null)
                {
                    // The exclusion tag is the text before the first comma, so pivot "a,b" yields
                    // &facet.pivot={!ex=a}aes_doc_type,a,b.
                    prmPivotStart += String.Format(CultureInfo.InvariantCulture, "&facet.pivot={{!ex={0}}}{1},{2}", pivotField.Split(',').First(), FACET_PIVOT_FILTER, pivotField);
                }
                else
                {
                    // Without a matching Facet the pivot is just aes_doc_type followed by the
                    // field list.
                    prmPivotStart += String.Format(CultureInfo.InvariantCulture, "&facet.pivot={0},{1}", FACET_PIVOT_FILTER, pivotField);
                }
            }

			prmRangeStart = String.Empty;
			foreach(string pivotField in PivotRangeFields)
			{
                // The range facet on each field is tagged with its own name, and the pivot refers
                // to that tag with {!range=...}, so aes_doc_type pivot rows are split by that
                // field's range buckets.
                prmRangeStart += String.Format(CultureInfo.InvariantCulture, "&facet.range={{!tag={0},!ex={0}}}{0}&facet.pivot={{!range={0}}}{1}", pivotField, FACET_PIVOT_FILTER);
			}

            prmFacetStart = String.Empty;
            foreach(string rangeField in RangeFields)
            {
                // Plain range facets exclude their own filter tag, so the counts ignore a year
                // already selected on that field.
                prmFacetStart += String.Format(CultureInfo.InvariantCulture, "&facet.range={{!ex={0}}}{0}", rangeField);
            }

			prmFacetMissingStart = string.Empty;
			foreach (string missingField in FacetMissingFields)
			{
                // Asks the server to also count items that have no value in this field.
                prmFacetMissingStart += String.Format(CultureInfo.InvariantCulture, "&f.{0}.facet.missing=true", missingField);
			}

            customParamsStart = string.Empty;
            foreach (string key in _customParams.Keys)
            {
                customParamsStart += String.Format(CultureInfo.InvariantCulture, "&{0}={1}", key, _customParams[key]);
            }

            // The fixed order of parts is the q, start, rows and wt parameters, then the facet
            // switch, filters, facet fields, ranges, pivots, pivot ranges, missing counts,
            // highlighting and custom parameters.
            query = String.Format(CultureInfo.InvariantCulture, "q={0}&start={1}&rows={2}&wt={3}", prmQ, Start, Rows, Wt);
            query += Facet ? "&facet=true" : "&facet=false";

            if (!string.IsNullOrEmpty(prmFqStart))
            {
                query += prmFqStart;
            }
            if (!string.IsNullOrEmpty(prmFq))
            {
                query += prmFq;
            }
            if (!string.IsNullOrEmpty(prmFacetStart))
            {
                query += prmFacetStart;
            }
            if (!string.IsNullOrEmpty(prmPivotStart))
            {
                query += prmPivotStart;
            }
            if (!string.IsNullOrEmpty(prmRangeStart))
            {
                query += prmRangeStart;
            }
            // The shared range settings apply to both plain and pivot ranges. A yearly gap from
            // 1900 matches the whole-year filters built for selected range values.
            if (!string.IsNullOrEmpty(prmFacetStart) || !string.IsNullOrEmpty(prmRangeStart))
            {
                // add facet.mincount=1 and facet.range.start, facet.range.end, facet.range.gap to contract ranges
                query += String.Format(CultureInfo.InvariantCulture, "&facet.mincount=1&facet.range.start=1900-01-01T00:00:00Z&facet.range.end={0}&facet.range.gap={1}",
                    HttpUtility.UrlEncode("NOW+2YEAR"), HttpUtility.UrlEncode("+1YEAR"));
            }
            if (!string.IsNullOrEmpty(prmFacetMissingStart))
            {
                query += prmFacetMissingStart;
            }
            if (!string.IsNullOrEmpty(Hl))
            {
                // Highlighting uses its own URL-encoded query, separate from Q, and is added only
                // when Hl is non-empty.
                query += String.Format(CultureInfo.InvariantCulture, "&hl.q={0}&hl.maxAnalyzedChars={1}", HttpUtility.UrlEncode(Hl), MaxAnalyzedChars);
            }
            if (!string.IsNullOrEmpty(customParamsStart))
            {
                query += customParamsStart;
            }

            // The whole query string is XML-escaped, so '&' separators reach the server as '&amp;'
            // inside the element text.
            return String.Format(CultureInfo.InvariantCulture, "<search><query>{0}</query></search>", SecurityElement.Escape(query));
        }

        /// <summary>
        /// Uses Dictionary.Add, so adding the same key twice throws ArgumentException; the value is
        /// later inserted as is, without URL encoding.
        /// </summary>
        public void AddParameter(string sKey, string sValue)
        {
            _customParams.Add(sKey, sValue);
        }
    }
}
