/*
 * Shows the uninstall options and hands the actual removal to a second, elevated run of the same
 * executable. The driver checkboxes start from the stored driver selections and write back each
 * click, while factory reset is read only when Uninstall is pressed. The helper reports through a
 * temporary file, with the exit code on the first line and the message on the second. The window
 * shows the message and keeps the code in ProcessExitCode.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace VibepolloInstaller
{
    // Uninstall runs this program again, elevated, as its uninstall helper.
    internal sealed class InstallerWindow : Window
    {
        private readonly CheckBox _factoryReset = new CheckBox { Content = "Factory reset (remove all app data)" };
        private readonly CheckBox _removeVirtualDisplayDriver = new CheckBox { Content = "Remove the virtual display driver" };
        private readonly CheckBox _removeVirtualGamepadDriver = new CheckBox { Content = "Remove the virtual gamepad driver" };
        private readonly TextBlock _status = new TextBlock();

        public int ProcessExitCode { get; private set; }

        public InstallerWindow(InstallerArguments arguments)
        {
            Title = "Vibepollo Uninstaller";
            SizeToContent = SizeToContent.WidthAndHeight;
            var selections = InstallerDriverSelectionStore.Load();
            _removeVirtualDisplayDriver.IsChecked = selections.DisplayEnabled;
            _removeVirtualGamepadDriver.IsChecked = selections.GamepadEnabled;
            // Each click saves the new state at once, whether or not an uninstall follows.
            _removeVirtualDisplayDriver.Click += (sender, e) => selections.SelectDisplay(_removeVirtualDisplayDriver.IsChecked == true);
            _removeVirtualGamepadDriver.Click += (sender, e) => selections.SelectGamepad(_removeVirtualGamepadDriver.IsChecked == true);
            var uninstall = new Button { Content = "Uninstall" };
            uninstall.Click += OnUninstallClick;

            var panel = new StackPanel { Margin = new Thickness(16) };
            foreach (var element in new UIElement[] { _factoryReset, _removeVirtualDisplayDriver, _removeVirtualGamepadDriver, uninstall, _status })
            {
                panel.Children.Add(element);
            }
            Content = panel;
        }

        private async void OnUninstallClick(object sender, RoutedEventArgs e)
        {
            // GetTempFileName creates the empty file now; the helper writes its result into it.
            var resultPath = Path.GetTempFileName();
            // Flags are added only for checked boxes, so an unchecked box leaves the helper's
            // option false. The path is quoted because the temp folder can contain spaces.
            var helperArguments = "--internal-elevated-uninstall"
                + (_factoryReset.IsChecked == true ? " --internal-uninstall-factory-reset" : "")
                + (_removeVirtualDisplayDriver.IsChecked == true ? " --internal-uninstall-remove-virtual-display-driver" : "")
                + (_removeVirtualGamepadDriver.IsChecked == true ? " --internal-uninstall-remove-virtual-gamepad-driver" : "")
                + " --internal-uninstall-result-path \"" + resultPath + "\"";
            // Disabling the window blocks a second click while the helper runs.
            IsEnabled = false;
            try
            {
                // The runas verb asks Windows for elevation, which shows the consent prompt.
                // Waiting on a worker thread keeps the window responsive meanwhile.
                using (var process = Process.Start(new ProcessStartInfo(Assembly.GetEntryAssembly().Location, helperArguments) { Verb = "runas" }))
                {
                    await Task.Run(() => process.WaitForExit());
                }

                var result = File.ReadAllLines(resultPath);
                ProcessExitCode = int.Parse(result[0]);
                _status.Text = result[1];
            }
            catch (Win32Exception ex)
            {
                // The elevation prompt was declined.
                _status.Text = ex.Message;
            }
            IsEnabled = true;
        }
    }
}
