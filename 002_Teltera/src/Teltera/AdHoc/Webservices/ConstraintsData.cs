/*
 * Carries available constraints as a jagged string array, filled by Initialize from
 * Utility.GetAvailableContraints for the given advanced-constraints string.
 */
namespace Teltera.AdHoc.Webservices
{
    using System;
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Xml.Schema;

    [Serializable]
    public class ConstraintsData : ResponseObject
    {
        public string[][] Data = null;

        public void Initialize(string advancedConstraints)
        {
            Data = Utility.GetAvailableContraints(advancedConstraints);
        }
    }
}
