/*
 * Keeps the user's on/off choices for the virtual display and gamepad drivers in the registry. The
 * store builds the selections object with its own Read and Save methods as delegates. The
 * constructor reads each flag once, and each Select call updates its property and then writes the
 * change through. Reads prefer the per-user key and fall back to the 64-bit machine-wide key,
 * while writes go only to the per-user key. Missing, unreadable or invalid values resolve to
 * enabled.
 */
using System;
using Microsoft.Win32;

namespace VibepolloInstaller
{
    internal sealed class InstallerDriverSelections
    {
        private readonly Action<string, bool> _save;

        public bool DisplayEnabled { get; private set; }
        public bool GamepadEnabled { get; private set; }

        /// <summary>
        /// Both flags are read only here, so registry changes made later are not seen until a new
        /// instance is loaded.
        /// </summary>
        public InstallerDriverSelections(Func<string, int?> read, Action<string, bool> save)
        {
            DisplayEnabled = Resolve(read("DisplayEnabled"));
            GamepadEnabled = Resolve(read("GamepadEnabled"));
            _save = save;
        }

        private static bool Resolve(int? value)
        {
            // Only a stored 0 disables a driver; for example, null (missing or invalid) gives
            // true, 1 gives true and 0 gives false.
            return !value.HasValue || value.Value != 0;
        }

        public void SelectDisplay(bool selected)
        {
            DisplayEnabled = selected;
            _save("DisplayEnabled", selected);
        }

        public void SelectGamepad(bool selected)
        {
            GamepadEnabled = selected;
            _save("GamepadEnabled", selected);
        }
    }

    internal static class InstallerDriverSelectionStore
    {
        private const string KeyPath = @"SOFTWARE\Brivadex\Vibepollo\Installer\DriverSelections";

        public static InstallerDriverSelections Load()
        {
            return new InstallerDriverSelections(Read, Save);
        }

        /// <summary>
        /// Any exception from either hive yields null, which Resolve then treats as enabled.
        /// </summary>
        private static int? Read(string name)
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(KeyPath))
                {
                    var value = Parse(key == null ? null : key.GetValue(name));
                    // A per-user 0 or 1 wins; a missing key, missing value or out-of-range value
                    // falls through to the machine-wide key.
                    if (value.HasValue)
                    {
                        return value;
                    }
                }
                // Legacy machine-wide value, kept as a read-only fallback.
                using (var machineRoot = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var key = machineRoot.OpenSubKey(KeyPath))
                {
                    return Parse(key == null ? null : key.GetValue(name));
                }
            }
            catch
            {
                return null;
            }
        }

        internal static int? Parse(object value)
        {
            // Compares the value's string form, so a DWORD 1 and a string "1" both parse, while
            // "2", "yes" or an empty value give null.
            if (value == null || !int.TryParse(Convert.ToString(value), out var parsed) || (parsed != 0 && parsed != 1))
            {
                return null;
            }

            return parsed;
        }

        private static void Save(string name, bool selected)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(KeyPath))
                {
                    // Written as the strings "1" and "0", which Parse reads back as 1 and 0.
                    key.SetValue(name, selected ? "1" : "0", RegistryValueKind.String);
                }
            }
            catch
            {
                // Driver actions must still proceed. A later save failure just means the
                // same drivers are safely offered again. Legacy registry remains read-only.
            }
        }
    }
}
