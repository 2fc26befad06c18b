/*
 * Turns a string into a repeatable Guid by hashing its UTF-16 bytes with one shared SHA-1
 * instance, so equal strings always give equal Guids.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;

namespace NUnitForVSTS.NUnitTest
{
    internal static class HashUtility
    {
        static HashAlgorithm provider = new SHA1CryptoServiceProvider();

        internal static Guid GuidFromString(string data)
        {
            Check.NotNull(data, "data");

            byte[] hash = provider.ComputeHash(Encoding.Unicode.GetBytes(data));
            Debug.Assert(Guid.Empty.ToByteArray().Length == 16, "Expected Guid to be 16 bytes");
            byte[] toGuid = new byte[16];
            // SHA-1 yields 20 bytes; only the first 16 fit a Guid, so the last 4 are dropped.
            Array.Copy(hash, toGuid, 16);

            return new Guid(toGuid);
        }
    }
}
