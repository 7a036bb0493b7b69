using System;
using InstallerCommon.Ui.Utils;
using Microsoft.Win32;

namespace InstallerCommon.Ui.Localization
{
    /// <summary>
    /// Keeps the product's language in the current user's registry, under
    /// <c>HKCU\Software\QuareFen\&lt;product&gt;</c>, value "Language" (a two-letter code such as "de"): the
    /// installed application starts in it, and the next setup of the product offers it first.
    /// </summary>
    public class LanguageRegistryStore
    {
        private const string ValueName = "Language";
        private readonly string keyPath;

        /// <summary>
        /// Creates the store of <paramref name="productName"/> (e.g. "PDFExtra").
        /// </summary>
        public LanguageRegistryStore(string productName)
        {
            keyPath = @"Software\QuareFen\" + productName;
        }

        /// <summary>
        /// Writes <paramref name="code"/> as the product's language. Throws when the registry cannot be written.
        /// </summary>
        public void WriteLanguageToRegistry(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                throw new ArgumentException("A language code is required.", nameof(code));
            }

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                key.SetValue(ValueName, code.Trim(), RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Reads the product's stored language; false when none is stored.
        /// </summary>
        public bool TryReadLanguageFromRegistry(out string code)
        {
            return RegistryReader.TryReadRegistry(RegistryHive.CurrentUser, keyPath, ValueName, out code, RegistryView.Default, string.Empty)
                && !string.IsNullOrWhiteSpace(code);
        }
    }
}
