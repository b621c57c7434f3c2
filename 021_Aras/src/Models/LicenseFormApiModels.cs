/*
 * Defines the request models for the license form's POST and GET calls, with data-annotation
 * checks on each string.
 */
using System.ComponentModel.DataAnnotations;

namespace Models
{
    public class LicenseFormModelPost
    {
        /// <summary>
        /// RegularExpressionAttribute treats null and empty values as valid, so the second
        /// attribute is what rejects a missing ActionName; the pattern allows only a single
        /// character from its class.
        /// </summary>
        [RegularExpression(@"^[0|1|2]$", ErrorMessage = "ActionName is invalid")]
        [StringIsNotNullEmptyWhiteSpace(ErrorMessage = "ActionName string is empty")]
        public string ActionName { get; set; }

        /// <summary>
        /// Keys must be ASCII letters and digits only, with no spaces, dashes or other punctuation.
        /// </summary>
        [RegularExpression(@"^[a-zA-Z0-9]+$", ErrorMessage = "ActivationKey is invalid")]
        [StringIsNotNullEmptyWhiteSpace(ErrorMessage = "ActivationKey string is empty")]
        public string ActivationKey { get; set; }

        [StringIsNotNullEmptyWhiteSpace(ErrorMessage = "PostData is empty")]
        public string PostData { get; set; }
    }

    public class LicenseFormModelGet
    {
        [RegularExpression(@"^[0|1|2]$", ErrorMessage = "ActionName is invalid")]
        [StringIsNotNullEmptyWhiteSpace(ErrorMessage = "ActionName string is empty")]
        public string ActionName { get; set; }

        [RegularExpression(@"^[a-zA-Z0-9]+$", ErrorMessage = "ActivationKey is invalid")]
        [StringIsNotNullEmptyWhiteSpace(ErrorMessage = "ActivationKey string is empty")]
        public string ActivationKey { get; set; }
    }
}
