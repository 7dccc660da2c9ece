using Microsoft.Win32;

namespace EverDoc.Helpers
{
    /// <summary>
    /// Values under a key of a registry hive (the virtual printer's settings).
    /// </summary>
    public static class RegistryHelper
    {
        /// <summary>
        /// Creates the key when missing; the value is converted to the given kind (e.g. "1" to a
        /// DWord).
        /// </summary>
        public static void SetRegistryValue(string keyPath, RegistryHive hive, string name, string value, RegistryValueKind kind)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (var key = baseKey.CreateSubKey(keyPath))
            {
                key.SetValue(name, value, kind);
            }
        }

        /// <summary>
        /// A missing key or value is left as it is.
        /// </summary>
        public static void DeleteRegistryValue(string keyPath, RegistryHive hive, string name)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (var key = baseKey.OpenSubKey(keyPath, true))
            {
                key?.DeleteValue(name, false);
            }
        }
    }
}
