using System;
using System.Globalization;
using System.IO;
using System.Security;
using Microsoft.Win32;

namespace InstallerCommon.Ui.Utils
{
    /// <summary>
    /// Reads single registry values without throwing.
    /// </summary>
    public static class RegistryReader
    {
        /// <summary>
        /// Reads the value <paramref name="name"/> of the key <paramref name="path"/> under <paramref name="hive"/>
        /// in the given registry <paramref name="view"/>. A value of another type is converted to
        /// <typeparamref name="T"/> when it can be (e.g. a DWORD read as long, a string read as int).
        /// Gives false, with <paramref name="value"/> set to <paramref name="defaultValue"/>, when the key or the
        /// value is missing, cannot be converted, or cannot be read.
        /// </summary>
        public static bool TryReadRegistry<T>(RegistryHive hive, string path, string name, out T value,
            RegistryView view = RegistryView.Default, T defaultValue = default)
        {
            value = defaultValue;
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
                using (RegistryKey key = baseKey.OpenSubKey(path, false))
                {
                    object raw = key?.GetValue(name);
                    if (raw == null)
                    {
                        return false;
                    }

                    if (raw is T typed)
                    {
                        value = typed;
                        return true;
                    }

                    Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                    if (raw is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                    {
                        value = (T)Convert.ChangeType(raw, target, CultureInfo.InvariantCulture);
                        return true;
                    }

                    return false;
                }
            }
            catch (Exception e) when (e is SecurityException || e is UnauthorizedAccessException || e is IOException
                || e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                value = defaultValue;
                return false;
            }
        }
    }
}
