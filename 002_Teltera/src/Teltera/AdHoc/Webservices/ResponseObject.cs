/*
 * Provides an empty base type for web service results, plus a status result that carries a value
 * string and optional extra strings.
 */
namespace Teltera.AdHoc.Webservices
{
    public class ResponseObject
    {
    }


    public class ResultStatus : ResponseObject
    {
        public string Value;
        public string[] AdditionalData;

        public ResultStatus() { }
        public ResultStatus(string value) { Value = value; }
        public ResultStatus(string value, string[] additionalData)
        {
            Value = value;
            AdditionalData = additionalData;
        }
        /// <summary>
        /// Wraps the single extra string in a one-element array.
        /// </summary>
        public ResultStatus(string value, string additionalData) : this(value, new[] { additionalData }) { }
    }

}
