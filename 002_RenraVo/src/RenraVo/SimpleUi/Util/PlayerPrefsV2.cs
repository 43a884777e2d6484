/*
 * PlayerPrefs with bools and with encrypted strings. An encrypted value is AES (CBC) with a key
 * derived from the caller's password (PBKDF2, random salt), stored as base64 of salt, IV and
 * cipher text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace RenraVo.SimpleUi.Util
{
    public static class PlayerPrefsV2
    {
        private const int SALT_SIZE = 16;
        private const int KEY_ITERATIONS = 10000;

        public static bool GetBool(string key, bool defaultValue = false)
        {
            return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
        }

        public static void SetBool(string key, bool value)
        {
            PlayerPrefs.SetInt(key, value ? 1 : 0);
        }

        public static void SetStringEncrypted(string key, string value, string password)
        {
            var salt = RandomNumberGenerator.GetBytes(SALT_SIZE);
            using (var aes = Aes.Create()) {
                aes.Key = deriveKey(password, salt);
                aes.GenerateIV();
                using (var output = new MemoryStream()) {
                    output.Write(salt, 0, salt.Length);
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write)) {
                        var plain = Encoding.UTF8.GetBytes(value ?? "");
                        crypto.Write(plain, 0, plain.Length);
                    }
                    PlayerPrefs.SetString(key, Convert.ToBase64String(output.ToArray()));
                }
            }
        }

        /// <summary> defaultValue when nothing is stored or it cannot be decrypted with this password. </summary>
        public static string GetStringDecrypted(string key, string defaultValue, string password)
        {
            var stored = PlayerPrefs.GetString(key, null);
            if (stored.isNullOrEmpty()) return defaultValue;
            try {
                var data = Convert.FromBase64String(stored);
                using (var aes = Aes.Create()) {
                    var salt = new byte[SALT_SIZE];
                    var iv = new byte[aes.BlockSize / 8];
                    Array.Copy(data, 0, salt, 0, salt.Length);
                    Array.Copy(data, salt.Length, iv, 0, iv.Length);
                    aes.Key = deriveKey(password, salt);
                    aes.IV = iv;
                    int offset = salt.Length + iv.Length;
                    var plain = aes.CreateDecryptor().TransformFinalBlock(data, offset, data.Length - offset);
                    return Encoding.UTF8.GetString(plain);
                }
            } catch (Exception e) {
                Log.e("Could not decrypt PlayerPrefs value of " + key, e);
                return defaultValue;
            }
        }

        private static byte[] deriveKey(string password, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(password ?? "", salt, KEY_ITERATIONS, HashAlgorithmName.SHA256, 32);
        }
    }
}
