// Stand-in for CefSharp's core (Cef, settings, browser/frame/request interfaces, handler interfaces, script calls): no Chromium engine runs.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CefSharp
{
    public enum LogSeverity { Default = 0, Verbose = 1, Info = 2, Warning = 3, Error = 4, Fatal = 5, Disable = 99 }

    public enum CefState { Default = 0, Enabled = 1, Disabled = 2 }

    public enum KeyType { RawKeyDown = 0, KeyDown = 1, KeyUp = 2, Char = 3 }

    [Flags]
    public enum CefEventFlags { None = 0, CapsLockOn = 1, ShiftDown = 2, ControlDown = 4, AltDown = 8 }

    [Flags]
    public enum TransitionType : uint
    {
        LinkClicked = 0, Explicit = 1, AutoSubFrame = 3, ManualSubFrame = 4, FormSubmit = 7, Reload = 8,
        CoreTransitionMask = 0xFF, ForwardBack = 0x01000000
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
        public static CefSettingsBase Settings { get; private set; }

        public static bool Initialize(CefSettingsBase settings)
        {
            if (_initialized == true) return false;
            Settings = settings;
            _initialized = true;
            return true;
        }

        public static void Shutdown() { _initialized = false; }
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

    public class RequestContextSettings
    {
        public string CachePath { get; set; }
    }

    public interface IRequestContext : IDisposable { }

    public class RequestContext : IRequestContext
    {
        public RequestContextSettings Settings { get; }
        public RequestContext() : this(new RequestContextSettings()) { }
        public RequestContext(RequestContextSettings settings) { Settings = settings; }
        public void Dispose() { }
    }

    public interface IBrowser { int Identifier { get; } }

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

    public interface IWebBrowser : IDisposable
    {
        string Address { get; }
        void Load(string url);
        IJavascriptObjectRepository JavascriptObjectRepository { get; }
        IDownloadHandler DownloadHandler { get; set; }
        IRequestHandler RequestHandler { get; set; }
        IKeyboardHandler KeyboardHandler { get; set; }
        event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        /// <summary>Scripts handed to the page, in order (no script engine runs them).</summary>
        IList<string> ExecutedScripts { get; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(IBrowser browser, IFrame frame, int httpStatusCode)
        {
            Browser = browser; Frame = frame; HttpStatusCode = httpStatusCode; Url = frame?.Url;
        }
        public IBrowser Browser { get; }
        public IFrame Frame { get; }
        public string Url { get; }
        public int HttpStatusCode { get; }
    }

    public class ConsoleMessageEventArgs : EventArgs
    {
        public ConsoleMessageEventArgs(string message) { Message = message; }
        public string Message { get; }
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
    }

    public static class WebBrowserExtensions
    {
        public static void ExecuteScriptAsync(this IWebBrowser browser, string script)
        {
            browser.ExecutedScripts.Add(script);
        }

        public static Task<JavascriptResponse> EvaluateScriptAsync(this IWebBrowser browser, string script, TimeSpan? timeout = null)
        {
            browser.ExecutedScripts.Add(script);
            return Task.FromResult(new JavascriptResponse { Success = false, Message = "No script engine in this stand-in" });
        }
    }

    public interface IRequestHandler
    {
        bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect);
    }

    public interface IKeyboardHandler
    {
        bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut);
        bool OnKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey);
    }

    public class DownloadItem
    {
        public string Url { get; set; }
        public string SuggestedFileName { get; set; }
        public string FullPath { get; set; }
        public bool IsComplete { get; set; }
        public bool IsCancelled { get; set; }
        public int PercentComplete { get; set; }
    }

    public interface IBeforeDownloadCallback
    {
        void Continue(string downloadPath, bool showDialog);
    }

    public interface IDownloadItemCallback
    {
        void Cancel();
    }

    public interface IDownloadHandler
    {
        bool CanDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, string url, string requestMethod);
        void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback);
        void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback);
    }
}
