using System;
using System.Linq;
using System.Runtime.Caching;
using Microsoft.Owin.Security;
using IdentityModel;

namespace Aras.OAuth.TokenValidation
{
    /// <summary>
    /// Cache AuthenticateResult in memory to avoid authenticating the same token multiple times.
    /// </summary>
    internal class AuthenticateResultCache : IAuthenticateResultCache
    {
        /// <summary>
        /// Specifies how long an item will stay in the cache.
        /// </summary>
        private readonly TimeSpan _cacheDuration;

        /// <summary>
        /// An actual implementation of cache. MemoryCache is provided by .NET Framework and we can easily change to anotter one like Velocity.
        /// </summary>
        private readonly ObjectCache _cache;

        /// <summary>
        /// Initializes a new instance of the AuthenticateResultCache class, with default MemoryCache.
        /// </summary>
        /// <param name="cacheDuration">Specify the duration the token validation results should be cached.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "OWIN does not automatically call Dispose for middlewares, so the only chance to dispose AuthenticateResultCache object is when App unloaded.")]
        internal AuthenticateResultCache(TimeSpan cacheDuration)
            : this(cacheDuration, new MemoryCache(typeof(AuthenticateResultCache).FullName))
        {
        }

        /// <summary>
        /// Initializes a new instance of the AuthenticateResultCache class, with specified cache.
        /// </summary>
        /// <param name="cacheDuration">Specify the duration the token validation results should be cached.</param>
        /// <param name="cache">Specify an ObjectCache object which will be used to cache validation result.</param>
        internal AuthenticateResultCache(TimeSpan cacheDuration, ObjectCache cache)
        {
            _cacheDuration = cacheDuration;
            _cache = cache;
        }

        /// <summary>
        /// Add an AuthenticateResult to cache, which means the accesstoken is validated.
        /// </summary>
        /// <param name="token">Specify the accesstoken is validated.</param>
        /// <param name="result">Specify the result of the token validation.</param>
        public void Add(string token, AuthenticateResult result)
        {
            // An entry lives for CacheDuration, but never past the token's own "exp" claim. For
            // example, with a 10-minute duration and a token that expires in 3 minutes, the entry
            // expires in 3 minutes.
            var cachedUntil = DateTimeOffset.UtcNow.Add(_cacheDuration);
            // With a null result, no exp is read and nothing is stored, as Get already returns null
            // for a token that is not cached.
            var expClaim = result?.Identity.Claims.FirstOrDefault(c => c.Type == "exp");
            long expValue;
            // An exp claim that is missing or not an integer leaves the plain cache duration in
            // force.
            if (expClaim != null && long.TryParse(expClaim.Value, out expValue))
            {
                // exp is counted in seconds since the Unix epoch.
                var tokenExp = EpochTimeExtensions.ToDateTimeOffsetFromEpoch(expValue);
                if (tokenExp < cachedUntil)
                {
                    cachedUntil = tokenExp;
                }
            }

            // ObjectCache.Add keeps any existing entry for the same token and does not replace it.
            if (result != null)
            {
                _cache.Add(token, result, cachedUntil);
            }
        }

        /// <summary>
        /// Get an AuthenticateResult from cache if the AuthenticateResult is cached before.
        /// </summary>
        /// <param name="token">Specify the accesstoken to get the AuthenticateResult.</param>
        /// <returns>If the token is validated before and the AuthenticateResult is cached, return the cached AuthenticateResult, otherwise return null.</returns>
        public AuthenticateResult Get(string token)
        {
            // Returns null for a token that is not cached or has expired, and the caller then
            // authenticates it again.
            return (AuthenticateResult)_cache.Get(token);
        }
    }
}
