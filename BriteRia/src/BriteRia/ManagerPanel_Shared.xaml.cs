/*
 * A WPF page hosted as a Revit dockable pane that shows one tab per supplier list built by
 * Generator, coloured for Revit's light or dark theme. The theme is read into a static field when
 * the page is constructed and is then used by both instance and static code. The static event
 * handlers reach the panel through ApplicationClass.MainDockableWindow rather than through the
 * sender. A search replaces all tabs with a single results tab, and clearing the search rebuilds
 * the supplier tabs. A CAD command from a supplier list stores the supplier GUID in a static field
 * and posts a ribbon command for Revit to run afterwards.
 */
using System;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using System.Windows.Controls;
using System.Windows;

using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

using MelsaZa;
using ProdLib_Common;
using ElreRia;

#region Namespace

namespace BriteRia
{
  ///
  /// C#-object part of .xaml DockablePane c#-adapted xaml
  ///
  public partial class ManagerPanel_Shared : Page, IDockablePaneProvider
  {
    #region FIELDS AND PROPERTIES

    public UIApplication _uiApp;
    public static PanelSettings.ThemeColors _currentTheme = PanelSettings.ThemeColors.kRevitLIGHT;

    #endregion


    #region Constructor

    ///
    /// Initialize ManagerPanel object, creates GUI object
    ///
    ///
    public ManagerPanel_Shared(UIApplication app)
    {
      _uiApp = app;
      // The theme is sampled only here, so a theme change after construction is not reflected in
      // the colours.
      _currentTheme = Autodesk.Revit.UI.UIThemeManager.CurrentTheme == UITheme.Dark ? PanelSettings.ThemeColors.kRevitDARK : PanelSettings.ThemeColors.kRevitLIGHT;
      InitializeComponent();
    }

    #endregion

    #region METHODS

    ///
    /// User interface will be updated based on current theme settings
    ///
    private void SetThemeColors()
    {
      if (_currentTheme == PanelSettings.ThemeColors.kRevitLIGHT)
      {
        Background = Brushes.White;
        Foreground = Brushes.Black;
        _tcSuppliersTab.Background = new SolidColorBrush(Color.FromRgb(217, 217, 217));

        _tcSuppliersTab.Foreground = Brushes.Black;
        SetTabItemsColors();
      }
      else
      {
        var darkBrush = new SolidColorBrush(Color.FromRgb(34, 41, 51));
        Background = darkBrush;
        Foreground = Brushes.White;
        _tcSuppliersTab.Background = darkBrush;
        _tcSuppliersTab.Foreground = Brushes.White;
        SetTabItemsColors();
      }

      _tcSuppliersTab.UpdateLayout();
    }

    ///
    /// Updates content of elements of this panel, TabControl
    ///
    /// Unused parameter
    public void RefreshContent(bool changed = false)
    {
      // A null result returns early and leaves the existing tabs untouched.
      var suppliersListList = Generator.GeneratePanels(_currentTheme, ConstsAndEnums.CADSoftware.Revit);

      if (suppliersListList == null) return;

      // The tabs are rebuilt on the shared main window instance, not necessarily on this page.
      ApplicationClass.MainDockableWindow._tcSuppliersTab.Items.Clear();

      // Add all tabs
      foreach (var supplierList in suppliersListList)
      {
        // Each refresh creates new panel objects, so the handlers must be attached again to every
        // one of them.
        AddEventTriggers(supplierList);

        supplierList.HideWarning();

        var tabItem = new TabItem()
        {
          Header = supplierList.Settings.Name,
          Content = supplierList
        };
        ApplicationClass.MainDockableWindow._tcSuppliersTab.Items.Add(tabItem);
      }

      // Set active tab
      var activeTab = suppliersListList.FindIndex(x => x.Settings.Name == Generator.ActiveTabName);
      // If the remembered tab name no longer exists, FindIndex gives -1 and the first tab is
      // selected instead.
      if (activeTab == -1) activeTab = 0;
      ApplicationClass.MainDockableWindow._tcSuppliersTab.SelectedIndex = activeTab;

      // Refresh colors
      SetThemeColors();
    }

    /// 
    /// Add event triggers for a SupplierList panel.
    ///
    private static void AddEventTriggers(SupplierList panel)
    {
      panel.CADCommandCalled += DockingPanel_CADCommandCalled;
      panel.SearchControl.SearchCommandCalled += DockingPanel_SearchCommandCalled;
      panel.SearchControl.ClearSearchCommandCalled += DockingPanel_ClearSearchCommandCalled;
    }

    private static void DockingPanel_SearchCommandCalled(object sender, SearchCommandCalledEventArgs e)
    {
      // An empty search string is ignored and the current tabs stay as they are.
      if (e.CommandArgs != "")
      {
        ApplicationClass.MainDockableWindow._tcSuppliersTab.Items.Clear();

        // Fill in the list of seach results.
        var searchResultsPanel = Generator.GenerateSearchResults(_currentTheme, ConstsAndEnums.CADSoftware.Revit);
        AddEventTriggers(searchResultsPanel);

        var tabItem = new TabItem()
        {
          Header = "Search Results",
          Content = searchResultsPanel
        };

        ApplicationClass.MainDockableWindow._tcSuppliersTab.Items.Add(tabItem);
        // The selection is queued on the dispatcher, so it is applied after this handler returns
        // and the new tab is in the control.
        ApplicationClass.MainDockableWindow.Dispatcher.BeginInvoke(new Action(() => ApplicationClass.MainDockableWindow._tcSuppliersTab.SelectedIndex = 0));
      }
    }

    private static void DockingPanel_ClearSearchCommandCalled(object sender, ClearSearchCommandCalledEventArgs e)
    {
      // The supplier tabs are restored only when the single tab shown is the search results tab,
      // matched by its header text.
      if (ApplicationClass.MainDockableWindow._tcSuppliersTab.Items.Count == 1
         && ((TabItem)(ApplicationClass.MainDockableWindow._tcSuppliersTab.Items[0])).Header.ToString() == "Search Results")
        ApplicationClass.MainDockableWindow.RefreshContent();
    }

    private static void DockingPanel_CADCommandCalled(object sender, CADCommandCalledEventArgs e)
    {
      try
      {
        if (e.CommandArgs != "")
        {
          // The supplier GUID is passed through a static field because the posted command runs
          // later and cannot receive arguments directly.
          AbstractCommandClassForSupplier._currentSupplierGUID = e.CommandArgs;
          // The command is looked up under one id first and under a second id if the first is not
          // found.
          var postableCommand = RevitCommandId.LookupCommandId("CustomCtrl_%CustomCtrl_%QUAVOVEX Nordic%ProdLib%Supplier_BuildUp");
          if (postableCommand == null)
          {
            postableCommand = RevitCommandId.LookupCommandId("CustomCtrl_%CustomCtrl_%ProdLib%ProdLib%Supplier_BuildUp");
          }
          // PostCommand only queues the command, and Revit runs it after the current API context
          // returns. CanPostCommand keeps this from being attempted when posting is not allowed.
          if ((postableCommand != null) && (ApplicationClass.MainDockableWindow._uiApp.CanPostCommand(postableCommand)))
          {
            ApplicationClass.MainDockableWindow._uiApp.PostCommand(postableCommand);
          }
        }
      }
      catch (Exception)
      { }
    }

    /// 
    /// Define initial size and position of panel window
    ///
    public void SetupDockablePane(DockablePaneProviderData data)
    {
      // The pane opens tabbed behind the Project Browser.
      data.FrameworkElement = this;
      data.InitialState = new DockablePaneState();
      data.InitialState.DockPosition = DockPosition.Tabbed;
      data.InitialState.TabBehind = Autodesk.Revit.UI.DockablePanes.BuiltInDockablePanes.ProjectBrowser;
    }


    #endregion

    ///
    /// The user interface is updated when panel is displayed
    ///
    private void Active_Loaded(object sender, RoutedEventArgs e)
    {
      RefreshContent();
    }

    ///
    /// Color of one tab is changed after selections and other tab is activated
    ///
    private void _tcSuppliersTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Marking the routed event handled stops it from bubbling further up the element tree.
      e.Handled = true;
      var tabControl = sender as TabControl;
      if (tabControl != null)
      {
        SetTabItemsColors();
        tabControl.UpdateLayout();
      }
    }

    ///
    /// New tab color is selected
    ///
    private void SetTabItemsColors()
    {
      // Every tab is recoloured, not only the changed ones. The selected tab is white in the light
      // theme and (59,68,83) in the dark theme. Unselected tabs take the tab strip colour: grey
      // 217 in the light theme and (34,41,51) in the dark theme.
      foreach (TabItem tab in _tcSuppliersTab.Items)
      {
        // Active tab color
        if (tab == _tcSuppliersTab.SelectedItem)
        {
          if (_currentTheme == PanelSettings.ThemeColors.kRevitLIGHT)
          {
            tab.Background = Brushes.White;
            tab.Foreground = Brushes.Black;
          }
          else
          {
            Brush darkLightBrush = new SolidColorBrush(Color.FromRgb(59, 68, 83));
            tab.Background = darkLightBrush;
            tab.Foreground = Brushes.White;
          }
        }
        else
        {
          if (_currentTheme == PanelSettings.ThemeColors.kRevitLIGHT)
          {
            tab.Background = new SolidColorBrush(Color.FromRgb(217, 217, 217));
            tab.Foreground = Brushes.Black;
          }
          else
          {
            var darkBrush = new SolidColorBrush(Color.FromRgb(34, 41, 51));
            tab.Background = darkBrush;
            tab.Foreground = Brushes.White;
          }
        }
      }
    }
  }
}

#endregion
