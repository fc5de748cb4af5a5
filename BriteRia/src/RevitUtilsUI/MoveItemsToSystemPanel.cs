using System.Linq;
using Autodesk.Revit.UI;

namespace RevitUtilsUI
{
    /// <summary>
    /// Puts add-in buttons on one of Revit's own tabs. The API only creates items on an add-in's own
    /// tab, so the buttons are made on a temporary tab and, once Revit has initialized its ribbon,
    /// moved through the AdWindows ribbon, and the temporary tab is removed.
    /// </summary>
    public class MoveItemsToSystemPanel
    {
        readonly UIControlledApplication _app;
        string _tabName;
        string _panelName;
        RibbonPanel _panel;

        public MoveItemsToSystemPanel(UIControlledApplication app)
        {
            _app = app;
        }

        public void CreateTemporaryTab(string tabName)
        {
            _tabName = tabName;
            _app.CreateRibbonTab(tabName);
        }

        /// <summary>
        /// A null name makes an untitled panel, for buttons that go into an existing system panel.
        /// </summary>
        public RibbonPanel CreateTemporaryPanel(string panelName)
        {
            _panelName = panelName ?? "";
            _panel = _app.CreateRibbonPanel(_tabName, _panelName);
            return _panel;
        }

        public PushButton CreateTemporaryButton(PushButtonData buttonData)
        {
            return _panel.AddItem(buttonData) as PushButton;
        }

        public SplitButton CreateTemporarySplitButton(SplitButtonData buttonData)
        {
            return _panel.AddItem(buttonData) as SplitButton;
        }

        /// <summary>
        /// With intoSystemPanel the temporary panel's items are appended to the system panel
        /// targetPanelId; otherwise the whole panel is placed on targetTabId after that panel.
        /// Returns false when the tab or the panel is not found.
        /// </summary>
        public bool MoveItems(string targetTabId, string targetPanelId, bool intoSystemPanel)
        {
            var ribbon = Autodesk.Windows.ComponentManager.Ribbon;
            Autodesk.Windows.RibbonTab temporaryTab = ribbon.Tabs.FirstOrDefault(t => t.Id == _tabName);
            Autodesk.Windows.RibbonTab targetTab = ribbon.Tabs.FirstOrDefault(t => t.Id == targetTabId);
            if (temporaryTab == null || targetTab == null)
                return false;
            Autodesk.Windows.RibbonPanel temporaryPanel = temporaryTab.Panels.FirstOrDefault(p => p.Source.Title == _panelName);
            Autodesk.Windows.RibbonPanel systemPanel = targetTab.Panels.FirstOrDefault(p => p.Source.Id == targetPanelId);
            if (temporaryPanel == null || systemPanel == null)
                return false;

            if (intoSystemPanel)
            {
                foreach (Autodesk.Windows.RibbonItem item in temporaryPanel.Source.Items.ToList())
                {
                    temporaryPanel.Source.Items.Remove(item);
                    systemPanel.Source.Items.Add(item);
                }
            }
            else
            {
                temporaryTab.Panels.Remove(temporaryPanel);
                targetTab.Panels.Insert(targetTab.Panels.IndexOf(systemPanel) + 1, temporaryPanel);
            }
            ribbon.Tabs.Remove(temporaryTab);
            return true;
        }
    }
}
