/*
 * Wraps one of two EvoPdf HTML-to-image converters: an in-process converter or a client for a
 * remote conversion service. The constructor picks one by whether a service config is passed, and
 * every later member branches on _iAmOnAzure to forward to whichever was created. Callers
 * construct the object, set canvas size and clipping as needed, then call
 * ConvertHtmlToImageObject, which returns a System.Drawing Image on either path.
 */
using System.Drawing;
using System.IO;

namespace Teltera.AdHoc
{
    internal class GenericHtmlToImageConverter
    {
        /// <summary>
        /// True only when the constructor received a service config; it decides which of the two
        /// converter fields is non-null, and the other field stays null for the object's lifetime.
        /// </summary>
        private bool _iAmOnAzure;
        private EvoPdf.HtmlToImageConverter _converter;
        private EvoPdf.HtmlToPdfClient.HtmlToImageConverter _azureConverter;
        /// <summary>
        /// Sets the viewer width and height the HTML is laid out in, on whichever converter is
        /// active.
        /// </summary>
        internal void SetCanvasSize(int width, int height)
        {
            if (_iAmOnAzure)
            {
                _azureConverter.HtmlViewerWidth = width;
                _azureConverter.HtmlViewerHeight = height;
            }
            else
            {
                _converter.HtmlViewerWidth = width;
                _converter.HtmlViewerHeight = height;
            }
        }
        internal bool ClipHtmlView
        {
            get
            {
                return _iAmOnAzure
                    ? _azureConverter.ClipHtmlView
                    : _converter.ClipHtmlView;
            }
            set
            {
                if (_iAmOnAzure)
                    _azureConverter.ClipHtmlView = value;
                else
                    _converter.ClipHtmlView = value;
            }
        }

        internal Image ConvertHtmlToImageObject(string html)
        {
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodCallNote,
                GetType().Name, "ConvertHtmlToImageObject");
            Image result;
            if (_iAmOnAzure)
            {
                Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddSimpleMessage,
                    "Performing conversion on Azure...");
                _azureConverter.NavigationTimeout = AdHocSettings.ChartToImageTimeout;
                // The service returns PNG bytes; GDI+ needs the source stream open for as long as
                // an image read from it lives, so the decoded image is copied into a new Bitmap,
                // letting the stream and decoded image be disposed here.
                using (MemoryStream ms = new MemoryStream(_azureConverter.ConvertHtml(
                        html, null, EvoPdf.HtmlToPdfClient.ImageType.Png
                )))
                using (Image decoded = Image.FromStream(ms))
                    result = new Bitmap(decoded);
            }
            else
            {
                Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddSimpleMessage,
                    "Performing conversion on local machine...");
                _converter.NavigationTimeout = AdHocSettings.ChartToImageTimeout;
                // The local path passes the internal base URL so relative references in the HTML
                // can resolve; the service call above passes null instead.
                result = _converter.ConvertHtmlToImageObject(html,
                    Toolkits.RequestToolkit.GetInternalBaseUrl()
                );
            }
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote,
                GetType().Name, "ConvertHtmlToImageObject",
                LogCommand.AddVariableBaseDesc, "result", result, false);
            return result;
        }
        /// <summary>
        /// A null config selects the local converter, anything else the service client. Both
        /// branches apply the same license key and rendering settings, so a setting changed in one
        /// branch should be changed in the other to keep output alike.
        /// </summary>
        internal GenericHtmlToImageConverter(Teltera.AdHoc.EvoPdfAzureCloudServiceConfig azureConfig)
        {
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodCallNote,
                GetType().Name, "Constructor");
            if (azureConfig == null)
            {
                Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddSimpleMessage,
                    "Initializing converter for local machine");
                _converter = new EvoPdf.HtmlToImageConverter();
                _converter.LicenseKey = KeyStorage.GetKey("EvoKey");
                _converter.ConversionDelay = 5;
                _converter.Enable3DTransformations = true;
                _converter.EnableAccelerated2DCanvas = false;
                _converter.EnableWebGL = true;
                _converter.ExtensionsEnabled = true;
                _converter.ManualTriggeringConversionDelay = 5;
            }
            else
            {
                Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddSimpleMessage,
                    "Initializing converter for Azure");
                _iAmOnAzure = true;
                _azureConverter = new EvoPdf.HtmlToPdfClient.HtmlToImageConverter(
                    azureConfig.WebServiceIp, azureConfig.WebServicePort
                );
                // The service password is sent only when one is configured; an empty or null
                // password leaves the client's default.
                if (!string.IsNullOrEmpty(azureConfig.WebServicePassword))
                    _azureConverter.ServicePassword = azureConfig.WebServicePassword;
                _azureConverter.LicenseKey = KeyStorage.GetKey("EvoKey");
                _azureConverter.ConversionDelay = 5;
                _azureConverter.Enable3DTransformations = true;
                _azureConverter.EnableAccelerated2DCanvas = false;
                _azureConverter.EnableWebGL = true;
                _azureConverter.ExtensionsEnabled = true;
                _azureConverter.ManualTriggeringConversionDelay = 5;
            }
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote,
                GetType().Name, "Constructor");
        }
    }
}
