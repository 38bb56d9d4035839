using Microsoft.Win32;

namespace Brimeto.Utils
{
    /// <summary>
    /// Reads and writes settings under HKEY_CURRENT_USER. Paths use '/' as separator; the settings
    /// of one product live under Software/Brimeto/&lt;product&gt;.
    /// </summary>
    public class RegistryHelper
    {
        private readonly string _productPath;

        public RegistryHelper(string productName)
        {
            _productPath = $"Software/Brimeto/{productName}";
        }

        /// <summary>
        /// The setting's value, or null when the product key or the value is absent.
        /// </summary>
        public string GetProductSetting(string name)
        {
            using (var key = GetRegistryKey(_productPath, false))
                return key?.GetValue(name) as string;
        }

        /// <summary>
        /// Stores the setting; a null value deletes it.
        /// </summary>
        public void SetProductSetting(string name, string value)
        {
            using (var key = GetRegistryKey(_productPath, true))
            {
                if (value == null)
                    key.DeleteValue(name, false);
                else
                    key.SetValue(name, value);
            }
        }

        /// <summary>
        /// Opens a key under HKEY_CURRENT_USER. A writable key is created when absent; a read-only
        /// one is null when absent.
        /// </summary>
        public static RegistryKey GetRegistryKey(string path, bool writable)
        {
            string subKey = path.Replace('/', '\\');
            return writable ? Registry.CurrentUser.CreateSubKey(subKey) : Registry.CurrentUser.OpenSubKey(subKey);
        }
    }
}
