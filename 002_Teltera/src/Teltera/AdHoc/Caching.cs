/*
 * Caches generated image content in memory, storing each distinct image body once and mapping any
 * number of IDs to it, and also provides AES helpers for byte buffers and UTF-8 strings.
 * StoreContent hashes the content, records the ID under that hash, and attaches the ID to a
 * matching metadata record or creates a new record. RetrieveContent follows the ID to its hash and
 * record and rebuilds an ImageContentGenerator. Cleanup drops records left unused for more than 30
 * minutes, and StoreContent triggers it at most once per interval. All access goes through one
 * ReaderWriterLockSlim, which is rebuilt after deserialization because it is not serialized.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Teltera.AdHoc;
using Teltera.AdHoc.Toolkits;
using Teltera.Controls;

#endregion

namespace Teltera.AdHoc
{
    //Encapsulates the logic of encrypting/decrypting a buffer
    internal static class CacheCryptography
    {
        //Placeholder: supply the 128-bit key
        private static readonly byte[] aes128Key = new byte[16];
        //Placeholder: supply the 128-bit IV
        private static readonly byte[] aes128Iv = new byte[16];

        /// <summary>
        /// Uses RijndaelManaged with a 128-bit key and its default 128-bit block, CBC mode and
        /// PKCS7 padding, which together match AES-128.
        /// </summary>
        internal static byte[] EncryptBytes(byte[] data)
        {
            byte[] ret;
            using (var msEncrypt = new MemoryStream())
            {
                using (var rijAlg = new RijndaelManaged())
                {
                    rijAlg.KeySize = 128;
                    var encryptor = rijAlg.CreateEncryptor(aes128Key, aes128Iv);
                    var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);
                    csEncrypt.Write(data, 0, data.Length);
                    // FlushFinalBlock writes the padded last block. Without it, ToArray would
                    // return ciphertext missing its final bytes.
                    csEncrypt.FlushFinalBlock();
                }
                ret = msEncrypt.ToArray();
            }
            return ret;
        }

        /// <summary>
        /// Reverses EncryptBytes with the same key and IV. Corrupted input or a padding mismatch
        /// surfaces as a CryptographicException while reading.
        /// </summary>
        internal static byte[] DecryptBytes(byte[] data)
        {
            byte[] ret;
            using (var rijAlg = new RijndaelManaged())
            {
                rijAlg.KeySize = 128;
                var decryptor = rijAlg.CreateDecryptor(aes128Key, aes128Iv);
                using (var msDecrypt = new MemoryStream(data))
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        var collection = new List<byte>();
                        // Reads one byte at a time until ReadByte returns -1 at the end of the
                        // stream, because the plaintext length is known only once the padding has
                        // been removed.
                        var i = csDecrypt.ReadByte();
                        while (i >= 0)
                        {
                            collection.Add((byte) i);
                            i = csDecrypt.ReadByte();
                        }
                        ret = collection.ToArray();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Encodes as UTF-8 before encrypting; DecryptUtf8String decodes the same way, so the pair
        /// round-trips any string.
        /// </summary>
        internal static byte[] EncryptUtf8String(string s)
        {
            return EncryptBytes(Encoding.UTF8.GetBytes(s));
        }

        internal static string DecryptUtf8String(byte[] data)
        {
            return Encoding.UTF8.GetString(DecryptBytes(data));
        }
    }

    //Encapsulates the caching logic
    [Serializable]
    internal class CacheObject
    {
        /// <summary>
        /// Serves both as the cleanup interval and as the idle lifetime of a record.
        /// </summary>
        private const int expirationMinutes = 30;
        /// <summary>
        /// Changed only by StoreContent after it runs Cleanup. It is serialized, so a deserialized
        /// cache keeps its old timestamp.
        /// </summary>
        private DateTime lastCleanupTime = DateTime.Now;
        //Sequentially store images once
        private readonly Dictionary<string, ImageSet> imageSets = new Dictionary<string, ImageSet>();
        //Map image IDs to hashes
        private readonly Dictionary<string, string> idToHash = new Dictionary<string, string>();
        //Thread synchronization
        [NonSerialized]
        private ReaderWriterLockSlim locker = new ReaderWriterLockSlim();

        //Encapsulates thread synchronization logic
        // ReSharper disable UnusedMember.Local
        private EntityLocker ReadLock
        {
            // Each read creates a fresh EntityLocker over the shared locker, with false for
            // ReadLock and true for WriteLock; the using statements below dispose it at the end of
            // the block.
            get { return new EntityLocker(false, locker); }
        }

        private EntityLocker WriteLock
        {
            get { return new EntityLocker(true, locker); }
        }
        // ReSharper restore UnusedMember.Local

        internal bool ContainsContent(string id)
        {
            // An ID counts as present only if it maps to a hash, that hash has a set, and a record
            // in the set lists the ID. Cleanup drops records and sets but never idToHash entries,
            // so all three checks are needed.
            using (ReadLock)
            {
                string hash;
                if (!idToHash.TryGetValue(id, out hash))
                    return false;
                ImageSet set;
                if (!imageSets.TryGetValue(hash, out set))
                    return false;
                return set.Records.Any(r => r.Ids.Contains(id));
            }
        }

        internal ImageContentGenerator RetrieveContent(string id)
        {
            using (ReadLock)
            {
                //lookup the hash
                string hash;
                if (!idToHash.TryGetValue(id, out hash))
                    return null; //ID not in cache
                //lookup the set
                ImageSet set;
                if (!imageSets.TryGetValue(hash, out set))
                    return null; //Seems weird that the ID was cached, but not the content
                //Look for a record with the right ID
                foreach (var entry in set.Records)
                {
                    foreach (var s in entry.Ids)
                    {
                        if (s == id)
                        {
                            // Refreshing LastUsed restarts the 30-minute window, so content that
                            // keeps being read survives Cleanup.
                            entry.LastUsed = DateTime.Now;
                            // The result shares the set's image data and takes its file name, type
                            // and display attributes from the matching record.
                            return new ImageContentGenerator(id, set.ImageData, entry.OutputFileName, entry.Type)
                            {
                                Attr = entry.Attr,
                                Height = entry.Height,
                                Href = entry.Href,
                                Width = entry.Width
                            };
                        }
                    }
                }
                return null; //ID in cache, but no record found for it
            }
        }

        internal void StoreContent(ImageContentGenerator toStore)
        {
            //Periodically clean out expired records
            if (DateTime.Now.Subtract(lastCleanupTime).TotalMinutes > expirationMinutes)
            {
                // Cleanup takes WriteLock itself, so it runs before this method's own WriteLock
                // block; a ReaderWriterLockSlim built with the default policy rejects recursive
                // entry.
                Cleanup(false); 
                lastCleanupTime = DateTime.Now;
            }
            //Store the record
            using (WriteLock)
            {
                // Identical content stored under different IDs gives the same hash, so the bytes
                // are kept once. An ID stored again with different content is re-pointed to the
                // new hash.
                var hash = HashingToolkit.GetLiteralHash(toStore.Content);
                //Store the ID->hash
                idToHash[toStore.ID] = hash;
                //Get the set
                ImageSet set;
                if (!imageSets.TryGetValue(hash, out set))
                {
                    set = new ImageSet(toStore.Content);
                    imageSets.Add(hash, set);
                }
                //Check whether this record was already cached
                var record = set.Records.FirstOrDefault(icr => icr.Equals(toStore));
                if (record == null)
                {
                    set.Records.Add(new ImageContentRecord(toStore));
                    return;
                }
                record.Ids.Add(toStore.ID);
            }
        }

        /// <summary>
        /// With eraseAll true, every record is removed; with false, only records idle for more than
        /// expirationMinutes are removed.
        /// </summary>
        internal void Cleanup(bool eraseAll)
        {
            using (WriteLock)
            {
                var now = DateTime.Now;
                //List to keep track of hashes to delete
                var emptyHashes = new List<string>();
                //Go through each hash
                foreach (var kvp in imageSets)
                {
                    //Remove old records
                    var set = kvp.Value;
                    for (var i = 0; i < set.Records.Count; i++)
                    {
                        //eraseAll - clean out all records
                        //!eraseAll - check expiration
                        if (!eraseAll && now.Subtract(set.Records[i].LastUsed).TotalMinutes <= expirationMinutes)
                            continue;
                        // Decrementing i after RemoveAt revisits the slot the next record has
                        // moved into. With records [old, fresh], i=0 removes old, i becomes -1 and
                        // then 0, and fresh is checked.
                        set.Records.RemoveAt(i);
                        i--;
                    }
                    //Add to list of hashes to delete, if all the images it contains are old
                    if (set.Records.Count == 0)
                        emptyHashes.Add(kvp.Key);
                }
                //Delete hashes
                foreach (var s in emptyHashes)
                    imageSets.Remove(s);
            }
        }

        [System.Runtime.Serialization.OnDeserializing]
        private void InstantiateNonSerializedFields(System.Runtime.Serialization.StreamingContext context)
        {
            // locker is NonSerialized, so it is null after deserialization and must be rebuilt
            // before any lock is taken.
            if (locker == null)
                locker = new ReaderWriterLockSlim();
        }
    }
}
