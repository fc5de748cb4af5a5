using System;

namespace MelsaZa
{
    /// <summary>
    /// A command the palette asks the CAD program to run, e.g. "PRODLIB_SHOWUI &lt;supplier guid&gt;".
    /// </summary>
    public class CADCommandCalledEventArgs : EventArgs
    {
        public string CommandArgs { get; set; } = "";
    }

    public class SearchCommandCalledEventArgs : EventArgs
    {
        public string CommandArgs { get; set; } = "";
    }

    public class ClearSearchCommandCalledEventArgs : EventArgs
    {
        public string CommandArgs { get; set; } = "";
    }
}
