using System.IO;
using CefSharp;
using CefSharp.WinForms;
using ElreRia;

namespace SolriTia.ClientUI
{
    /// <summary>
    /// Downloads started in the library page: saved to the temp folder and handed to the window as a
    /// StartExternalDownload action once complete; with ShellExecuteDownloads the address itself is handed on.
    /// </summary>
    public class DownloadHandler : IDownloadHandler
    {
        public bool CanDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, string url, string requestMethod)
        {
            return true;
        }

        public void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
        {
            if (ObjectForScripting.ShellExecuteDownloads)
            {
                enqueue(downloadItem.Url);
                return;
            }
            string folder = Path.Combine(Helpers.GetSolriTiaTempFolder(), "Downloads");
            Directory.CreateDirectory(folder);
            callback.Continue(Path.Combine(folder, Path.GetFileName(downloadItem.SuggestedFileName)), false);
        }

        public void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback)
        {
            if (downloadItem.IsComplete && !ObjectForScripting.ShellExecuteDownloads)
                enqueue(downloadItem.FullPath);
        }

        private static void enqueue(string data)
        {
            MainWindow mainWindow = MainWindow.GetMainWindow();
            ThreadMessageHandler.MessageQueue.Enqueue(new ActionInformation(mainWindow == null ? "" : mainWindow.FrameWindowInstanceGUID, ActionInformation.Actions.StartExternalDownload, data));
        }
    }

    /// <summary>
    /// Downloads started in a configurator page go where the user chooses.
    /// </summary>
    public class DownloadHandler_Configurator : IDownloadHandler
    {
        public bool CanDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, string url, string requestMethod)
        {
            return true;
        }

        public void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
        {
            callback.Continue(downloadItem.SuggestedFileName, true);
        }

        public void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback)
        {
        }
    }

    /// <summary>
    /// Implemented in a supplier's DLL named by a page's PlainInstanceHandler: it drives that page's configurator browser.
    /// </summary>
    public interface IPlainBowserInstanceHandler
    {
        string OnInitialize(ChromiumWebBrowser browser, ChromiumWebBrowser mainBrowser);
        void OnActivated();
        void OnDeactivated();
    }

    /// <summary>
    /// A plain browser handler that keeps a reference to the main browser is told when that browser is replaced on reload.
    /// </summary>
    public interface IMainBrowserReplacementHandler
    {
        void OnMainBrowserReplaced(ChromiumWebBrowser browser);
    }
}
