using System.Windows;
using System.Windows.Controls;

namespace SolriTia.ClientUI
{
    /// <summary>
    /// Small message window shown by UpdateManager.CheckForSoftwareUpdates while the version file is fetched.
    /// </summary>
    public class CheckForUpdates : Window
    {
        public CheckForUpdates()
        {
            Title = "SolriTia";
            Width = 300;
            Height = 100;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = true;
            Content = new TextBlock { Text = "Checking for updates...", Margin = new Thickness(12), VerticalAlignment = VerticalAlignment.Center };
        }
    }

    /// <summary>
    /// Small message window shown by UpdateManager.DownloadAndInstallLatestSetup while the setup files download.
    /// </summary>
    public class DownloadingWindow : Window
    {
        public DownloadingWindow()
        {
            Title = "SolriTia";
            Width = 300;
            Height = 100;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = true;
            Content = new TextBlock { Text = "Downloading the new version...", Margin = new Thickness(12), VerticalAlignment = VerticalAlignment.Center };
        }
    }
}
