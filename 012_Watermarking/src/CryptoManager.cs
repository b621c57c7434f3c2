/*
 * Decrypts text that was encrypted with the RSA private key, using the public key that the
 * CryptoKey assembly provides. Instances are cached per id in a static concurrent dictionary, and
 * each instance holds the key's XML. Decryption requires the CryptoKey assembly version to equal
 * the executing assembly's version. The input is split on "|" into Base64 chunks. Each chunk is
 * raised to the public exponent modulo the modulus with BigInteger, trimmed, reversed and decoded
 * as UTF-8, and the decoded chunks are concatenated.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Numerics;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

using CryptoKey;

internal class CryptoManager
{
    private readonly string _rsaXmlString;

    /// <summary>
    /// Caches one instance per id for the process; every id gets the same Provider public key.
    /// </summary>
    private static readonly ConcurrentDictionary<string, CryptoManager> ConcurrentDictionary = new ConcurrentDictionary<string, CryptoManager>();

    public static CryptoManager GetCryptoManager()
    {
        return CryptoManager.GetCryptoManager(string.Empty);
    }

    public static CryptoManager GetCryptoManager(string id)
    {
        CryptoManager cryptoManager = null;
        // If two threads race, TryAdd fails for the loser, which then reads the winner's instance,
        // so both callers end up sharing one instance.
        if (!CryptoManager.ConcurrentDictionary.TryGetValue(id, out cryptoManager))
        {
            cryptoManager = new CryptoManager(Provider.RsaPublicKeyXmlString);
            if (!CryptoManager.ConcurrentDictionary.TryAdd(id, cryptoManager))
            {
                CryptoManager.ConcurrentDictionary.TryGetValue(id, out cryptoManager);
            }
        }

        return cryptoManager;
    }

    private CryptoManager(string rsaXmlString)
    {
        this._rsaXmlString = rsaXmlString;
    }

    internal string DecryptWithPublicKey(string encryptedData)
    {
        if (string.IsNullOrEmpty(encryptedData))
        {
            throw new ArgumentNullException("encryptedData");
        }

        EnsureCorrectVersionOfCryptoKeyAssembly();

        // Empty segments, such as those made by a trailing "|", are skipped.
        var encryptedDataDynamicByteLengthList = encryptedData.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
        var decryptedTextBuilder = new StringBuilder();

        using (var rsa = new RSACryptoServiceProvider())
        {
            rsa.FromXmlString(this._rsaXmlString);

            foreach (var dynamicByteLengthDataString in encryptedDataDynamicByteLengthList)
            {
                var encryptedDataDynamicByteLength = Convert.FromBase64String(dynamicByteLengthDataString);

                encryptedDataDynamicByteLength = CryptoManager.PublicDecryption(rsa, encryptedDataDynamicByteLength);

                var decryptedData = Encoding.UTF8.GetString(encryptedDataDynamicByteLength);

                decryptedTextBuilder.Append(decryptedData);
            }
        }

        return decryptedTextBuilder.ToString();
    }

    private static void EnsureCorrectVersionOfCryptoKeyAssembly()
    {
        var cryptoKeyAssembly = typeof(Provider).Assembly;
        var thisAssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
        var cryptoKeyAssemblyVersion = cryptoKeyAssembly.GetName().Version;
        // Any version difference throws InvalidOperationException before a key is used.
        if (cryptoKeyAssemblyVersion != thisAssemblyVersion)
        {
            var message = string.Format(CultureInfo.InvariantCulture, "{0} version ({1}) does not match with the application version ({2})", cryptoKeyAssembly.GetName().Name, cryptoKeyAssemblyVersion, thisAssemblyVersion);
            throw new InvalidOperationException(message);
        }
    }

    private static byte[] PublicDecryption(RSA rsa, byte[] cipherData)
    {
        if (cipherData == null)
        {
            throw new ArgumentNullException("cipherData");
        }

        // Chunk bytes are read as a little-endian BigInteger, which is the order BigInteger's
        // byte-array constructor expects.
        var p = new BigInteger(cipherData);
        var rsaParams = rsa.ExportParameters(false);
        var exp = CryptoManager.GetBig(rsaParams.Exponent);
        var mod = CryptoManager.GetBig(rsaParams.Modulus);
        // Raising to the public exponent modulo the modulus undoes a private-key operation.
        var res = BigInteger.ModPow(p, exp, mod);

        var resultTransforms = res.ToByteArray();

        // Drops the last little-endian byte of the result.
        var data = new byte[resultTransforms.Length - 1];
        Array.Copy(resultTransforms, data, data.Length);

        data = CryptoManager.RemovePadding(data);

        // Reversing turns the little-endian remainder back into the original byte order before
        // UTF-8 decoding.
        Array.Reverse(data);

        return data;
    }

    /// <summary>
    /// RSAParameters hold big-endian unsigned bytes; reversing them and appending a zero high byte
    /// makes BigInteger read a positive value.
    /// </summary>
    private static BigInteger GetBig(byte[] data)
    {
        var dataCopy = (byte[])data.Clone();
        Array.Reverse(dataCopy);
        var res = new byte[dataCopy.Length + 1];
        Array.Copy(dataCopy, res, dataCopy.Length);
        var big = new BigInteger(res);

        return big;
    }

    /// <summary>
    /// Removes the final 4 bytes of the little-endian array, which become the leading 4 bytes once
    /// the caller reverses it.
    /// </summary>
    private static byte[] RemovePadding(byte[] data)
    {
        var res = new byte[data.Length - 4];
        Array.Copy(data, res, res.Length);

        return res;
    }
}
