/*
 * Defines the request models for the PDF conversion calls and the attribute that rejects null,
 * empty or whitespace-only strings.
 */
using System;
using System.ComponentModel.DataAnnotations;


namespace Models
{
    public class PdfFromBase64ModelPost
    {
        /// <summary>
        /// Accepts optional "data:...;base64," prefixes followed by groups of four base64
        /// characters and optional "=" or "==" padding at the end.
        /// </summary>
        [RegularExpression(@"^(?:data:([a-z]+/[a-z]+(;[a-z-]+=[a-z-]+)?)?(;base64)?,)*(?:[A-Za-z0-9+/]{4})*(?:[A-Za-z0-9+/]{2}==|[A-Za-z0-9+/]{3}=)?$", ErrorMessage = "Base64 string is invalid")]
        [StringIsNotNullEmptyWhiteSpace(ErrorMessage = "Base64 string is empty")]
        public string Base64String { get; set; }

        /// <summary>
        /// Letters, digits and dots must end in "pdf" in any case, so "report.PDF" and "xpdf" both
        /// match.
        /// </summary>
        [RegularExpression(@"^[a-zA-Z0-9\.]+(?i)pdf(?-i)$", ErrorMessage = "CacheKey is invalid")]
        [StringIsNotNullEmptyWhiteSpace(ErrorMessage = "Cache string is empty")]
        public string CacheKey { get; set; }
    }

    public class PdfFromBase64ModelGet
    {
        [RegularExpression(@"^[a-zA-Z0-9\.]+(?i)pdf(?-i)$", ErrorMessage = "CacheKey is invalid")]
        [StringIsNotNullEmptyWhiteSpace(ErrorMessage = "Cache string is empty")]
        public string CacheKey { get; set; }

        /// <summary>
        /// Rejects any name that contains a double quote, '&lt;', '&gt;', '|' or a backslash; an
        /// empty or null name passes.
        /// </summary>
        [RegularExpression(@"^((?![""<>|\\])[\s\S])*$", ErrorMessage = "Invalid file name")]
        public string OutputFileName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class StringIsNotNullEmptyWhiteSpaceAttribute : ValidationAttribute
    {
        /// <summary>
        /// Non-string values become null through the 'as' cast and fail, just as whitespace-only
        /// strings do.
        /// </summary>
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var successResult = ValidationResult.Success;
            var result = new ValidationResult(FormatErrorMessage(ErrorMessage));
            var stringValue = value as string;
            return !string.IsNullOrWhiteSpace(stringValue) ? successResult : result;
        }
    }
}
