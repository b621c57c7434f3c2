/*
 * Exposes three script-callable web methods that hand their work to other components: one stores
 * update information against a server version, and two build XML views of a directory for an image
 * browser.
 */
using System.Web;
using System.Xml;
using System.Diagnostics.CodeAnalysis;
using System;
using System.Web.UI;
using System.Web.Services;
using Aras.Client.Core.ImageBrowser;
using Aras.Common.Service;
using Aras.VeracodeAttributes;
using System.Web.Script.Services;

namespace Aras.Client.Core
{
  [WebService(Namespace = "http://notifications.example/Notifications")]
  [ScriptService]
  public class InnovatorClientService
  {
    [WebMethod]
    public StatusCode StoreToVersionFile(UpdateInfo updateInfo, string serverVersion)
    {
      // new Version throws if serverVersion is null or not a valid version string, so
      // VersionConfig is not reached in that case.
      return VersionConfig.StoreToVersionFile(updateInfo, new Version(serverVersion));
    }

    [WebMethod]
    [ScriptMethod(ResponseFormat = ResponseFormat.Xml)]
    [SuppressMessage("Microsoft.Design", "CA1059")]
    public XmlNode GetXmlForImageBrowserDirectoryViewer(string path)
    {
      var viewer = new DirectoryViewer(path);
      var xmlDocument = viewer.GetView();
      return xmlDocument;
    }

    [WebMethod]
    [ScriptMethod(ResponseFormat = ResponseFormat.Xml)]
    public ImageBrowserViewData GetDataForImageViewer(string path)
    {
      var iconsModeViewer = new DirectoryFilesViewer(path, ViewMode.Icons);
      var detailsModeViewer = new DirectoryFilesViewer(path, ViewMode.Details);
      // The same path is rendered twice: the details view is passed as a whole document, while the
      // icons view contributes only the inner XML of its root element.
      return new ImageBrowserViewData(detailsModeViewer.GetView(), iconsModeViewer.GetView().DocumentElement.InnerXml);
    }
  }
}
