/*
 * Computes a 32-bit FNV-1a hash over a string's UTF-16 characters, so the result depends only on
 * the text and not on Object.GetHashCode.
 */
using System;

using Teltera.AdHoc;


using AdHoc.Cache;
using AdHoc.Cache.DataCache;
using System.Security.Cryptography;




static class StringHasher    // String inner hashing (instead of using Object.GetHashCode() inside of composite keys)
{
    static internal UInt32 ComputeStringHash(string s)
    {
        const UInt32 fnv32basis = 2166136261;
        const UInt32 fnv32prime = 16777619;

        // A null string hashes to 0, while an empty string returns the offset basis, so the two
        // stay distinct.
        UInt32 hash = 0;
        if (s != null)
        {
            hash = fnv32basis;
            for (int i = 0; i < s.Length; i++)
                hash = (hash ^ s[i]) * fnv32prime;
        }
        return hash;
    }
}
