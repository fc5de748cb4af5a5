/*
 * Panel that shows a list of entries, with a CustomSearch bar above it and a warning strip, and
 * colours itself by the theme in its PanelSettings. A click on a list item raises CADCommandCalled
 * with the item's Tag text. While no search results are shown, it also records its settings name
 * in Generator.ActiveTabName. On other platforms this happens through visibility changes; under
 * Revit it happens through a WM_PAINT hook on its window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ProdLib_Common;
using DaldeVo;
using static ProdLib_Common.ConstsAndEnums;

namespace MelsaZa
{
    /// <summary>
    /// Interaction logic for SupplierList.xaml
    /// </summary>
    public partial class SupplierList : UserControl
    {
        public event EventHandler<CADCommandCalledEventArgs> CADCommandCalled;
        public PanelSettings Settings;
        public CustomSearch SearchControl { get; set; }

        /// <summary>
        /// The search bar is created with the settings theme before InitializeComponent, but it can
        /// only be added once the XAML container exists.
        /// </summary>
        public SupplierList(PanelSettings settings)
        {
            Settings = settings;
            SearchControl = new CustomSearch(Settings.ThemeColor);
            InitializeComponent();
            SetThemeColors();
            _spSearchBarContainer.Children.Add(SearchControl);
        }
        public void SetListItems(System.Collections.IEnumerable items)
        {
            _lvSuppliers.ItemsSource = items;
        }

        /// <summary>
        /// Settings.ThemeColor is updated first because SetThemeColors reads the theme from
        /// Settings, not from an argument.
        /// </summary>
        public void ChangeThemeColors(PanelSettings.ThemeColors newColor)
        {
            Settings.ThemeColor = newColor;
            SearchControl.SetThemeColors(newColor);
            SetThemeColors();
        }

        public void ShowWarning(string txtWarning)
        {
            _tbWarning.Text = txtWarning;
            _spWarning.Visibility = Visibility.Visible;
        }

        public void HideWarning()
        {
            // Hidden keeps the strip's layout space reserved.
            _spWarning.Visibility = Visibility.Hidden;
        }

        private void SetThemeColors()
        {
            switch (Settings.ThemeColor)
            {
                case PanelSettings.ThemeColors.kAcadDARK:
                    _mainGrid.Background = new SolidColorBrush(Color.FromArgb(255, 59, 68, 83));
                    _lvSuppliers.Foreground = Brushes.White;
                    break;
                case PanelSettings.ThemeColors.kAcadLIGHT:
                    _mainGrid.Background = new SolidColorBrush(Color.FromArgb(255, 245, 245, 245));
                    _lvSuppliers.Foreground = Brushes.Black;
                    break;
                case PanelSettings.ThemeColors.kRevitLIGHT:
                    _mainGrid.Background = Brushes.White;
                    _lvSuppliers.Foreground = Brushes.Black;
                    break;
                case PanelSettings.ThemeColors.kRevitDARK:
                    _mainGrid.Background = new SolidColorBrush(Color.FromArgb(255, 59, 68, 83));
                    _lvSuppliers.Foreground = Brushes.White;
                    break;
            }
        }

        /// <summary>
        /// Items whose Tag is null or renders as empty text raise nothing. The event is not marked
        /// handled, so the click still routes on as usual.
        /// </summary>
        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var item = sender as ListViewItem;

            if (item != null)
            {
                string args = item?.Tag?.ToString();
                if (!String.IsNullOrEmpty(args))
                {
                    CADCommandCalledEventArgs arg = new CADCommandCalledEventArgs();
                    arg.CommandArgs = args;
                    OnCADCommandCalled(arg);
                }
            }

        }

        protected virtual void OnCADCommandCalled(CADCommandCalledEventArgs e)
        {
            CADCommandCalled?.Invoke(this, e);
        }

        /// <summary>
        /// Runs on every visibility change, whether the control is shown or hidden.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Generator.SearchResultsVisible == false && Settings.Platform != ConstsAndEnums.CADSoftware.kRevit)
            {
                Generator.ActiveTabName = this.Settings.Name;
            }
        }

        /// <summary>
        /// Under Revit the visibility event is not used for tracking. Instead, WndProc is hooked
        /// into the window hosting this control, when there is one.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Settings.Platform == ConstsAndEnums.CADSoftware.kRevit)
            {
                var helper = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
                if (helper != null)
                    helper.AddHook(WndProc);
            }
        }

        /// <summary>
        /// Win32 paint message number.
        /// </summary>
        const uint WM_PAINT = 0x000F;
        /// <summary>
        /// On each WM_PAINT while no search results are shown, checks the painted window's root
        /// visual, and if it is a SupplierList its settings name becomes the active tab. Lookup
        /// errors are caught and ignored. Returning zero with handled left false lets the message
        /// continue to normal processing.
        /// </summary>
        static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (Generator.SearchResultsVisible == false)
            {
                if (msg == WM_PAINT)
                {
                    try
                    {
                        var windowsM = System.Windows.Interop.HwndSource.FromHwnd(hwnd).RootVisual;
                        SupplierList? spMain =  windowsM as SupplierList;
                        if (spMain != null)
                        {
                            Generator.ActiveTabName = spMain.Settings.Name;
                        }
                    }
                    catch { }
                }
            }
            return IntPtr.Zero;
        }


    }
}
