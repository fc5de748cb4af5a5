/*
 * Shows an error message and a caption in a window that can be dragged, with an optional link
 * built from a "display|target" string passed to the constructor. Clicking the link hands the
 * target to the shell.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace DaldeVo
{
    public partial class ErrorWindow : Window
    {
        /// <summary>
        /// Target opened when the link is clicked; stays empty when no link information was given,
        /// in which case the link is collapsed.
        /// </summary>
        string linkurl = "";

        public ErrorWindow(string message, string caption, string linkinformation)
        {
            InitializeComponent();
            SetPictures();
            TextBlock_Message.Text = message;
            TextBlock_Caption.Text = caption;
            if (String.IsNullOrEmpty(linkinformation))
            {
                Link_Link.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                Link_Link.Visibility = System.Windows.Visibility.Visible;
                // Only the first two '|' parts are used: "abc|xyz" shows abc and opens xyz, while
                // "abc" alone shows and opens abc.
                string[] info = linkinformation.Split('|');
                string displayedlink = info[0];
                string linkurl = displayedlink;
                if (info.Length > 1)
                {
                    linkurl = info[1];
                }
                Link_Link.Text = displayedlink;
                this.linkurl = linkurl;
            }
        }
        private void SetPictures()
        {
            Image_Logo.Source = UIHelpers.ImageSourceFromFile(System.IO.Path.Combine(UIHelpers.GenericPicturesDirectory, "logo_isoPNG_hor.png"));
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            this.DragMove();
        }

        private void TextBlock_Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Link_Link_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // UseShellExecute lets the system open the target with its default handler; any
                // exception from the launch is swallowed, so the window stays open.
                Process.Start(new ProcessStartInfo(linkurl) { UseShellExecute = true });
            }
            catch
            {
                // nothing
            }
        }
    }
}
