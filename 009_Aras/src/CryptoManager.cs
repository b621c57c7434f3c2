/*
 * Recovers plain text that was encrypted with an RSA private key, using only the public key from
 * Provider.RsaPublicKeyXmlString. Instances are cached per id in a static concurrent dictionary,
 * and every instance holds that same key. DecryptWithPublicKey first checks that the assembly
 * holding Provider has the same version as this one. It then splits the input on '|',
 * Base64-decodes each piece, runs raw modular exponentiation with the public exponent through
 * PublicDecryption, and joins the UTF-8 results.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Aras.OAuth.Configuration;
using Aras.OAuth.TokenValidation;
using Teltera.AdHoc;
using Aras.IOM;
using System.Web;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Concurrent;
using CryptoKey;

class CryptoManager
{
    /// <summary>
    /// Public key in RSA XML form; a fresh RSACryptoServiceProvider loads it on each decryption
    /// call.
    /// </summary>
    private readonly string _rsaXmlString;
    private static readonly ConcurrentDictionary<string, CryptoManager> ConcurrentDictionary = new ConcurrentDictionary<string, CryptoManager>();

    public static CryptoManager GetCryptoManager()
    {
        return GetCryptoManager(string.Empty);
    }

    public static CryptoManager GetCryptoManager(string id)
    {
        CryptoManager cryptoManager;
        if (!ConcurrentDictionary.TryGetValue(id, out cryptoManager))
        {
            cryptoManager = new CryptoManager(Provider.RsaPublicKeyXmlString);
            // If another thread added the id first, TryAdd fails and that thread's instance is
            // read back, so every caller for one id gets the same object.
            if (!ConcurrentDictionary.TryAdd(id, cryptoManager))
            {
                ConcurrentDictionary.TryGetValue(id, out cryptoManager);
            }
        }

        return cryptoManager;
    }

    private CryptoManager(string rsaXmlString)
    {
        _rsaXmlString = rsaXmlString;
    }

    /// <exception cref="ArgumentNullException">encryptedData is null.</exception>
    /// <exception cref="InvalidOperationException">CryptoKey assembly version doesn’t correspond to the application version.</exception>
    internal string DecryptWithPublicKey(string encryptedData)
    {
        if (String.IsNullOrEmpty(encryptedData))
        {
            throw new ArgumentNullException("encryptedData");
        }
        EnsureCorrectVersionOfCryptoKeyAssembly();

        // Pieces are decrypted separately and concatenated; for "A|B|" the trailing empty piece is
        // dropped and the result is decrypt(A) followed by decrypt(B).
        var serverIds = encryptedData.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        var sb = new StringBuilder();

        using (var rsa = new System.Security.Cryptography.RSACryptoServiceProvider())
        {
            rsa.FromXmlString(_rsaXmlString);

            foreach (string serverId in serverIds)
            {
                var buffer = Convert.FromBase64String(serverId);
                buffer = PublicDecryption(rsa, buffer);
                string decryptedServerId = Encoding.UTF8.GetString(buffer);
                sb.Append(decryptedServerId);
            }
        }

        return sb.ToString();
    }

    private static void EnsureCorrectVersionOfCryptoKeyAssembly()
    {
        var cryptoTypeAssembly = typeof(Provider).Assembly;
        // GetExecutingAssembly is the assembly holding this class, so both assemblies must carry
        // identical version numbers or decryption is refused.
        var appVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        var cryptoKeyVersion = cryptoTypeAssembly.GetName().Version;

        if (cryptoKeyVersion != appVersion)
        {
            throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} version ({1}) does not match with the application version ({2})", cryptoTypeAssembly.GetName().Name, cryptoKeyVersion, appVersion));
        }
    }

    /// <exception cref="ArgumentNullException">cipherData is null.</exception>
    private static byte[] PublicDecryption(System.Security.Cryptography.RSA rsa, byte[] cipherData)
    {
        if (cipherData == null)
        {
            throw new ArgumentNullException("cipherData");
        }

        // The cipher bytes are read as a little-endian signed integer, then raised to the public
        // exponent modulo the public modulus.
        var cipher = new System.Numerics.BigInteger(cipherData);
        var rsaParameters = rsa.ExportParameters(false);
        var exponent = GetBig(rsaParameters.Exponent);
        var modulus = GetBig(rsaParameters.Modulus);

        var encryptedModular = System.Numerics.BigInteger.ModPow(cipher, exponent, modulus);

        // ToByteArray is little-endian, so dropping its last element removes the most significant
        // byte. RemovePadding then drops the next four from that end, and the reverse turns the
        // rest into big-endian order: a 10-byte result leaves 9, then 5 bytes.
        var temp = encryptedModular.ToByteArray();
        var decrypted = new byte[temp.Length - 1];
        Array.Copy(temp, decrypted, decrypted.Length);

        decrypted = RemovePadding(decrypted);

        Array.Reverse(decrypted);

        return decrypted;
    }

    private static System.Numerics.BigInteger GetBig(byte[] data)
    {
        // RSAParameters hold big-endian unsigned bytes while BigInteger reads little-endian two's
        // complement, so a copy is reversed and a zero high byte appended to keep the value
        // positive; the caller's array is left unchanged.
        var copiedData = (byte[])data.Clone();
        Array.Reverse(copiedData);
        var tempData = new byte[copiedData.Length + 1];
        Array.Copy(copiedData, tempData, copiedData.Length);

        return new System.Numerics.BigInteger(tempData);
    }

    private static byte[] RemovePadding(byte[] data)
    {
        var temp = new byte[data.Length - 4];
        Array.Copy(data, temp, temp.Length);
        return temp;
    }
}
