// Stand-in for CefSharp.WinForms (ChromiumWebBrowser, CefSettings): a plain WinForms control that keeps the address, handlers and bound objects; no page is rendered.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class CefSettings : CefSettingsBase { }

    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private class Frame : IFrame
        {
            public bool IsMain => true;
            public string Url { get; set; }
        }

        private class Browser : IBrowser
        {
            private static int _next;
            public int Identifier { get; } = ++_next;
        }

        private class Request : IRequest
        {
            public string Url { get; set; }
            public TransitionType TransitionType { get; set; }
        }

        private readonly Frame _mainFrame = new Frame();
        private readonly Browser _browser = new Browser();

        public ChromiumWebBrowser(string address, IRequestContext requestContext = null)
        {
            RequestContext = requestContext;
            Address = address;
        }

        public IRequestContext RequestContext { get; }
        public string Address { get; private set; }
        public IJavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();
        public BrowserSettings BrowserSettings { get; } = new BrowserSettings();
        public IDownloadHandler DownloadHandler { get; set; }
        public IRequestHandler RequestHandler { get; set; }
        public IKeyboardHandler KeyboardHandler { get; set; }
        public IList<string> ExecutedScripts { get; } = new List<string>();
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        /// <summary>Navigates the main frame: the request handler may cancel it, else the frame is taken as loaded.</summary>
        public void Load(string url) => navigate(url, TransitionType.Explicit);

        public void Reload() => navigate(Address, TransitionType.Reload);

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            navigate(Address, TransitionType.Explicit);
        }

        private void navigate(string url, TransitionType transition)
        {
            if (RequestHandler != null && RequestHandler.OnBeforeBrowse(this, _browser, _mainFrame, new Request { Url = url, TransitionType = transition }, false, false))
                return;
            Address = url;
            _mainFrame.Url = url;
            FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(_browser, _mainFrame, 200));
        }
    }
}
