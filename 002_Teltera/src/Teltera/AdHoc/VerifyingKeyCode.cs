namespace Teltera.AdHoc
{
    /// <summary>
    /// Outcome codes of the licence key verification.
    /// </summary>
    internal static class VerifyingKeyCode
    {
        internal const int Successful = 0;
        internal const int InvalidKey = 1;
        internal const int ClientCountExceed = 2;
        internal const int LicenseKeyMissing = 3;
        internal const int KeyExpired = 4;
        internal const int CurrentUserNameNotSetOnNamedModel = 5;
    }
}
