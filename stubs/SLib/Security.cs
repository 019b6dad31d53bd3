// Stand-in for the maker's SLib.Security library (not available here): hashing and symmetric
// encryption on System.Security.Cryptography.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SLib.Security
{
    public class TransCrypt
    {
        public enum HashAlgorithmEnum { SHA1, SHA512 }
        public enum CryptAlgorithmEnum { AES }

        /// <summary>Hash of salt and text, as lower-case hex, or base64 when asked.</summary>
        public static string ComputeHash(string text, HashAlgorithmEnum algorithm, string salt, bool base64 = false)
        {
            using (HashAlgorithm hash = algorithm == HashAlgorithmEnum.SHA1 ? (HashAlgorithm)SHA1.Create() : SHA512.Create())
            {
                var bytes = hash.ComputeHash(Encoding.UTF8.GetBytes(salt + text));
                return base64 ? Convert.ToBase64String(bytes) : string.Concat(bytes.Select(b => b.ToString("x2")));
            }
        }

        /// <summary>AES with a key derived from the given key text; the random IV leads the base64 result.</summary>
        public static string Encrypt(string text, CryptAlgorithmEnum algorithm, string key)
        {
            using (var aes = CreateAes(key))
            using (var output = new MemoryStream())
            {
                output.Write(aes.IV, 0, aes.IV.Length);
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var bytes = Encoding.UTF8.GetBytes(text);
                    crypto.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string Decrypt(string text, CryptAlgorithmEnum algorithm, string key)
        {
            var data = Convert.FromBase64String(text);
            using (var aes = CreateAes(key))
            {
                aes.IV = data.Take(16).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
            }
        }

        private static Aes CreateAes(string key)
        {
            var aes = Aes.Create();
            using (var sha = SHA256.Create())
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            return aes;
        }
    }
}
