/*
 * Adds configured response headers to ASP.NET responses, based on each response's content type.
 * The "mimeTypeModule" configuration section holds mimeType entries keyed by their value, and each
 * entry holds headers keyed by name. The module hooks PreSendRequestHeaders and reads the section
 * on every request. It applies the headers of each entry whose value equals the response
 * ContentType, and uses the "*" entry only when none matches. Configured values are merged into
 * existing semicolon-separated header values, and the Content-Security-Policy headers are removed
 * once Content-Disposition contains attachment.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web;

namespace Aras.Vault.Core
{
    public class MimeTypeModuleConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// The empty property name together with IsDefaultCollection puts the mimeType elements
        /// directly inside the section element, with no wrapper element.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true, IsKey = false, IsRequired = false)]
        public MimeTypes MimeTypeCollection
        {
            get
            {
                return (MimeTypes)this[string.Empty];
            }
        }
    }

    /// <summary>
    /// BasicMap collections list their items under their own element name, "mimeType", rather than
    /// with add, remove and clear tags.
    /// </summary>
    [ConfigurationCollection(typeof(MimeType), CollectionType = ConfigurationElementCollectionType.BasicMapAlternate)]
    public class MimeTypes : ConfigurationElementCollection
    {
        internal const string ItemPropertyName = "mimeType";

        public override ConfigurationElementCollectionType CollectionType
        {
            get
            {
                return ConfigurationElementCollectionType.BasicMapAlternate;
            }
        }

        protected override string ElementName
        {
            get
            {
                return ItemPropertyName;
            }
        }

        protected override bool IsElementName(string elementName)
        {
            return (elementName == ItemPropertyName);
        }

        /// <summary>
        /// Entries are keyed by their value attribute, so the "*" fallback is just an entry whose
        /// value is "*".
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((MimeType)element).Value;
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new MimeType();
        }

        public override Boolean IsReadOnly()
        {
            return false;
        }
    }

    public class MimeType : ConfigurationElement
    {
        [ConfigurationProperty("value", IsRequired = true)]
        public string Value
        {
            get
            {
                return (string)this["value"];
            }
        }

        [ConfigurationProperty("headers")]
        public Headers Headers
        {
            get
            {
                return (Headers)this["headers"];
            }
        }
    }

    [ConfigurationCollection(typeof(Header))]
    public class Headers : ConfigurationElementCollection
    {
        /// <summary>
        /// Headers keeps the default collection type, so its entries are written as add elements
        /// carrying name and value attributes.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((Header)element).Name;
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new Header();
        }
    }

    public class Header : ConfigurationElement
    {
        [ConfigurationProperty("value", IsRequired = true)]
        public string Value
        {
            get
            {
                return (string)this["value"];
            }
        }

        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            get
            {
                return (string)this["name"];
            }
        }
    }

    public class MimeTypeModule : IHttpModule
    {
        /// <summary>
        /// Marks the fallback entry, whose headers apply to any content type that no other entry
        /// names.
        /// </summary>
        static string _theRestFileTypesIndicator = "*";
        private static void EndRequestHandler(object sender, EventArgs e)
        {
            HttpApplication application = (HttpApplication)sender;
            // Read on every request; the result is null when the section is not declared, and the
            // apply step then does nothing.
            MimeTypeModuleConfigurationSection mappingsSection = (MimeTypeModuleConfigurationSection)ConfigurationManager.GetSection("mimeTypeModule");

            if (application != null)
            {
                ApplyMimeTypeModuleConfigurationToResponse(new HttpResponseWrapper(application.Context.Response), mappingsSection);
            }
        }

        /// <summary>
        /// Takes HttpResponseBase rather than the live response, so any wrapper or substitute
        /// response can be passed in. Matching is exact ordinal equality: with entries "*" and
        /// "application/pdf", a PDF response gets only the PDF entry's headers.
        /// </summary>
        internal static void ApplyMimeTypeModuleConfigurationToResponse(HttpResponseBase httpResponse, MimeTypeModuleConfigurationSection mappingsSection)
        {
            if (!String.IsNullOrEmpty(httpResponse.ContentType) && mappingsSection != null && mappingsSection.MimeTypeCollection != null)
            {
                string contentType = httpResponse.ContentType;
                bool foundMatch = false;
                MimeType defaultRestExtensionMimeType = null;

                foreach (MimeType mimeMap in mappingsSection.MimeTypeCollection)
                {
                    if (contentType == mimeMap.Value)
                    {
                        SetHeadersForMimeType(httpResponse, mimeMap);
                        foundMatch = true;
                    }
                    else if (!foundMatch && String.Equals(_theRestFileTypesIndicator, mimeMap.Value, StringComparison.OrdinalIgnoreCase))
                    {
                        // Store any match for the rest default extension
                        defaultRestExtensionMimeType = mimeMap;
                    }
                }

                // A "*" entry is remembered only while no match has been found, and it is applied
                // only when the loop ends without any match.
                if (!foundMatch && defaultRestExtensionMimeType != null)
                {
                    SetHeadersForMimeType(httpResponse, defaultRestExtensionMimeType);
                }
            }
        }

        private static void SetHeadersForMimeType(HttpResponseBase httpResponse, MimeType mimeType)
        {
            foreach (Header header in mimeType.Headers)
            {
                string headerValues = httpResponse.Headers.Get(header.Name);
                if (!String.IsNullOrEmpty(headerValues))
                {
                    // "attachment; filename=a.pdf" becomes ["attachment", "filename=a.pdf"]; the
                    // Contains checks on this list are case-sensitive.
                    var testvalues = (from value in headerValues.Split(';') select value.Trim()).ToList();
                    if (!testvalues.Contains(header.Value))
                    {
                        // Assume we want to set the header unless we find a problem
                        bool setHeader = true;
                        // With the existing value "attachment; filename=a.pdf" and a configured
                        // "inline", nothing is added. With "inline;filename=x" and a configured
                        // "attachment", the result is "attachment;filename=x".
                        if (String.Equals("Content-Disposition", header.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            if (String.Equals("inline", header.Value, StringComparison.OrdinalIgnoreCase))
                            {
                                // Only set to inline if it's not specified as attachment
                                if (testvalues.Contains("attachment"))
                                {
                                    setHeader = false;
                                }
                            }
                            else if (String.Equals("attachment", header.Value, StringComparison.OrdinalIgnoreCase))
                            {
                                // trim out any inline settings
                                testvalues.Remove("inline");
                            }
                        }

                        if (setHeader)
                        {
                            // Add in the new setting(s) as the first ones in the value list
                            testvalues.Insert(0, header.Value);
                        }
                    }

                    // The value is rewritten even when nothing was added, so the spaces after
                    // semicolons are dropped.
                    httpResponse.Headers.Set(header.Name, String.Join(";", testvalues));
                }
                else
                {
                    // If the header is absent or empty, the configured value is set as it stands.
                    httpResponse.Headers.Set(header.Name, header.Value);
                }
            }

            // Runs once for each applied mime type, after all of that type's headers have been
            // merged.
            FilterOutHttpResponseHeaders(httpResponse);
        }

        private static void FilterOutHttpResponseHeaders(HttpResponseBase httpResponse)
        {
            string headerValue = httpResponse.Headers.Get("Content-Disposition");
            // Parts are not trimmed, so only a part that equals "attachment" exactly, ignoring
            // case, counts. The merge above places an added value first, where it has no leading
            // space.
            if (!String.IsNullOrEmpty(headerValue) && headerValue.Split(';').Contains("attachment", StringComparer.OrdinalIgnoreCase))
            {
                httpResponse.Headers.Remove("Content-Security-Policy");
                httpResponse.Headers.Remove("X-Content-Security-Policy");
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// A null application leaves the module unsubscribed.
        /// </summary>
        public void Init(HttpApplication context)
        {
            if (context != null)
            {
                // PreSendRequestHeaders fires while the headers can still be changed, which is why
                // the handler runs there despite its name.
                context.PreSendRequestHeaders += EndRequestHandler;
            }
        }
    }
}
