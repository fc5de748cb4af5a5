/*
 * A borderless Windows Forms window, hidden from the taskbar and filled by a WebBrowser control
 * that suppresses script error dialogs. Setting Address stores the URI and sends the browser to
 * it.
 */
using System;
using System.Windows.Forms;

namespace SolriTia.ClientUI
{
    public class WebBrowserForm : System.Windows.Forms.Form
    {
        private System.Uri _address;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.WebBrowser webBrowser1;

        public WebBrowserForm()
        {
            // This must run before Address is set, because the setter uses webBrowser1.
            InitializeComponent();
        }

        public Uri Address
        {
            // Returns the last assigned value, which can differ from the page the browser is
            // showing after link clicks.
            get { return _address; }
            set
            {
                _address = value;
                webBrowser1.Url = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.ScriptErrorsSuppressed = true;
            this.webBrowser1.Size = new System.Drawing.Size(791, 518);
            this.webBrowser1.TabIndex = 0;
            this.webBrowser1.Url = new System.Uri("", System.UriKind.Relative);
            // 
            // WebBrowserForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(791, 518);
            this.Controls.Add(this.webBrowser1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "WebBrowserForm";
            this.ShowInTaskbar = false;
            this.Text = "WebBrowserForm";
            this.ResumeLayout(false);
        }
    }
}
