using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Aras.Publishing
{
/// <summary>
/// A PublishingResourceManager is responsible for managing the resources downloaded during the convertion process
/// </summary>
public class PublishingResourceManager
{
    /// <summary>
    /// The Cached map of resources downloaded during the conversion.
    /// The Key is the resource path in the document.
    /// The Value is the full path of the downloaded resource in the disk.
    /// </summary>
    private Dictionary<string, string> ResourceCache = new Dictionary<string, string>();

    /// <summary>
    /// A list of resources to be downloaded in the conversion.
    /// We are using this to optimize the download of resources from the vault, since the VaultDownload manager
    /// has a much better performance than downloading files one by one with a webclient
    /// </summary>
    private List<string> RequiredList = new List<string>();

    /// <summary>
    /// The number of cached resources
    /// </summary>
    public int ResourceCount
    {
        get
        {
            return ResourceCache.Count;
        }
    }

    /// <summary>
    /// The Publishing Converter instance
    /// </summary>
    private PublishingConverter Converter;

    /// <summary>
    /// Gets the file name of a cached resource.
    /// </summary>
    /// <param name="resourceLocation">The in-document resource path</param>
    /// <returns>The file name of the resource</returns>
    public string GetResourceFileName(string resourceLocation)
    {
        // An unknown location returns an empty string rather than throwing, so callers must check
        // for empty before using the name.
        if (!ResourceCache.ContainsKey(resourceLocation))
        {
            return string.Empty;
        }

        return ResourceCache[resourceLocation];
    }

    /// <summary>
    /// Gets the relative path based on the input content document url
    /// </summary>
    /// <param name="resourceLocation">a resource url</param>
    /// <returns>The file relative path</returns>
    public string GetResourceRelativePath(string resourceLocation)
    {
        StringBuilder strPath = new StringBuilder();
        // Locations never downloaded yield an empty string, not a path into the resources folder.
        if (ResourceCache.ContainsKey(resourceLocation))
        {
            // The "./Resources/<name>" form only resolves if the output file sits next to the
            // Resources folder, as it does when resources are zipped or rooted at the conversion
            // directory.
            strPath.Append("./").Append("Resources");
            strPath.Append("/").Append(ResourceCache[resourceLocation]);
        }

        return strPath.ToString();
    }

    /// <summary>
    /// Gets the absolute path based on the input resource url
    /// </summary>
    /// <param name="resourceLocation">a resource url</param>
    /// <returns>The file absolute path</returns>
    public string GetResourceAbsolutePath(string resourceLocation)
    {
        StringBuilder strPath = new StringBuilder();
        if (ResourceCache.ContainsKey(resourceLocation))
        {
            // Built from the converter's ResourceDirectory, so the result is valid only while that
            // directory still exists on disk.
            strPath.Append(Converter.ResourceDirectory.FullName);
            strPath.Append(Path.DirectorySeparatorChar).Append(ResourceCache[resourceLocation]);
        }

        return strPath.ToString();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PublishingResourceManager"/> class.
    /// </summary>
    /// <param name="converter">The publishing converter instance</param>
    public PublishingResourceManager(PublishingConverter converter)
    {
        Converter = converter;
    }

    /// <summary>
    /// Adds a resource to the resource download queue
    /// </summary>
    /// <param name="resourceLocation">resource url</param>
    public void AddResourceRequest(string resourceLocation)
    {
        // A location already cached or already queued is skipped, so each resource is downloaded
        // at most once per manager.
        if (!ResourceCache.ContainsKey(resourceLocation) && !RequiredList.Contains(resourceLocation))
        {
            RequiredList.Add(resourceLocation);
        }
    }

    /// <summary>
    /// Downloads the required resources, using the VaultManager and regular HTTP requests.
    /// </summary>
    public void UploadRequiredResources()
    {
        // With nothing queued this does nothing, and the cache is left as it is.
        if (RequiredList.Count > 0)
        {
            var vaultRequiredList = new List<string>();
            foreach (var resource in this.RequiredList)
            {
                //vault file ids
                if (resource.IndexOf("vault:///?fileId=", System.StringComparison.Ordinal) == 0)
                {
                    // Only the bare file id is kept, because the vault manager downloads by id;
                    // the prefix is added back when caching.
                    vaultRequiredList.Add(resource.Substring("vault:///?fileId=".Length));
                }
                else if (resource.IndexOf("../", System.StringComparison.Ordinal) == 0)
                {
                    // A "../" path is taken relative to the client URL. For example,
                    // "../images/a.png" becomes InnovatorClientUrl + "/images/a.png".
                    var aliasImgLocation = Converter.InnovatorClientUrl + "/" + resource.Substring("../".Length);
                    var id = Converter.GenerateFileId();
                    // The extension is taken from the resource path only, ignoring any query or
                    // fragment; a path without a dot gets no extension.
                    var extension = Path.GetExtension(resource.Substring("../".Length).Split('?', '#')[0]);
                    var targetFile = Converter.GenerateConversionFilePath("Resources", id, string.Empty, extension);
                    using (var client = new WebClient())
                    { 
                        // A failed HTTP download throws out of the loop, so the queue is not
                        // cleared and the vault batch is not downloaded.
                        client.DownloadFile(aliasImgLocation, targetFile); 
                    }

                    var downloadedFile = new FileInfo(targetFile);
                    // Only files that really landed on disk are cached, and the cache stores the
                    // file name, not the full path.
                    if (downloadedFile.Exists)
                    {
                        // Dictionary.Add throws if the same location is already cached, which the
                        // check in AddResourceRequest normally prevents.
                        this.ResourceCache.Add(resource, downloadedFile.Name);
                    }
                }
            }

            if (vaultRequiredList.Count > 0)
            {
                // All vault ids are fetched in one batch call. The cast assumes the manager
                // returns a Dictionary keyed by file id.
                Dictionary<string, FileInfo> downloadFiles = (Dictionary<string, FileInfo>)Converter.VaultManager.DownloadFiles(vaultRequiredList);
                foreach (string fileId in downloadFiles.Keys)
                {
                    FileInfo downloadedFile = downloadFiles[fileId];
                    if (downloadedFile.Exists)
                    {
                        string newName = Converter.GenerateConversionFilePath("Resources", fileId, string.Empty, downloadedFile.Extension);
                        // The downloaded file is moved into the Resources folder under its file
                        // id. After MoveTo, downloadedFile.Name is the new name, and that is what
                        // gets cached.
                        downloadedFile.MoveTo(newName);
                        ResourceCache.Add("vault:///?fileId=" + fileId, downloadedFile.Name);
                    }
                }
            }

            // The queue is cleared only after both download passes complete.
            RequiredList.Clear();
        }
    }
}
}
