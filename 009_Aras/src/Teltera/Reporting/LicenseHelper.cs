using System;
using Aras.IOME;
using Aras.Net;

namespace Aras.Teltera.Reporting
{
    public enum ItemTypeMode
    {
        Featured,
        All,
        Advanced
    }

    /// <summary>
    /// Interface for the entity accepting the license data
    /// </summary>
    interface ILicenseDataApplier
    {
        void ApplyLicenseData(string data);
    }

    #region Implementation

    static internal class LicenseHelper
    {
        /// <summary>
        /// Only the key element whose telteraVersion attribute matches this exact value is read.
        /// </summary>
        private const string TelteraVersionKey = "key[@telteraVersion = '6.10.0.28']";
        /// <summary>
        /// Gets license additional data from Additional_License_Data property of SelfReportingLicenseData item type
        /// and decrypts it with Innovator Public Key,
        /// applies to the entity implementing ILicenseDataApplier interface
        /// </summary>
        /// <param name="licenseDataConsumer">The component consuming the license data</param>
        /// <param name="licenseDataApplier">The component applying the license data</param>
        /// <returns>Decrypted license data</returns>
        public static string ApplyLicenseData(ILicenseDataConsumer licenseDataConsumer, ILicenseDataApplier licenseDataApplier)
        {
            if (licenseDataConsumer == null)
            {
                throw new ArgumentNullException("licenseDataConsumer");
            }
            if (licenseDataApplier == null)
            {
                throw new ArgumentNullException("licenseDataApplier");
            }

            var result = licenseDataConsumer.RetrieveLicenseData();

            // A missing license is not an error here: the consumer reacts and null is returned
            // without calling the applier.
            if (result.isError())
            {
                if (result.getErrorCode().Contains("FeatureHasNoLicensesException"))
                {
                    licenseDataConsumer.NoLicenseDataAction();
                    return null;
                }
                throw new ItemErrorException(result);
            }

            // The property holds XML; the encrypted key is one element inside it.
            var encryptedLicenseData = result.getProperty("additional_license_data");
            if (String.IsNullOrEmpty(encryptedLicenseData))
            {
                throw new InvalidOperationException("Additional License Data is empty");
            }
            // When no matching version key exists, an empty string goes to decryption.
            var decryptedData = DecryptKey(GetEncryptedLicense(encryptedLicenseData));
            
            // The applier gets the data before it is returned, so a throwing applier stops the
            // return.
            licenseDataApplier.ApplyLicenseData(decryptedData);

            return decryptedData;
        }

        internal static string DecryptKey(string encryptedData)
        {
            return CryptoManager.GetCryptoManager().DecryptWithPublicKey(encryptedData);
        }

        internal static string GetEncryptedLicense(string additionalLicenseData)
        {
            var doc = XmlHelper.CreateXmlDocument();
            XmlHelper.LoadXml(doc, additionalLicenseData);
            
            // Looked up relative to the root element, so the key must be a direct child of it.
            var masterVersionKey = doc.DocumentElement.SelectSingleNode(TelteraVersionKey);
            if (masterVersionKey == null)
            {
                return String.Empty;
            }
            return masterVersionKey.InnerText;
        }
    }

    #endregion

    }
