/*
 * Turns an upload request for one file chunk into a view model. It takes the file id from the
 * query string, the file name from Content-Disposition, the range from RangeBinder and the total
 * length from Content-Range, and only then reads the whole body. Missing or malformed metadata
 * returns false. A checksum mismatch, a bad checksum or an unsupported checksum type throws
 * instead.
 */
using Aras.Cryptography;
using Aras.Server.Vault.Exceptions;
using Aras.Server.Vault.HttpMethodController;
using Aras.Server.Vault.Utils;
using System;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Web;

namespace Aras.Server.Vault.ModelBinding
{
    internal static class FileUploadInfoViewModelBinder
    {
        private static byte[] GetRequestContentBytes(IHttpRequest request)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Copies the stream from its current position to the end into memory, so the whole
                // chunk is held as one array.
                request.InputStream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private static bool ValidateHashEqualityByType(
            string type,
            string checksum,
            byte[] data)
        {
            // Only this type name is accepted; any other value, including null or empty, throws
            // NotSupportedException.
            if (!string.IsNullOrEmpty(type) &&
                type.Equals("xxHashAsUInt32AsDecimalString"))
            {
                // NumberStyles.None allows decimal digits only, with no sign or whitespace, so
                // "4294967295" parses but " 12" or "-1" does not.
                if (!uint.TryParse(
                    checksum,
                    System.Globalization.NumberStyles.None,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out uint hash))
                {
                    throw new ModelBindingException("Parsing error, checksum is not valid string representation of UInt32");
                }

                // GetBytes follows the machine's byte order, so on little-endian hosts 1 becomes
                // {01,00,00,00}. A match needs the same layout as the hash output.
                byte[] hashAsByteArray = BitConverter.GetBytes(hash);

                IHashAlgorithmBuilder xxHash32Builder = new XxHash32AlgorithmBuilder();
                IHashAlgorithm xxHash32 = xxHash32Builder.Build();
                byte[] dataHashInBytes = xxHash32.ComputeHash(data);
                bool isValid = hashAsByteArray.SequenceEqual(dataHashInBytes);

                return isValid;
            }
            else
            {
                throw new NotSupportedException(
                    $"Checksum Type '{type}' is not supported");
            }
        }

        public static bool Bind(
            IHttpRequest request, out FileUploadInfoViewModel fileUploadInfoViewModel)
        {
            // Set first so that every false return leaves the out value null.
            fileUploadInfoViewModel = null;

            string fileId = request.QueryString["fileId"];
            if (string.IsNullOrEmpty(fileId))
            {
                return false;
            }

            string contentDisposition = request.Headers["Content-Disposition"];
            if (!ContentDispositionHeaderValue.TryParse(
                contentDisposition, out ContentDispositionHeaderValue contentDispositionHeaderValue))
            {
                return false;
            }

            // The encoded filename* parameter wins over the plain filename when both are present.
            string filename = contentDispositionHeaderValue.FileNameStar ?? contentDispositionHeaderValue.FileName;
            filename = HeaderUtilities.RemoveQuotes(filename);

            if (string.IsNullOrEmpty(filename))
            {
                return false;
            }

            if (!RangeBinder.Bind(request, out Range range))
            {
                return false;
            }

            string contentRange = request.Headers["Content-Range"];
            if (!ContentRangeHeaderValue.TryParse(
                contentRange, out ContentRangeHeaderValue contentRangeHeaderValue))
            {
                return false;
            }

            if (contentRangeHeaderValue.Length == null)
            {
                return false;
            }

            string checksum = request.Headers["Aras-Content-Range-Checksum"];
            string checksumType = request.Headers["Aras-Content-Range-Checksum-Type"];

            byte[] data = GetRequestContentBytes(request);

            // Either header alone triggers validation. A checksum without a type throws
            // NotSupportedException, and a type without a checksum fails parsing.
            if (!string.IsNullOrEmpty(checksum) || !string.IsNullOrEmpty(checksumType))
            {
                bool isValid = ValidateHashEqualityByType(checksumType, checksum, data);
                if (!isValid)
                {
                    throw new ModelBindingException("File chunk checksum mismatch");
                }
            }

            fileUploadInfoViewModel = new FileUploadInfoViewModel
            {
                FileId = fileId,
                FileName = filename,
                Range = range,
                TotalLength = contentRangeHeaderValue.Length.Value,
                Data = data
            };
            return true;
        }
    }
}
