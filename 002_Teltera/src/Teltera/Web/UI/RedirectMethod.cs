/*
 * Two redirect methods: Window is 0 and Frame is 1.
 */
namespace Teltera.Web.UI
{
    public enum RedirectMethod
    {
        Window,
        Frame
    }
}
