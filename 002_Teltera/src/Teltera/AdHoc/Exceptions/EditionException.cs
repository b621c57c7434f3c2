
/*
 * Builds a localized message saying a feature or setting is unavailable. It combines a function or
 * setting name with a resource text formatted with the edition.
 */
namespace Teltera.AdHoc.Exceptions
{
    class EditionException : AdHocException
    {
        public EditionException(string function, TelteraAdHocEdition edition)
            : base(function + ": " + string.Format(ManagedResources.Instance["ThisFeatureIsNotAllowedInEdition"], edition))
        {
        }
        public EditionException(TelteraAdHocEdition edition, string setting)
            : base(setting + ": " + string.Format(edition == TelteraAdHocEdition.Express ? ManagedResources.Instance["ThisSettingIsNotAvailableInExpressEdition"] : ManagedResources.Instance["ThisSettingIsNotAvailableInTheEdition"], edition)) { }

        public EditionException(TelteraAdHocEdition edition)
            : base(string.Format(ManagedResources.Instance["ThisFeatureIsNotAllowedInEdition"], edition))
        {
        }

        public EditionException(string function)
            : base(function + ": " + ManagedResources.Instance["ThisFeatureIsNotAllowedForThisKey"])
        {
        }
    }
}
