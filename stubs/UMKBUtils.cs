// Stand-in for the maker's UMKBUtils library (not served by any registry):
// BigIdCryptography, a deterministic, reversible cipher of ids (AES with a key and IV derived from the constructor's key).
using System;
using System.Security.Cryptography;
using System.Text;

namespace UMKBUtils
{
    public class BigIdCryptography
    {
        private readonly byte[] _key;
        private readonly byte[] _iv;

        public BigIdCryptography(string key)
        {
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(key ?? ""));
            _key = hash;
            _iv = MD5.HashData(hash);
        }

        public string Encrypt(uint id) => Encrypt(id.ToString());

        public string Encrypt(string id)
        {
            if (string.IsNullOrEmpty(id)) return "";
            using var aes = Aes.Create();
            aes.Key = _key;
            return Convert.ToHexString(aes.EncryptCbc(Encoding.UTF8.GetBytes(id), _iv));
        }

        public string Decrypt(string id)
        {
            if (string.IsNullOrEmpty(id)) return "";
            using var aes = Aes.Create();
            aes.Key = _key;
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromHexString(id), _iv));
        }
    }
}
