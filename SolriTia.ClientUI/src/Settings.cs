using System.Collections.Generic;

namespace SolriTia.ClientUI
{
    /// <summary>
    /// A supplier's settings.json in its Files folder: the margins of each configurator page, keyed by page name.
    /// </summary>
    public class Settings
    {
        public Dictionary<string, page> pages { get; set; } = new Dictionary<string, page>();
    }

    /// <summary>
    /// Margins of a configurator browser inside Grid_ConfiguratorBrowsers.
    /// </summary>
    public class page
    {
        public double marginLeft { get; set; }
        public double marginTop { get; set; }
        public double marginRight { get; set; }
        public double marginBottom { get; set; }

        public page()
        {
        }

        public page(double marginLeft, double marginTop, double marginRight, double marginBottom)
        {
            this.marginLeft = marginLeft;
            this.marginTop = marginTop;
            this.marginRight = marginRight;
            this.marginBottom = marginBottom;
        }
    }
}
