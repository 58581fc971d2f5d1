/*
 * Runs msiexec as a child process to install the bundled package or remove the installed product,
 * and returns its exit code with a readable message. Install builds the command line from boolean
 * choices passed as 1 or 0 properties. Uninstall first looks up the product code in the 64-bit
 * machine registry and skips msiexec when none is found. Results can be written to a two-line file
 * so another process can read them back, as the window does.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace VibepolloInstaller
{
    /// <summary>
    /// Pairs the msiexec exit code with the text shown to the user; Message may gain a log-path
    /// suffix after it is created.
    /// </summary>
    internal sealed class InstallerResult
    {
        public int ExitCode { get; set; }
        public string Message { get; set; }
    }

    // Installs and uninstalls the product through Windows Installer.
    internal static class InstallerRunner
    {
        private const string ProductName = "Vibepollo";

        public static string DefaultInstallDirectory =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), ProductName);

        /// <summary>
        /// Uses the stored display and gamepad choices with the default directory; USB/IP
        /// transport, logging and driver refresh are always off on this path.
        /// </summary>
        public static InstallerResult RunCli(InstallerArguments arguments)
        {
            var selections = InstallerDriverSelectionStore.Load();
            return RunInteractiveInstall(arguments, DefaultInstallDirectory, selections.DisplayEnabled, selections.GamepadEnabled, false, false, false);
        }

        public static InstallerResult RunInteractiveInstall(InstallerArguments arguments, string installDirectory, bool installVirtualDisplay,
            bool installVirtualGamepad, bool installUsbIpTransport, bool saveLogs, bool updateDriversWhenUnchanged)
        {
            // Resolved against the program's base directory, not the working directory, so the
            // package must sit beside the executable.
            var package = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ProductName + ".msi");
            var logPath = Path.Combine(Path.GetTempPath(), ProductName + "-install.log");
            // Example: display on and gamepad off give INSTALL_VIRTUAL_DISPLAY=1
            // INSTALL_VIRTUAL_GAMEPAD=0. The verbose /l*v log switch is appended only when
            // saveLogs is set, and /qn runs msiexec without UI.
            var result = RunMsiexec(string.Format(
                "/i \"{0}\" /qn INSTALLDIR=\"{1}\" INSTALL_VIRTUAL_DISPLAY={2} INSTALL_VIRTUAL_GAMEPAD={3} INSTALL_USB_IP_TRANSPORT={4} UPDATE_DRIVERS_WHEN_UNCHANGED={5}{6}",
                package, installDirectory, Flag(installVirtualDisplay), Flag(installVirtualGamepad), Flag(installUsbIpTransport),
                Flag(updateDriversWhenUnchanged), saveLogs ? " /l*v \"" + logPath + "\"" : ""), "Installed to " + installDirectory + ".", "Install");
            result.Message += saveLogs ? " Log: " + logPath : "";
            return result;
        }

        public static InstallerResult RunInteractiveUninstall(InstallerArguments arguments, bool removeAllAppDataRequested,
            bool removeBundledDriversRequested, bool removeGeneratedConfigRequested, bool removeVirtualGamepadDriverRequested)
        {
            var productCode = FindProductCode();
            if (productCode == null)
            {
                // 1605 matches the Windows Installer code for an unknown product, so callers see
                // the same value whether msiexec or this check reports it.
                return new InstallerResult { ExitCode = 1605, Message = ProductName + " is not installed." };
            }

            return RunMsiexec(string.Format(
                "/x {0} /qn REMOVE_APP_DATA={1} REMOVE_BUNDLED_DRIVERS={2} REMOVE_GENERATED_CONFIG={3} REMOVE_VIRTUAL_GAMEPAD_DRIVER={4}",
                productCode, Flag(removeAllAppDataRequested), Flag(removeBundledDriversRequested),
                Flag(removeGeneratedConfigRequested), Flag(removeVirtualGamepadDriverRequested)), ProductName + " was uninstalled.", "Uninstall");
        }

        // The exit code on the first line, the message on the second; a write error is ignored.
        public static void TryWriteInternalInstallResult(string path, InstallerResult result)
        {
            try
            {
                // A null or blank path means no result file was requested, so nothing is written.
                if (!string.IsNullOrWhiteSpace(path))
                {
                    File.WriteAllLines(path, new[] { result.ExitCode.ToString(), result.Message });
                }
            }
            catch
            {
            }
        }

        // The product code is the name of the Uninstall subkey whose DisplayName is the product's.
        private static string FindProductCode()
        {
            using (var machineRoot = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var uninstall = machineRoot.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
            {
                // string.Equals(object) is true only for a string value exactly equal to the name,
                // so a missing or differently cased DisplayName is skipped. The first match wins,
                // and a missing Uninstall key yields null.
                return uninstall?.GetSubKeyNames().FirstOrDefault(name => ProductName.Equals(uninstall.OpenSubKey(name).GetValue("DisplayName")));
            }
        }

        private static InstallerResult RunMsiexec(string arguments, string successMessage, string action)
        {
            // By its bare name, not through the shell, so msiexec is found on PATH.
            using (var process = Process.Start(new ProcessStartInfo("msiexec", arguments) { UseShellExecute = false }))
            {
                // Blocks until msiexec ends. Only exit code 0 counts as success; any other code
                // becomes e.g. "Install failed with exit code 1."
                process.WaitForExit();
                return new InstallerResult
                {
                    ExitCode = process.ExitCode,
                    Message = process.ExitCode == 0 ? successMessage : action + " failed with exit code " + process.ExitCode + "."
                };
            }
        }

        private static string Flag(bool value) => value ? "1" : "0";
    }
}
