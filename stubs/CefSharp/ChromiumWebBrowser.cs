// Stand-in for CefSharp.WinForms (ChromiumWebBrowser, CefSettings): a plain WinForms control that keeps the address, handlers and bound objects; no page is rendered.
using System;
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

        private class Browser : IBrowser { }

        private class Request : IRequest
        {
            public string Url { get; set; }
            public TransitionType TransitionType { get; set; }
        }

        private readonly Frame _mainFrame = new Frame();
        private readonly Browser _browser = new Browser();

        public ChromiumWebBrowser(string address, RequestContext requestContext = null)
        {
            Address = address;
        }

        public string Address { get; }
        public IJavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();
        public BrowserSettings BrowserSettings { get; } = new BrowserSettings();
        public IDownloadHandler DownloadHandler { get; set; }
        public IRequestHandler RequestHandler { get; set; }
        public IKeyboardHandler KeyboardHandler { get; set; }
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        /// <summary>Navigates the main frame once the control exists: the request handler may cancel it, else the frame is taken as loaded.</summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (RequestHandler != null && RequestHandler.OnBeforeBrowse(this, _browser, _mainFrame, new Request { Url = Address, TransitionType = TransitionType.Explicit }, false, false))
                return;
            _mainFrame.Url = Address;
            FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(_mainFrame));
        }
    }
}
