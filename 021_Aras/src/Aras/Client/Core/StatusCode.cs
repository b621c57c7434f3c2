/*
 * Outcomes of StoreToVersionFile: success, failed signature check, or write error.
 */
#pragma warning disable 1591

namespace Aras.Client.Core
{
    public enum StatusCode
    {
        Success,
        VerificationFails,
        IOFailure,
    }
}
