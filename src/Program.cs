/*
 * Entry point that routes a run by its arguments to one of five outcomes: help text, a console
 * uninstall, an elevated install or uninstall child run, a console install, or the WPF window.
 * Help is checked before parsing. The uninstall-only flag is applied before any branch, so it can
 * turn a plain run into an uninstall. Elevated runs and the CLI path write their result through a
 * result path taken from the arguments. The exit code of the chosen path becomes the process exit
 * code.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace VibepolloInstaller
{
    internal static class Program
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SetCurrentProcessExplicitAppUserModelID(string appID);

        /// <summary>
        /// Failures, such as the shell32 entry point being unavailable, are swallowed so startup
        /// continues; this is called only on the window path, before the window is created.
        /// </summary>
        private static void TrySetExplicitAppUserModelId()
        {
            try
            {
                SetCurrentProcessExplicitAppUserModelID("Vibepollo.Installer");
            }
            catch
            {
            }
        }

        [STAThread]
        private static int Main(string[] args)
        {
            if (InstallerArguments.IsHelpRequested(args))
            {
                InstallerArguments.WriteHelp();
                return 0;
            }

            var arguments = InstallerArguments.Parse(args);
            // Applied before every branch, so with the flag on, a run without ShowUi or an
            // internal flag takes the console uninstall below.
            if (BuildFlavor.IsUninstallOnly)
            {
                arguments.UninstallUiRequested = true;
            }
            if (arguments.UninstallUiRequested && !arguments.ShowUi && !arguments.InternalElevatedUninstall)
            {
                // Fixed choices: app data and generated config are kept, bundled drivers are
                // removed and the virtual gamepad driver is kept.
                var uninstallResult = InstallerRunner.RunInteractiveUninstall(
                    arguments,
                    removeAllAppDataRequested: false,
                    removeGeneratedConfigRequested: false,
                    removeBundledDriversRequested: true,
                    removeVirtualGamepadDriverRequested: false);
                if (!string.IsNullOrWhiteSpace(uninstallResult.Message))
                {
                    Console.WriteLine(uninstallResult.Message);
                }
                // Exit code 1605 is reported as success, so a result of 1605 returns 0 while any
                // other code passes through unchanged.
                return uninstallResult.ExitCode == 1605 ? 0 : uninstallResult.ExitCode;
            }

            if (arguments.InternalElevatedInstall)
            {
                // An empty or whitespace-only internal path falls back to the default install
                // directory.
                var installDir = string.IsNullOrWhiteSpace(arguments.InternalInstallPath)
                    ? InstallerRunner.DefaultInstallDirectory
                    : arguments.InternalInstallPath;
                var installResult = InstallerRunner.RunInteractiveInstall(
                    arguments,
                    installDir,
                    arguments.InternalInstallVirtualDisplay,
                    arguments.InternalInstallVirtualGamepad,
                    arguments.InternalInstallUsbIpTransport,
                    arguments.InternalInstallSaveLogs,
                    updateDriversWhenUnchanged: false);
                InstallerRunner.TryWriteInternalInstallResult(arguments.InternalInstallResultPath, installResult);
                return installResult.ExitCode;
            }

            if (arguments.InternalElevatedUninstall)
            {
                // Positional arguments follow the same order as the named call above, so generated
                // config is never removed on this path.
                var uninstallResult = InstallerRunner.RunInteractiveUninstall(
                    arguments,
                    arguments.InternalUninstallFactoryReset,
                    arguments.InternalUninstallRemoveVirtualDisplayDriver,
                    false,
                    arguments.InternalUninstallRemoveVirtualGamepadDriver);
                InstallerRunner.TryWriteInternalInstallResult(arguments.InternalUninstallResultPath, uninstallResult);
                return uninstallResult.ExitCode;
            }

            if (!arguments.ShowUi)
            {
                var cliResult = InstallerRunner.RunCli(arguments);
                // The console outcome is also handed to the result-file writer, using the install
                // result path from the arguments.
                InstallerRunner.TryWriteInternalInstallResult(arguments.InternalInstallResultPath, cliResult);
                if (!string.IsNullOrWhiteSpace(cliResult.Message))
                {
                    Console.WriteLine(cliResult.Message);
                }
                return cliResult.ExitCode;
            }

            TrySetExplicitAppUserModelId();
            return RunWindow(arguments);
        }

        /// <summary>
        /// Run blocks until the main window closes, which ends the application, and the window's
        /// ProcessExitCode then becomes the process exit code.
        /// </summary>
        private static int RunWindow(InstallerArguments arguments)
        {
            var app = new Application
            {
                ShutdownMode = ShutdownMode.OnMainWindowClose
            };

            var window = new InstallerWindow(arguments);
            app.Run(window);
            return window.ProcessExitCode;
        }
    }
}
