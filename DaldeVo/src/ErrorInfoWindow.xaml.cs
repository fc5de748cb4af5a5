/*
 * Shows an error message and a caption in a window that can be dragged, and lets the user copy the
 * message to the clipboard or close the window.
 */
using System.Windows;
using System.Windows.Input;

namespace DaldeVo
{
    public partial class ErrorInfoWindow : Window
    {
        /// <summary>
        /// Holds the message passed to the constructor, so Copy puts this on the clipboard rather
        /// than the TextBox's current text.
        /// </summary>
        string message = "";
        
        public ErrorInfoWindow(string message, string caption)
        {
            InitializeComponent();
            SetPictures();
            this.message = message;
            TextBox_Message.Text = message;
            TextBlock_Caption.Text = caption;
        }
        private void SetPictures()
        {
            Image_Logo.Source = UIHelpers.ImageSourceFromFile(System.IO.Path.Combine(UIHelpers.GenericPicturesDirectory, "logo_isoPNG_hor.png"));
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the press as handled so it goes no further, then lets the user drag the window
            // by this border.
            e.Handled = true;
            this.DragMove();
        }

        private void TextBlock_Copy_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Clipboard.SetText(message);
        }

        private void TextBlock_Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
    }
}
