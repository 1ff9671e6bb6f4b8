/*
 * Reads, writes and deletes per-product settings, with the product name fixed at construction. A
 * setting path is split into a parent path (GetParentPath) and a value or key name (GetBasename);
 * the parent is opened through GetProductSettingKey, which builds the full path and hands it to
 * GetRegistryKey. GetRegistryKey walks from the hive root one segment at a time, returning null at
 * the first missing segment unless asked to create it. Every intermediate key is closed during the
 * walk, so the caller owns the one key returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Brimeto.Utils
{
    /// <summary>
    /// Reads and writes string values under HKEY_CURRENT_USER\Software\Brimeto\{Product}; setting
    /// paths may use / or \ as separator.
    /// </summary>
    public sealed class RegistryHelper
    {
        public RegistryHelper(string product)
        {
            Product = product;
        }

        public string Product { get; private set; }

        public string GetProductSetting(string setting)
        {
            if (setting == null)
                return null;

            string parentPath = GetParentPath(setting);
            var basename = GetBasename(setting);
            var productKey = GetProductSettingKey(Product, parentPath);
            // Opened read-only, so a missing parent key is not created and the read simply yields
            // null.
            if (productKey == null)
                return null;
            // A value name that does not exist yields null from GetValue, and a trailing slash
            // gives an empty basename, which reads the key's default value.
            string value = (string)productKey.GetValue(basename);
            productKey.Close();
            return value;
        }

        public void SetProductSetting(string setting, string value)
        {
            if (setting == null)
                return;

            string parentPath = GetParentPath(setting);
            var basename = GetBasename(setting);
            // Opened writable, so any missing parent keys along the path are created first.
            var productKey = GetProductSettingKey(Product, parentPath, true);

            if (productKey != null)
            {
                // A null value removes the value instead of storing it; passing false means no
                // error if it is already absent.
                if (value == null)
                {
                    productKey.DeleteValue(basename, false);
                }
                else
                {
                    productKey.SetValue(basename, value, RegistryValueKind.String);
                }
            }
            productKey.Close();
        }

        public bool DeleteProductSetting(string setting)
        {
            return DeleteProductSettingKey(Product, setting);
        }

        static bool DeleteProductSettingKey(string product, string setting = "")
        {
            if (setting == null)
                setting = "";

            setting = setting.Replace('\\', '/').TrimEnd('/');
            string subPath = $"Software/Brimeto/{product}/{setting}";
            // An empty setting leaves "Software/Brimeto/{product}", so the whole product key is
            // deleted.
            subPath = subPath.TrimEnd('/');

            // Example: product "P" and setting "A/B" give path "Software/Brimeto/P/A" and name
            // "B", so only B and its subtree are removed.
            var path = GetParentPath(subPath);
            var name = GetBasename(subPath);

            //Check if the key exists
            var registryKey = GetRegistryKey(path);
            // This check compares names exactly, so a subkey that differs only in letter case
            // counts as not found here, although GetRegistryKey matches case-insensitively.
            bool keyNotFound = registryKey == null || !registryKey.GetSubKeyNames().Contains(name);
            registryKey?.Close();


            if (keyNotFound) // Key doesn't exist
                return false;

            // The parent path was found above, so this writable walk opens existing keys and
            // creates nothing.
            registryKey = GetRegistryKey(path, writable: true);
            registryKey.DeleteSubKeyTree(name, throwOnMissingSubKey: false);
            registryKey.Close();
            return true;
        }

        public RegistryKey GetSettingKey(string setting = "", bool writable = false)
        {
            return GetProductSettingKey(Product, setting, writable);
        }

        private static RegistryKey GetProductSettingKey(string product, string setting = "", bool writable = false)
        {
            string subPath = $"Software/Brimeto/{product}/{setting}";
            return GetRegistryKey(subPath, writable);
        }

        static string GetParentPath(string path)
        {
            // Example: "A\B/C" gives parts A, B, C and result "A/B"; "A/B/" gives basename "", and
            // re-adding "" makes the removed last part that empty entry, so the result is still
            // "A/B"; a single name such as "C" gives "".
            List<string> parts = path.Replace('\\', '/').Split('/').ToList();
            string basename = parts.Last();
            // Empty segments, as in "A//B", are dropped so they never become key names.
            parts.RemoveAll(s => string.IsNullOrWhiteSpace(s));

            // If there was a trailing slash, we are replace it because its not anymore the basename
            if (string.IsNullOrWhiteSpace(basename))
                parts.Add("");

            if (parts.Count > 0)
                parts.RemoveAt(parts.Count - 1);

            return string.Join("/", parts);
        }

        static string GetBasename(string path)
        {
            return path.Replace('\\', '/').Split('/').Last();
        }

        public static RegistryKey GetRegistryKey(string path, bool writable = false, RegistryHive baseKey = RegistryHive.CurrentUser)
        {
            string[] keyNames = new string[0];
            path = path.Replace('\\', '/').TrimEnd(new char[] { '/' });
            if (path != null)
                keyNames = path.Split('/');

            RegistryKey baseRegistryKey = RegistryKey.OpenBaseKey(baseKey, RegistryView.Default);

            var registryKey = baseRegistryKey;


            foreach (string keyName in keyNames)
            {
                // Registry key names are case-insensitive, so both sides are upper-cased before
                // comparing.
                var subKeyNames = registryKey.GetSubKeyNames().Select(x => x.ToUpperInvariant());
                bool keyNotFound = !subKeyNames.Contains(keyName.ToUpperInvariant());
                if (keyNotFound)
                {
                    if (!writable)
                    {
                        registryKey.Close();
                        return null;
                    }

                    // The new key is closed at once and reopened on the next line with the
                    // requested access.
                    registryKey.CreateSubKey(keyName).Close();
                }
                var newRegistryKey = registryKey.OpenSubKey(keyName, writable: writable);
                // Each parent is closed as soon as its child is open, leaving only the final key
                // open.
                registryKey.Close();
                registryKey = newRegistryKey;
            }
            return registryKey;
        }
    }
}
