/*
 * Shows a temporary balloon window with a header and text, which closes itself after
 * ShowMilliSeconds or when OK is clicked. Callers set the properties before the window loads,
 * because Window_Loaded copies them into the controls and starts the timer.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Reflection;
using System.Diagnostics;

namespace DaldeVo
{
    public partial class TipBalloon : Window
    {
        public TipBalloon()
        {
            InitializeComponent();
            SetPictures();
            ShowMilliSeconds = 2000;
            BackgroungBrush = System.Windows.Media.Brushes.Firebrick;
        }
        private void SetPictures()
        {
            Icon = UIHelpers.ImageSourceFromFile(System.IO.Path.Combine(UIHelpers.GenericPicturesDirectory, "logo.ico"));
        }

        public void SetPosition(double left, double top)
        {
            Left = left;
            Top = top;
        }
        public int ShowMilliSeconds { get; set; }
        public Brush BackgroungBrush { get; set; }
        public string HeaderText { get; set; }
        public string Text { get; set; }
        DispatcherTimer timer = new DispatcherTimer();

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Path_Tip.Fill = BackgroungBrush;
            TextBlock_HeaderText.Text = HeaderText;
            TextBlock_Text.Text = Text;

            // A TimeSpan tick is 100 ns, so milliseconds times 10000 gives ticks; the default 2000
            // yields 20,000,000 ticks, which is two seconds.
            timer.Interval = new TimeSpan(ShowMilliSeconds * 10000);
            timer.Tick += Timer_Tick;
            timer.Start();
            // Stops the timer once the window closes, whether by the timer or by the OK button.
            Closed += (s, a) => timer.Stop();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            this.Close();
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public static string GetExecutingAssemblyFilepath(bool onlyfolder)
        {
            // Builds the path from the assembly location through a URI, unescapes it and turns
            // forward slashes into backslashes; with onlyfolder true, only the directory part is
            // returned.
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().Location);
            string assemblyFilepath = Uri.UnescapeDataString(uri.Path);
            assemblyFilepath = assemblyFilepath.Replace('/', '\\');
            if (onlyfolder)
                return System.IO.Path.GetDirectoryName(assemblyFilepath);
            else
                return assemblyFilepath;
        }

        private void Link_SolriTia_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Opens a fixed web address with the system's default handler.
            System.Diagnostics.Process.Start(new ProcessStartInfo("http://www.vendor.example") { UseShellExecute = true });
        }
    }
}
