/*
 * Shows an about window for the client. The constructor stores the version text and loads the
 * window icon and the logo from the shared generic pictures folder. When the window loads, the
 * version is shown, and if an RTF licence file sits beside the running assembly, its contents fill
 * the rich text box. The OK button closes the window, and clicking the link opens a web page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.IO;
using ElreRia;
using System.Reflection;


using DaldeVo;

namespace SolriTia.ClientUI
{    
    /// <summary>
    /// Interaction logic for AboutBox.xaml
    /// </summary>
    public partial class AboutBox : System.Windows.Window
    {
        public AboutBox(string version)
        {
            InitializeComponent();

            // Window_Loaded copies this value into the text block, so it must be set before
            // loading. Setting it later does not update the display.
            Version = version;

            SetPictures();
        }

        private void SetPictures()
        {
            this.Icon = UIHelpers.ImageSourceFromFile(System.IO.Path.Combine(UIHelpers.GenericPicturesDirectory, "logo.ico"));

            this.Image_Logo.Source = UIHelpers.ImageSourceFromFile(System.IO.Path.Combine(UIHelpers.GenericPicturesDirectory, "logo_isoPNG_hor.png"));
        }

        public string Version { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.TextBlock_Version.Text = this.Version;
            // The file is looked for in the folder of the running assembly, not in the process's
            // working directory. If it is missing, the box keeps the content defined in XAML.
            string EULA_rtf_File = AssemblyDirectory + "\\EULA.rtf";

            if (File.Exists(EULA_rtf_File))
            {
                // The range spans the whole document, so Load replaces all existing content with
                // the RTF.
                TextRange range = new TextRange(this.RichTextBox_EULA.Document.ContentStart, this.RichTextBox_EULA.Document.ContentEnd);
                FileStream fileStream = new FileStream(EULA_rtf_File, FileMode.Open, FileAccess.Read);
                range.Load(fileStream, DataFormats.Rtf);
                fileStream.Close();
            }            
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {            
            this.Close();
        }

        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI. Uri.LocalPath turns it into an ordinary local path with
                // escaped characters decoded, and GetDirectoryName drops the assembly file name.
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                return System.IO.Path.GetDirectoryName(new Uri(codeBase).LocalPath);
            }
        }

        private void Link_SolriTia_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Process.Start hands the address to the shell, which opens it in the default browser.
            System.Diagnostics.Process.Start( "http://www.product-catalogue.example");
        }
    }
}
