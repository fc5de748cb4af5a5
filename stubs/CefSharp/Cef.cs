// Stand-in for CefSharp's core (Cef, settings, browser/frame/request interfaces, handler interfaces, script calls): no Chromium engine runs.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CefSharp
{
    public enum LogSeverity { Default = 0, Disable = 99 }

    public enum CefState { Default = 0, Enabled = 1, Disabled = 2 }

    public enum KeyType { RawKeyDown = 0 }

    [Flags]
    public enum CefEventFlags { None = 0, ControlDown = 4 }

    [Flags]
    public enum TransitionType : uint
    {
        Explicit = 1, Reload = 8, CoreTransitionMask = 0xFF
    }

    public abstract class CefSettingsBase
    {
        public LogSeverity LogSeverity { get; set; }
        public string BrowserSubprocessPath { get; set; }
        public string LocalesDirPath { get; set; }
        public string ResourcesDirPath { get; set; }
        public string CachePath { get; set; }
        public IDictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
    }

    /// <summary>Process-wide browser state: initialised once with the settings of the first caller.</summary>
    public static class Cef
    {
        private static bool? _initialized;
        public static bool? IsInitialized => _initialized;

        /// <summary>
        /// The settings are ignored and no browser process starts: the first call returns true and
        /// later calls return false, whereas CefSharp's Cef.Initialize applies the settings and
        /// launches the Chromium engine.
        /// </summary>
        public static bool Initialize(CefSettingsBase settings)
        {
            if (_initialized == true) return false;
            _initialized = true;
            return true;
        }
    }

    public static class CefSharpSettings
    {
        public static bool WcfEnabled { get; set; }
        public static TimeSpan WcfTimeout { get; set; } = TimeSpan.FromSeconds(2);
    }

    public class BrowserSettings
    {
        public CefState Javascript { get; set; }
        public CefState JavascriptCloseWindows { get; set; }
        public CefState WebGl { get; set; }
    }

    public class RequestContextSettings { }

    public class RequestContext : IDisposable
    {
        public RequestContext(RequestContextSettings settings) { }
        public void Dispose() { }
    }

    public interface IBrowser { }

    public interface IFrame
    {
        bool IsMain { get; }
        string Url { get; }
    }

    public interface IRequest
    {
        string Url { get; }
        TransitionType TransitionType { get; }
    }

    public interface IWebBrowser { }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(IFrame frame) { Frame = frame; }
        public IFrame Frame { get; }
    }

    public class ConsoleMessageEventArgs : EventArgs
    {
        public ConsoleMessageEventArgs(string message) { Message = message; }
        public string Message { get; }
    }

    /// <summary>No script engine runs here: scripts handed to the page are dropped.</summary>
    public static class WebBrowserExtensions
    {
        public static void ExecuteScriptAsync(this IWebBrowser browser, string script) { }

        /// <summary>
        /// Completes at once with no value, while CefSharp's EvaluateScriptAsync returns a
        /// Task&lt;JavascriptResponse&gt; carrying the script's result or error.
        /// </summary>
        public static Task EvaluateScriptAsync(this IWebBrowser browser, string script) => Task.CompletedTask;
    }

    public interface IRequestHandler
    {
        bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect);
    }

    public interface IKeyboardHandler
    {
        bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut);
    }

    public class DownloadItem
    {
        public string Url { get; set; }
        public string SuggestedFileName { get; set; }
        public string FullPath { get; set; }
        public bool IsComplete { get; set; }
    }

    public interface IBeforeDownloadCallback
    {
        void Continue(string downloadPath, bool showDialog);
    }

    public interface IDownloadItemCallback { }

    public interface IDownloadHandler
    {
        bool CanDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, string url, string requestMethod);
        void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback);
        void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback);
    }
}
