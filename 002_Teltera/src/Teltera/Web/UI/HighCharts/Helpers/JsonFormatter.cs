namespace Teltera.Web.UI.HighCharts.Helpers
{
    /// <summary>
    /// Plain holder of three formatting settings. JsonValueFormat starts null, and both flags start
    /// false until set.
    /// </summary>
    public class JsonFormatter
    {
        /// <summary>
        /// Gets or sets a Value for JsonValueFormat property
        /// </summary>
        public string JsonValueFormat { get; set; }

        private bool addPropertyName;
        /// <summary>
        /// Gets or sets a Value for AddPropertyName property
        /// </summary>
        public bool AddPropertyName
        {
            get { return addPropertyName; }
            set { addPropertyName = value; }
        }

        private bool useCurlyBracketsForObject;
        /// <summary>
        /// Gets or sets a Value for UseCurlyBracketsForObject property
        /// </summary>
        public bool UseCurlyBracketsForObject
        {
            get { return useCurlyBracketsForObject; }
            set { useCurlyBracketsForObject = value; }
        }
    }
}
