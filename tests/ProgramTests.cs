/*
 * Runs the built program end to end as a separate process and checks its output, exit code and
 * result file. Each test gets its own temporary folder holding a copy of the executable, an empty
 * package and a registry, all removed in Dispose. The asserted msiexec command lines come from the
 * stub first on PATH, which inherits the program's redirected output. Registry state persists
 * within one test, so install, uninstall and "not installed" can follow each other.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace VibepolloInstaller.Tests
{
    // Runs the program under Mono with stubs/ first on PATH, a new registry and a package beside it.
    public sealed class ProgramTests : IDisposable
    {
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private int _exitCode;

        public ProgramTests()
        {
            File.Copy(typeof(InstallerArguments).Assembly.Location, Path.Combine(_folder, "VibepolloInstaller.exe"));
            File.WriteAllText(Path.Combine(_folder, "Vibepollo.msi"), "");
        }

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void HelpPrintsTheUsage()
        {
            Assert.Contains("--show-ui", Run("--help"));
            Assert.Equal(0, _exitCode);
        }

        [Fact]
        public void SilentUninstallRemovesTheBundledDriversOnly()
        {
            // With no product registered, the silent run reports "not installed" but is still
            // expected to exit 0.
            Assert.Contains("not installed", Run(""));
            Assert.Equal(0, _exitCode);
            Install();
            Assert.Contains("REMOVE_APP_DATA=0 REMOVE_BUNDLED_DRIVERS=1 REMOVE_GENERATED_CONFIG=0 REMOVE_VIRTUAL_GAMEPAD_DRIVER=0", Run(""));
            Assert.Equal(0, _exitCode);
            Assert.Contains("not installed", Run(""));
        }

        [Fact]
        public void ElevatedInstallReportsThroughTheResultFile()
        {
            Assert.Contains("INSTALLDIR=" + _folder + " INSTALL_VIRTUAL_DISPLAY=1 INSTALL_VIRTUAL_GAMEPAD=0", Install());
            Assert.Equal("0", Result(0));
            // Without the package, the stub msiexec is expected to exit 1, and the result file
            // records the failure message on its second line.
            File.Delete(Path.Combine(_folder, "Vibepollo.msi"));
            Install();
            Assert.Equal("Install failed with exit code 1.", Result(1));
        }

        [Fact]
        public void ElevatedUninstallTakesTheHelperChoices()
        {
            Install();
            var arguments = "--internal-elevated-uninstall --internal-uninstall-factory-reset --internal-uninstall-remove-virtual-gamepad-driver --internal-uninstall-result-path " + _folder + "/result";
            Assert.Contains("REMOVE_APP_DATA=1 REMOVE_BUNDLED_DRIVERS=0 REMOVE_GENERATED_CONFIG=0 REMOVE_VIRTUAL_GAMEPAD_DRIVER=1", Run(arguments));
            Assert.Equal("0", Result(0));
            // The first run removed the product, so the second finds no product code and writes
            // 1605 without running msiexec.
            Run(arguments);
            Assert.Equal("1605", Result(0));
        }

        private string Install()
        {
            return Run("--show-ui --internal-elevated-install --internal-install-virtual-display --internal-install-path " + _folder + " --internal-install-result-path " + _folder + "/result");
        }

        private string Result(int line) => File.ReadAllLines(_folder + "/result")[line];

        private string Run(string arguments)
        {
            var startInfo = new ProcessStartInfo("mono", _folder + "/VibepolloInstaller.exe " + arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            // Uses the Unix ':' separator; stubs/ sits four levels above the test output folder.
            startInfo.EnvironmentVariables["PATH"] = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs")) + ":" + Environment.GetEnvironmentVariable("PATH");
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = _folder + "/registry";
            using (var process = Process.Start(startInfo))
            {
                // Reading all output before WaitForExit avoids a deadlock when the child fills the
                // pipe buffer.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                _exitCode = process.ExitCode;
                return output;
            }
        }
    }
}
