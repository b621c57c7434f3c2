/*
 * Verifies an UpdateInfo by checking its base64 signature against the UTF-8 bytes of its content
 * with RSA over SHA-1. A null or empty signature returns false, and invalid base64 throws
 * FormatException.
 */
using System;
using System.Text;
using System.Security.Cryptography;

using Aras.Cryptography;
using Aras.Common.Service;

namespace Aras.Common.Cryptography
{
	internal class UpdateInfoCryptoHelper
	{
		private UpdateInfoCryptoHelper() {;}

		internal static bool Verify(UpdateInfo info)
		{
			if (string.IsNullOrEmpty(info.signature))
			{
				return false;
			}

			byte[] signature = Convert.FromBase64String(info.signature);
			byte[] content = Encoding.UTF8.GetBytes(info.content);
			return RSACryptoAlgorithm.VerifyDataSHA1(signature, content);
		}
	}
}
