using System.Windows;
using System.Windows.Controls;

namespace SolriTia.ClientUI.Controls
{
    /// <summary>
    /// Shown in place of an alternative's preview while its content is still being produced.
    /// </summary>
    public class LoadingPanel : UserControl
    {
        public LoadingPanel()
        {
            Content = new TextBlock
            {
                Text = "Loading...",
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
        }
    }
}
