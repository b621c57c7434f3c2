using System.Web;
using System.Drawing.Imaging;
using System.Drawing;
using System.Web.UI;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Teltera.AdHoc
{
    /// <summary>
    /// Called if an error occurs during the image generation.
    /// </summary>
    /// <param name="context">The request context.</param>
    /// <param name="message">An error message.</param>
    /// <param name="bmp">The Bitmap image that would have been returned.</param>
    public delegate void ErrorHandler(HttpContext context, string message, Bitmap bmp);
    /// <summary>
    /// Receives the finished picture together with the report it was rendered from, so the handler
    /// can process or send the result for that request.
    /// </summary>
    public delegate void HtmlToPictureRendererDelegate(HttpContext context, Bitmap bmp, Report report);

}
