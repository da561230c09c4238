/*
 * Stores and retrieves strings in the current user's registry under a fixed subkey of Software,
 * encrypted with DPAPI in current-user scope. Each save draws fresh 20-byte random entropy and
 * writes two values: key+"_v" holds the ciphertext and key+"_e" holds the entropy, which Unprotect
 * needs again. Reading returns "" when registry access throws or either value is absent, but
 * errors from Unprotect are not caught.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace FileJugglerCore
{
    public class ProtectedV2EvernoteData
    {
        public void SaveProtectedString(KeyValuePair<string, string> keyValuePair)
        {
            // Generate additional entropy
            var entropy = GetEntropy();
            var dataBytes = GetBytes(keyValuePair.Value);
            var protectedData = ProtectedData.Protect(dataBytes, entropy, DataProtectionScope.CurrentUser);

            Registry.CurrentUser.OpenSubKey("Software", true).CreateSubKey("FileJuggler").SetValue(keyValuePair.Key + "_v", protectedData);
            Registry.CurrentUser.OpenSubKey("Software", true).CreateSubKey("FileJuggler").SetValue(keyValuePair.Key + "_e", entropy);
        }

        public string GetProtectedString(string key)
        {
            byte[] protectedData;
            byte[] entropy;
            try
            {
                // CreateSubKey opens the subkey if it exists, so reading also creates it when
                // absent.
                protectedData = (byte[])Registry.CurrentUser.OpenSubKey("Software", true).CreateSubKey("FileJuggler").GetValue(key + "_v");
                entropy = (byte[])Registry.CurrentUser.OpenSubKey("Software", true).CreateSubKey("FileJuggler").GetValue(key + "_e");
            }
            catch
            {
                return "";
            }

            if (protectedData == null || entropy == null)
                return "";

            var dataBytes = ProtectedData.Unprotect(protectedData, entropy, DataProtectionScope.CurrentUser);
            return GetString(dataBytes);
        }

        private byte[] GetEntropy()
        {
            // Create byte array for additional entropy when using Protect method.
            var entropy = new byte[20];


            using (var rng = new RNGCryptoServiceProvider())
            {
                // Fill byte array with a strong cryptographic sequence of random values.
                rng.GetBytes(entropy);
            }

            return entropy;
        }

        private byte[] GetBytes(string str)
        {
            // The string's raw UTF-16 code units are copied two bytes per char, so "ab" gives 4
            // bytes; GetString reverses this with the same layout.
            var bytes = new byte[str.Length * sizeof(char)];
            Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        // Convert a byte array to a string.
        private string GetString(byte[] bytes)
        {
            var chars = new char[bytes.Length / sizeof(char)];
            Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
            return new string(chars);
        }
    }
}
