/*
 * Result status extended with whether a report already exists and whether it is read-only.
 */
namespace Teltera.AdHoc.Webservices
{
    using System;
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Xml.Schema;

    [Serializable]
    public class OverwriteCheck : ResultStatus
    {
        public bool ReportExists;
        public bool ReadOnly;
    }
}
