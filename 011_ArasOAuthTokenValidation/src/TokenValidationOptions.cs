/*
 * Settings read by UseTokenValidation: Issuer and SigningCertificate are required, a null
 * RequiredScopes means no scope checks, and CacheDuration applies only when EnableCache is true.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Aras.OAuth.TokenValidation
{
    internal class TokenValidationOptions
    {
        /// <summary>
        /// Issuer points to the issuer (STS), which is allowed in the STS.
        /// </summary>
        internal string Issuer
        {
            get;
            set;
        }

        internal X509Certificate2 SigningCertificate
        {
            get;
            set;
        }

        internal IEnumerable<RequiredScope> RequiredScopes
        {
            get;
            set;
        }

        internal bool EnableCache
        {
            get;
            set;
        }

        /// <summary>
        /// An upper bound; a cached result expires earlier if the token's exp claim comes first.
        /// </summary>
        internal TimeSpan CacheDuration
        {
            get;
            set;
        }
    }
}
