/*
 * Moves files between the vault and the local temp folder for a conversion. Downloads look up each
 * file's vault URL, send an authenticated GET and write the body under a per-file-id subfolder.
 * Uploads create a File item id on the client, post an ApplyItem add request together with the
 * file content as a multipart body, and read the stored id from the reply. Both directions go
 * through the HttpServerConnection's SendAuthenticated, so the vault requests carry that
 * connection's credentials.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;
using Aras.IOM;

namespace Aras.ConversionFramework.Utilities
{
    /// <summary>
    /// Downloads files from the vault into the conversion's temp folder and uploads files as new File
    /// items, over the vault's HTTP protocol (GET with dbName/fileID/fileName; multipart ApplyItem with
    /// XMLdata), with the credentials of the conversion's connection.
    /// </summary>
    public class VaultManager : IDisposable
    {
        private readonly HttpServerConnection _connection;
        private readonly Innovator _innovator;
        private readonly string _tempFolder;

        public VaultManager(IServerConnection connection, string tempFolder)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");
            // Only an HttpServerConnection provides SendAuthenticated and the vault URL; any other
            // connection type is refused here.
            _connection = connection as HttpServerConnection;
            if (_connection == null)
                throw new NotSupportedException("The vault is reached through an HTTP server connection only.");
            _innovator = new Innovator(connection);
            _tempFolder = tempFolder;
        }

        private string VaultUrl
        {
            get { return _connection.GetVaultUrl(); }
        }

        /// <summary>Each file id to the file downloaded into &lt;temp folder&gt;/&lt;id&gt;/&lt;file name&gt;.</summary>
        public IDictionary<string, FileInfo> DownloadFiles(IList<string> fileIds)
        {
            if (fileIds == null)
                throw new ArgumentNullException("fileIds");
            var result = new Dictionary<string, FileInfo>();
            foreach (string fileId in fileIds)
            {
                // A duplicate id is downloaded only once and keeps its first entry.
                if (result.ContainsKey(fileId))
                    continue;
                string url = _innovator.getFileUrl(fileId, UrlType.None);
                // Each file gets its own subfolder named by its id, so two files with the same
                // name do not overwrite each other.
                string folder = Path.Combine(_tempFolder, fileId);
                Directory.CreateDirectory(folder);
                // The local name is the unescaped fileName parameter of the URL; 10 is the length
                // of "&fileName=". For example, "...&fileName=a%20b.txt" gives "a b.txt".
                // GetFileName drops any directory part.
                string path = Path.Combine(folder, Path.GetFileName(Uri.UnescapeDataString(url.Substring(url.LastIndexOf("&fileName=", StringComparison.Ordinal) + 10))));
                using (var response = (HttpWebResponse)_connection.SendAuthenticated(() => (HttpWebRequest)WebRequest.Create(url), null))
                using (var stream = response.GetResponseStream())
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        using (var reader = new StreamReader(stream))
                            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "File {0} could not be downloaded ({1}): {2}", fileId, (int)response.StatusCode, reader.ReadToEnd()));
                    }
                    using (var target = File.Create(path))
                        stream.CopyTo(target);
                }
                result.Add(fileId, new FileInfo(path));
            }
            return result;
        }

        /// <summary>Each file to the id of the new File item that holds it.</summary>
        public IDictionary<FileInfo, string> UploadFiles(List<FileInfo> files)
        {
            // With no file type function, the vault chooses each file's type.
            return UploadFiles(files, null);
        }

        /// <summary>As UploadFiles; fileTypeId may name each file's FileType (null: the vault's choice by extension).</summary>
        internal IDictionary<FileInfo, string> UploadFiles(IList<FileInfo> files, Func<FileInfo, string> fileTypeId)
        {
            if (files == null)
                throw new ArgumentNullException("files");
            var result = new Dictionary<FileInfo, string>();
            foreach (FileInfo file in files)
            {
                // The client-generated id serves both as the File item's id in the AML and as the
                // form field name of the file content.
                string fileId = _innovator.getNewID();
                string typeId = fileTypeId == null ? null : fileTypeId(file);
                // SecurityElement.Escape escapes XML special characters in the file name and type
                // id. The file_type element is left out when there is no type id.
                string xmlData = "<ApplyItem><Item type=\"File\" action=\"add\" id=\"" + fileId + "\"><filename>" + SecurityElement.Escape(file.Name) + "</filename>"
                    + (string.IsNullOrEmpty(typeId) ? "" : "<file_type>" + SecurityElement.Escape(typeId) + "</file_type>") + "</Item></ApplyItem>";
                // A random boundary makes a collision with the file's bytes very unlikely.
                string boundary = "----" + Guid.NewGuid().ToString("N");
                string answer;
                using (var response = _connection.SendAuthenticated(() =>
                {
                    var request = (HttpWebRequest)WebRequest.Create(VaultUrl);
                    request.Method = "POST";
                    request.ContentType = "multipart/form-data; boundary=" + boundary;
                    request.Headers["SOAPACTION"] = "ApplyItem";
                    return request;
                }, stream => WriteMultipart(stream, boundary, xmlData, fileId, file)))
                using (var reader = new StreamReader(response.GetResponseStream()))
                    answer = reader.ReadToEnd();
                var doc = new XmlDocument();
                doc.LoadXml(answer);
                XmlNode fault = doc.SelectSingleNode("//*[local-name()='Fault']/faultstring");
                if (fault != null)
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "{0} could not be uploaded: {1}", file.Name, fault.InnerText));
                XmlElement item = doc.SelectSingleNode("//Result/Item[@type='File']") as XmlElement;
                // The id from the server's reply is used when it is present; otherwise the
                // client-generated id is kept.
                result.Add(file, item != null && item.HasAttribute("id") ? item.GetAttribute("id") : fileId);
            }
            return result;
        }

        private static void WriteMultipart(Stream stream, string boundary, string xmlData, string fileId, FileInfo file)
        {
            // UTF-8 without a byte order mark, so no extra bytes come before the first boundary.
            var encoding = new UTF8Encoding(false);
            // The first part carries the AML as XMLdata, and the second part's header introduces
            // the file. Quotes are removed from the file name to keep that header valid.
            byte[] head = encoding.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"XMLdata\"\r\n\r\n" + xmlData + "\r\n--" + boundary
                + "\r\nContent-Disposition: form-data; name=\"" + fileId + "\"; filename=\"" + file.Name.Replace("\"", "") + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            stream.Write(head, 0, head.Length);
            using (var content = file.OpenRead())
                content.CopyTo(stream);
            // The closing boundary ends with "--".
            byte[] tail = encoding.GetBytes("\r\n--" + boundary + "--\r\n");
            stream.Write(tail, 0, tail.Length);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
