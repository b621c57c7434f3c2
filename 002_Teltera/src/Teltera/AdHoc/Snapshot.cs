/*
 * Holds the inputs and result state of one job that turns HTML into an image of a given width and
 * height, with the result reported through a SnapshotReadyCallback.
 */
using System;
using System.Drawing;
using Teltera.AdHoc;
using Teltera.AdHoc.Toolkits;
using System.Web;
using Teltera.AdHoc.Database;

public delegate void SnapshotReadyCallback(object sender, object result);

namespace Teltera.AdHoc
{
	class SnapshotMakeTask
	{
		/// <summary>
		/// All three status flags start false, and Snapshot starts null.
		/// </summary>
		internal Boolean ReadyToReturn = false;
		internal Boolean Finished = false;
		internal Boolean Success = false;
		internal int Width, Height;
		internal string Html, InnerErrorMsg;
		internal Image Snapshot = null;
		internal SnapshotReadyCallback Callback;
		internal EvoPdfAzureCloudServiceConfig AzureConfig;
        internal HttpContext SourceContext;
        internal string TaskUid;
        internal SnapshotMakeTask(int width, int height, string html, SnapshotReadyCallback callback, EvoPdfAzureCloudServiceConfig azureConfig)
		{
            // Logs entry with the html passed as a base64 value, and logs an exit note at the end.
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodCallNote, nameof(SnapshotMakeTask), "Constructor", LogCommand.AddBase64StringValue, nameof(html), html);
			// Each task gets a new GUID string as its id.
			TaskUid = Guid.NewGuid().ToString();

            // Null html is treated as empty; the text goes through AppendBlockNetworkActivityFlag
            // and gets a saved-from-url comment prefixed before it is stored.
            Html = "<!-- saved from url=(0014)about:internet -->" + HtmlToolkit.AppendBlockNetworkActivityFlag(html ?? "");
            Width = width;
			Height = height;
			Callback = callback;
			AzureConfig = azureConfig;
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote, nameof(SnapshotMakeTask), "Constructor");
		}
	}
}
