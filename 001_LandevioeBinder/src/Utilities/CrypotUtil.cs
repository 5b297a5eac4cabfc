/*
 * Hash helpers that return Base64 text: an HMAC-SHA512 of content under a given key, and a plain
 * SHA-256 of a buffer.
 */
using System;
using System.Security.Cryptography;

namespace Landevio.eBinder.Utilities
{
    internal class CrypotUtil
    {
        public static string CreateHmacSha512(byte[] key, byte[] content)
        {
            KeyedHashAlgorithm crypto = KeyedHashAlgorithm.Create("HmacSHA512");

            crypto.Key = key;

            // A 64-byte HMAC-SHA512 digest encodes as 88 Base64 characters, and a 32-byte SHA-256
            // digest as 44.
            return Convert.ToBase64String(crypto.ComputeHash(content));
        }

        public static string HashContentSha256(byte[] buffer)
        {
            byte[] hashOfContent = SHA256.Create().ComputeHash(buffer);
            return Convert.ToBase64String(hashOfContent);
        }
    }
}
