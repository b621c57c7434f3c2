    namespace Aras.QueryBuilder
    {
        /// <summary>
        /// Fetch and Offset are nullable, so "not set" can be told apart from zero.
        /// </summary>
        internal class FetchOffsetConfiguration
        {
            /// <summary>
            /// Gets or sets the page size.
            /// </summary>
            public int? Fetch { get; set; }

            /// <summary>
            /// Gets or sets the page number.
            /// </summary>
            public int? Offset { get; set; }

            /// <summary>
            /// Gets or sets execution path.
            /// </summary>
            public string ExecutionPath { get; set; }

            /// <summary>
            /// Gets or sets ref_id of item to execute related expand.
            /// </summary>
            public string RefId { get; set; }
        }
    }
