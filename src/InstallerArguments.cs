/*
 * Wraps the raw command-line array and answers option queries on demand: each property rescans the
 * array when read, so nothing is validated up front. A flag option is true when its exact string
 * appears anywhere. A value option returns the argument right after the first occurrence. Help
 * detection and printing are static and work on the raw array, so they can run before an instance
 * exists.
 */
using System;

namespace VibepolloInstaller
{
    // Each option is its member's name in kebab case; a path option takes the next argument.
    internal sealed class InstallerArguments
    {
        private readonly string[] _args;

        private InstallerArguments(string[] args) => _args = args;

        /// <summary>
        /// Not read from the arguments; it stays false until a caller sets it.
        /// </summary>
        public bool UninstallUiRequested { get; set; }
        public bool ShowUi => Has("--show-ui");
        public bool InternalElevatedInstall => Has("--internal-elevated-install");
        public string InternalInstallPath => Value("--internal-install-path");
        public bool InternalInstallVirtualDisplay => Has("--internal-install-virtual-display");
        public bool InternalInstallVirtualGamepad => Has("--internal-install-virtual-gamepad");
        public bool InternalInstallUsbIpTransport => Has("--internal-install-usb-ip-transport");
        public bool InternalInstallSaveLogs => Has("--internal-install-save-logs");
        public string InternalInstallResultPath => Value("--internal-install-result-path");
        public bool InternalElevatedUninstall => Has("--internal-elevated-uninstall");
        public bool InternalUninstallFactoryReset => Has("--internal-uninstall-factory-reset");
        public bool InternalUninstallRemoveVirtualDisplayDriver => Has("--internal-uninstall-remove-virtual-display-driver");
        public bool InternalUninstallRemoveVirtualGamepadDriver => Has("--internal-uninstall-remove-virtual-gamepad-driver");
        public string InternalUninstallResultPath => Value("--internal-uninstall-result-path");

        public static InstallerArguments Parse(string[] args) => new InstallerArguments(args);

        /// <summary>
        /// Matches exact, case-sensitive strings only, so "--HELP" or "-help" do not count.
        /// </summary>
        public static bool IsHelpRequested(string[] args) => Array.Exists(args, arg => arg == "--help" || arg == "-h" || arg == "/?");

        public static void WriteHelp()
        {
            Console.WriteLine("Usage: VibepolloInstaller.exe [--show-ui]");
            Console.WriteLine("  (no option)  Uninstall silently: removes the bundled drivers, keeps app data,");
            Console.WriteLine("               generated config and the virtual gamepad driver.");
            Console.WriteLine("  --show-ui    Open the uninstall window.");
        }

        private bool Has(string option) => Array.IndexOf(_args, option) >= 0;

        /// <summary>
        /// Example: with args {"--internal-install-path", "D"}, IndexOf gives 0 and index 1, so "D"
        /// is returned. A missing option gives IndexOf -1 and index 0, and an option in last place
        /// gives index equal to the length; both return null.
        /// </summary>
        private string Value(string option)
        {
            var index = Array.IndexOf(_args, option) + 1;
            return index > 0 && index < _args.Length ? _args[index] : null;
        }
    }
}
