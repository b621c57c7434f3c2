/*
 * Adapts an ASP.NET HttpResponse to IHttpResponse. Header names, header values and the content
 * type go through HeaderUtilities.RemoveCrLf before they reach the response; other members forward
 * directly. TransmitFile checks the path, then uses either the host's file transmission or a
 * manual copy.
 */
using System;
using System.IO;
using System.Web;
using Aras.Server.Vault.Utils;
using Aras.Utils;

namespace Aras.Server.Vault
{
    internal class WrappedHttpResponse : IHttpResponse
    {
        private readonly HttpResponse _response;

        public WrappedHttpResponse(HttpResponse response)
        {
            if (response == null) throw new ArgumentException("Response can't be null");
            _response = response;
        }

        /// <summary>
        /// Carriage returns and line feeds are stripped from both the name and the value, so
        /// neither can start a new header line.
        /// </summary>
        public void AddHeader(string name, string value)
        {
            _response.AddHeader(HeaderUtilities.RemoveCrLf(name), HeaderUtilities.RemoveCrLf(value));
        }

        public void AppendHeader(string name, string value)
        {
            _response.AppendHeader(HeaderUtilities.RemoveCrLf(name), HeaderUtilities.RemoveCrLf(value));
        }

        /// <summary>
        /// Charset is forwarded without any stripping.
        /// </summary>
        public string Charset {
            get { return _response.Charset; }
            set { _response.Charset = value; }
        }

        public void Clear()
        {
            _response.Clear();
        }

        public void ClearHeaders()
        {
            _response.ClearHeaders();
        }

        public string ContentType {
            get { return _response.ContentType; }
            set { _response.ContentType = HeaderUtilities.RemoveCrLf(value); }
        }

        public int Expires {
            get { return _response.Expires; }
            set { _response.Expires = value; }
        }

        public void Flush()
        {
            _response.Flush();
        }

        public TextWriter Output {
            get { return _response.Output; }
            set { _response.Output = value; }
        }

        public int StatusCode {
            get { return _response.StatusCode; }
            set { _response.StatusCode = value; }
        }

        /// <summary>
        /// The path is validated before any file access. Example: for a 1000-byte file, offset 100
        /// and length 200 end at byte 300, before the end of the file, so the manual path seeks to
        /// 100 and copies exactly 200 bytes.
        /// </summary>
        public void TransmitFile(string fileName, long offset, long length)
        {
            FilePathValidation.ValidatePath(fileName);
            // The host's TransmitFile sends on to the end of the file: a part that ends before it is copied, exactly length bytes.
            if (offset + length >= new FileInfo(fileName).Length)
            {
                _response.TransmitFile(fileName, offset, length);
                return;
            }
            using (var file = File.OpenRead(fileName))
            {
                file.Seek(offset, SeekOrigin.Begin);
                var buffer = new byte[81920];
                int read;
                // Each read asks for at most 81920 bytes or whatever length remains, whichever is
                // smaller, so the int cast cannot overflow. The loop stops when length reaches 0
                // or the file ends early.
                while (length > 0 && (read = file.Read(buffer, 0, (int)Math.Min(buffer.Length, length))) > 0)
                {
                    _response.OutputStream.Write(buffer, 0, read);
                    length -= read;
                }
            }
        }
    }
}
