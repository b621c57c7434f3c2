/*
 * Supplies a fixed XML block of additional license keys for self-service reporting through a
 * read-only static property.
 */
using System;

namespace CryptoKey
{
    /// <summary>
    /// Contains last actual license data.
    /// </summary>
    public static class ContainerOfLicenseData
    {
        /// <summary>
        /// Self-service reporting additional license string.
        /// </summary>
        public static String SelfServiceReportingAdditionalLicenseData
        {
            get
            {
                // Each key element carries a version attribute selecting which release its
                // signature text applies to; doubled quotes escape attribute quotes inside the
                // verbatim string.
                const string selfServiceReportingAdditionalLicenseData = @"<data><key telteraVersion=""6.8.0.5"">LICENSE_SIGNATURE_PLACEHOLDER_1</key><key telteraVersion=""6.10.0.9"">LICENSE_SIGNATURE_PLACEHOLDER_2</key><key telteraVersion=""6.10.0.28"">LICENSE_SIGNATURE_PLACEHOLDER_3</key></data>";

                // The value is a compile-time constant, so every read returns identical text.
                return selfServiceReportingAdditionalLicenseData;
            }
        }
    }
}
