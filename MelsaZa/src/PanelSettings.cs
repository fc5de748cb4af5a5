using static ProdLib_Common.ConstsAndEnums;

namespace MelsaZa
{
    /// <summary>
    /// Holds the settings of a panel. This class is being used when creating panels.
    /// </summary>
    public class PanelSettings
    {
        /// <summary>
        /// The numeric values pair each platform with a light and a dark variant; code that stores
        /// or compares them as integers relies on this order.
        /// </summary>
        public enum ThemeColors
        {
            kAcadLIGHT = 0,
            kAcadDARK = 1,
            kRevitLIGHT = 2,
            kRevitDARK = 3,
        }

        /// <summary>
        /// The default color theme of the panel
        /// </summary>
        public ThemeColors ThemeColor { get; set; }

        /// <summary>
        /// AutoCAD or Revit panel
        /// </summary>
        public CADSoftware Platform { get; set; }

        /// <summary>
        /// The name of the panel
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Only stores the values; no validation is done, so a null name passes through to the tab
        /// title.
        /// </summary>
        public PanelSettings(string name, CADSoftware platform, ThemeColors themeColor)
        {
            Name = name;
            Platform = platform;
            ThemeColor = themeColor;
        }
    }
}
