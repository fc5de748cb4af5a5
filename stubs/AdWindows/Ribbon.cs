// Stand-in for AdWindows.dll (Autodesk.Windows): the ribbon tree under Revit's UI (tabs, panels, items) and its PreviewExecute event.
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        public static RibbonControl Ribbon { get; } = new RibbonControl();
        public static event EventHandler PreviewExecute;
        /// <summary>Stand-in: raised by the host just before a ribbon item's command runs, with the item as sender.</summary>
        public static void RaisePreviewExecute(RibbonItem item) => PreviewExecute?.Invoke(item, EventArgs.Empty);
    }

    public class RibbonControl
    {
        public ObservableCollection<RibbonTab> Tabs { get; } = new ObservableCollection<RibbonTab>();
        public RibbonTab FindTab(string id) => Tabs.FirstOrDefault(t => t.Id == id);
    }

    public class RibbonTab
    {
        public string Id { get; set; } = "";
        public ObservableCollection<RibbonPanel> Panels { get; } = new ObservableCollection<RibbonPanel>();
    }

    public class RibbonPanel
    {
        /// <summary>
        /// A new panel already has its own Source here, and it cannot be replaced. In AdWindows,
        /// Source is settable and starts as null, so callers assign a new RibbonPanelSource.
        /// </summary>
        public RibbonPanelSource Source { get; } = new RibbonPanelSource();
        public bool IsVisible { get; set; } = true;
    }

    public class RibbonPanelSource
    {
        public string Id { get; set; } = "";
        public string Title { get; set; } = "";
        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
    }

    public class RibbonItemCollection : ObservableCollection<RibbonItem> { }

    public class RibbonItem
    {
        public string Id { get; set; } = "";
        public string Text { get; set; } = "";
        public bool IsEnabled { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        public object Tag { get; set; }
    }

    public class RibbonButton : RibbonItem { }

    public class RibbonSplitButton : RibbonButton
    {
        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
    }
}
