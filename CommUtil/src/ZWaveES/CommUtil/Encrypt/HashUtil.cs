/*
 * Hashes UTF-8 text with SHA-1, SHA-256, SHA-384, SHA-512 or, for any other HashAlgorithmEnum
 * value, MD5. The salted forms hash the text bytes followed by the salt bytes and make 4 to 7
 * random non-zero salt bytes when none is given. The salted ComputeHashToBase64 appends its salt
 * after the hash so the salt travels with the result. VerifyHash recomputes from the same inputs
 * and compares the bytes through NumUtil.ByteArrayCompare.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using CommUtil;

namespace ZWaveES.CommUtil.Encrypt
{
    class HashUtil
    {
        public static byte[] ComputeHash(string plainText, HashAlgorithmEnum hashAlgorithm, byte[] saltBytes)
        {
            if (saltBytes == null)
            {
                int minSaltSize = 4;
                int maxSaltSize = 8;

                // Random.Next excludes its upper bound, so the salt is 4 to 7 bytes long.
                saltBytes = new byte[new Random().Next(minSaltSize, maxSaltSize)];

                RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
                rng.GetNonZeroBytes(saltBytes);
            }
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            // Layout is text bytes then salt bytes: "ab" with salt {1,2} hashes the four bytes 61
            // 62 01 02.
            byte[] plainTextWithSaltBytes = new byte[plainTextBytes.Length + saltBytes.Length];
            Array.Copy(plainTextBytes, plainTextWithSaltBytes, plainTextBytes.Length);
            Array.Copy(saltBytes, 0, plainTextWithSaltBytes, plainTextBytes.Length, saltBytes.Length);
            HashAlgorithm hash;
            switch (hashAlgorithm)
            {
                case HashAlgorithmEnum.SHA1:
                    hash = new SHA1Managed();
                    break;
                case HashAlgorithmEnum.SHA256:
                    hash = new SHA256Managed();
                    break;
                case HashAlgorithmEnum.SHA384:
                    hash = new SHA384Managed();
                    break;
                case HashAlgorithmEnum.SHA512:
                    hash = new SHA512Managed();
                    break;
                default:
                    // Any value not listed above falls back to MD5.
                    hash = new MD5CryptoServiceProvider();
                    break;
            }
            byte[] hashBytes = hash.ComputeHash(plainTextWithSaltBytes);
            return hashBytes;
        }

        public static string ComputeHashToBase64(string plainText, HashAlgorithmEnum hashAlgorithm, byte[] saltBytes)
        {
            if (saltBytes == null)
            {
                // The salt is made here rather than inside ComputeHash so the same bytes can be
                // appended to the output.
                saltBytes = new byte[new Random().Next(4, 8)];
                new RNGCryptoServiceProvider().GetNonZeroBytes(saltBytes);
            }
            byte[] hashBytes = ComputeHash(plainText, hashAlgorithm, saltBytes);
            // Output is hash then salt: SHA-256's 32 bytes plus a 6-byte salt make 38 bytes, which
            // is 52 Base64 characters.
            byte[] hashWithSaltBytes = new byte[hashBytes.Length + saltBytes.Length];
            Array.Copy(hashBytes, hashWithSaltBytes, hashBytes.Length);
            Array.Copy(saltBytes, 0, hashWithSaltBytes, hashBytes.Length, saltBytes.Length);
            string hashValue = Convert.ToBase64String(hashWithSaltBytes);
            return hashValue;
        }

        public static byte[] ComputeHash(string plainText, HashAlgorithmEnum hashAlgorithm)
        {
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            HashAlgorithm hash;
            switch (hashAlgorithm)
            {
                case HashAlgorithmEnum.SHA1:
                    hash = new SHA1Managed();
                    break;
                case HashAlgorithmEnum.SHA256:
                    hash = new SHA256Managed();
                    break;
                case HashAlgorithmEnum.SHA384:
                    hash = new SHA384Managed();
                    break;
                case HashAlgorithmEnum.SHA512:
                    hash = new SHA512Managed();
                    break;
                default:
                    hash = new MD5CryptoServiceProvider();
                    break;
            }
            byte[] hashBytes = hash.ComputeHash(plainTextBytes);
            return hashBytes;
        }

        public static string ComputeHashToBase64(string plainText, HashAlgorithmEnum hashAlgorithm)
        {
            byte[] hashBytes = ComputeHash(plainText, hashAlgorithm);
            string hashValue = Convert.ToBase64String(hashBytes);
            return hashValue;
        }

        public static bool VerifyHash(string plainText, HashAlgorithmEnum hashAlgorithm, byte[] hash)
        {
            // Unsalted input gives the same bytes for the same text and algorithm, so a direct
            // byte comparison is enough.
            byte[] computeBytes = ComputeHash(plainText, hashAlgorithm);
            return NumUtil.ByteArrayCompare(computeBytes, hash);
        }

        public static bool VerifyHash(string plainText, HashAlgorithmEnum hashAlgorithm, byte[] saltBytes, byte[] hash)
        {
            // hash must be the raw ComputeHash result; a ComputeHashToBase64 string has to be
            // decoded and its trailing salt split off and passed as saltBytes first.
            byte[] computeBytes = ComputeHash(plainText, hashAlgorithm, saltBytes);
            return NumUtil.ByteArrayCompare(computeBytes, hash);
        }
    }
}
