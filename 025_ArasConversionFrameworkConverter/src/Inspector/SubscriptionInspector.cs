/*
 * Obtains license data for the native converter. ValidateSubscription consumes a feature license
 * through the server connection, then fetches that license's additional data item and parses a
 * license string and a numeric key out of its XML. Failures during validation are logged and
 * reported as an invalid SubscriptionStructure. Optional logging appends timestamped lines to a
 * file, with a static lock table so inspectors sharing one path write one at a time.
 */
using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using Aras.IOM;
using Aras.Net;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Concurrent;

namespace Aras.ConversionFramework.Converter.Hoops.Inspector
{
    [Guid("E8612681-45F8-4574-A903-EE93FC4B525E")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [SuppressMessage("Microsoft.Interoperability", "CA1409:ComVisibleTypesShouldBeCreatable")]
    public class SubscriptionInspector : ISubscriptionInspector
    {
        /// <summary>
        /// Feature name sent when consuming a license.
        /// </summary>
        const string featureName = "Aras.CADConverter3";
        Innovator innovator;

        string logPath;
        bool doLog;

        /// <summary>
        /// A null or empty LogPath turns logging off. Otherwise "License.log" is appended, so
        /// C:\w\log becomes C:\w\logLicense.log, and a lock object is registered for that path.
        /// TryAdd keeps the first object for a known path, so all inspectors on it share one lock.
        /// </summary>
        internal SubscriptionInspector(IServerConnection connection, string LogPath)
        {
            if (string.IsNullOrEmpty(LogPath))
            {
                doLog = false;
            }
            else
            {
                 logPath = LogPath + "License.log";
                opScope.TryAdd(logPath, new object());
                doLog = true;
            }
            this.innovator = new Innovator(connection);
        }

        /// <summary>
        /// Returns the id of the consumed license, which GetAdditionalLicenseData uses to query its
        /// data.
        /// </summary>
        protected virtual string ConsumeLicense()
        {
            return this.innovator.ConsumeLicense(featureName);
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Aras.ConversionFramework.Converter.Hoops.Inspector.SubscriptionInspector.WriteLog(System.String)")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "RendaRel")]
        public ISubscriptionStructure ValidateSubscription()
        {
            try
            {
                this.WriteLog("Consume RendaRel data was started.");
                // The license must be consumed first, because its id selects the item queried
                // next.
                string licenseId = this.ConsumeLicense();
                this.WriteLog("Consume RendaRel data was completed.");
                return this.GetAdditionalLicenseData(licenseId);
            }
            catch (Exception e)
            {
                // An exception from consuming or from the lookup, including the wrapped format
                // error, is logged by message and becomes validity false, key 0 and an empty
                // license.
                this.WriteLog(e.Message);
                return new SubscriptionStructure(false);
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.Convert.ToInt32(System.String)")]
        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]
        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "additionalLicenseData")]
        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.String.Format(System.String,System.Object)")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Aras.ConversionFramework.Converter.Hoops.Inspector.SubscriptionInspector.WriteLog(System.String)")]
        internal SubscriptionStructure GetAdditionalLicenseData(string licenseId)
        {
            this.WriteLog("Getting additional license data was started");

            XmlDocument adddidionalLicenseDataXml = XmlHelper.CreateXmlDocument();

            // Queries the item by id, selecting only the additional data property.
            Item featureLicense = innovator.newItem("Feature License", "get");
            featureLicense.setProperty("id", licenseId);
            featureLicense.setAttribute("select", "additional_license_data");
            try
            {
                // An error result becomes an exception that is not wrapped by the format handler
                // below. The completion line is logged either way.
                featureLicense = featureLicense.apply();

                if (featureLicense.isError())
                {
                    throw new Exception(String.Format("Error getting additionalLicenseData: {0}", featureLicense.getErrorString()));
                }
            }
            finally
            {
                this.WriteLog("Getting additional license data was completed.");
            }

            try
            {
                this.WriteLog("Processing of additional license data was started.");
                // Expects a data root holding a license element chosen by its id attribute, with
                // license text and key child elements; a key text of "42" gives Key 42. A missing
                // node causes a NullReferenceException and a non-numeric key a FormatException.
                // Both are rethrown with the invalid-format message.
                XmlHelper.LoadXml(adddidionalLicenseDataXml, featureLicense.getProperty("additional_license_data"));
                var hoops2018Node = adddidionalLicenseDataXml.SelectSingleNode("data/license[@id='hoops2018']");

                var licenseNode = hoops2018Node.SelectSingleNode("HoopsLicense");
                var keyNode = hoops2018Node.SelectSingleNode("LicenseKey");

                return new SubscriptionStructure(true, Convert.ToInt32(keyNode.InnerText), licenseNode.InnerText);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format(CultureInfo.InvariantCulture, "Additional license data had invalid format: {0}", e.Message));
            }
            finally
            {
                this.WriteLog("Processing of additional license data was completed.");
            }
        }

        /// <summary>
        /// Opens, appends to and closes the file for each message under that path's lock, so lines
        /// from concurrent inspectors do not interleave.
        /// </summary>
        private void WriteLog(string message)
        {
            if (doLog)
            {
                lock (opScope[logPath])
                {
                    using (StreamWriter sw = new StreamWriter(logPath, true))
                    {
                        sw.WriteLine(DateTime.Now + ": " + message);
                    }
                }
            }
        }

        /// <summary>
        /// Shared by all instances and threads, holding one lock object per log file path.
        /// </summary>
        static ConcurrentDictionary<string, object> opScope = new ConcurrentDictionary<string, object>();
    }
}
