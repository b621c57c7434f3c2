/*
 * Opens a read stream on Url through WebClientWithCookie and disposes it unread. Any failure,
 * including a malformed Url, is logged with the URL rather than thrown.
 */
using System;
using Teltera.AdHoc.Toolkits;

namespace AdHoc.Reports.Thumbnails

{
    class RequestSender
    {
        public string Url;

        public void SendWebRequest()
        {
            try
            {
                using (var wc = new WebClientWithCookie())
                {
                    using (wc.OpenRead(new Uri(Url)))
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                Teltera.AdHoc.Log.Logger.Error(Url, ex);
            }
        }
    }
}
