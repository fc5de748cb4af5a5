/*
 * Search bar with a quick-search text box and an expander of filter pills: four fixed supplier-tag
 * pills, plus one pill per top-level classification built at construction unless the panel is
 * offline. The control mirrors the shared Generator.CurrentSearch both ways. User input (typing,
 * pill clicks, the expander, clear) writes into it, and any PropertyChanged from it redraws the
 * box, pills and expander through RefreshUI. Each pill's Tag holds a ClassificationProperties
 * whose Selected flag is the pill's state, and TogglePill keeps that flag and the fill in step.
 * Searching and clearing are not done here; they are announced through SearchCommandCalled and
 * ClearSearchCommandCalled.
 */
using ProdLib_Common;
using ElreRia;
using DaldeVo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MelsaZa
{
    /// <summary>
    /// Interaction logic for CustomSearch.xaml
    /// </summary>
    public partial class CustomSearch : UserControl
    {
        public event EventHandler<SearchCommandCalledEventArgs> SearchCommandCalled;
        public event EventHandler<ClearSearchCommandCalledEventArgs> ClearSearchCommandCalled;

        /// <summary>
        /// Current theme. TogglePill reads it to pick the selected fill, so SetThemeColors updates
        /// it before re-toggling the pills.
        /// </summary>
        private PanelSettings.ThemeColors ThemeColor;

        /// <summary>
        /// Placeholder shown in gray while the stored search text is empty and the box lacks
        /// keyboard focus; the focus and key handlers compare the box text to it to know when to
        /// blank it.
        /// </summary>
        public string SearchTextNull = "Quick Search...";

        /// <summary>
        /// Order matters here. ThemeColor is set before any TogglePill call, named elements exist
        /// only after InitializeComponent, and GenerateClasifications must fill every pill Tag
        /// before SetThemeColors and RefreshUI cast those Tags to ClassificationProperties.
        /// </summary>
        public CustomSearch(PanelSettings.ThemeColors themeColor)
        {
            ThemeColor = themeColor;
            InitializeComponent();
            SetPictures();
            GenerateClasifications();
            SetThemeColors(themeColor);
            RefreshUI();

            // From here on, every change reported by the shared search re-syncs this control.
            Generator.CurrentSearch.PropertyChanged += CurrentSearch_PropertyChanged;
        }

        private void CurrentSearch_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshUI();
        }

        /// <summary>
        /// Pushes the whole state of Generator.CurrentSearch onto the controls. Because TogglePill
        /// writes Selected, this also resets each pill's flag to match the search. For example,
        /// SupplierTags holding only kMEP leaves _mep selected and the other three supplier pills
        /// cleared.
        /// </summary>
        private void RefreshUI()
        {
            if (Generator.CurrentSearch == null)
                return;

            _tbSearchButton.Visibility = Visibility.Visible;
            // With empty search text, the placeholder shows unless the user is typing in the box.
            // The clear button stays visible only while results are on screen, so it can still
            // close them.
            if (Generator.CurrentSearch.SearchText == "")
            {
                if (_tbSearch.IsKeyboardFocused == false)
                {
                    _tbSearch.Text = SearchTextNull;
                    _tbSearch.Foreground = System.Windows.Media.Brushes.Gray;
                }
                else
                {
                    _tbSearch.Text = "";
                    _tbSearch.Foreground = System.Windows.Media.Brushes.Black;
                }
                _tbClearButton.Visibility = Generator.SearchResultsVisible ? Visibility.Visible : Visibility.Hidden;
            }
            else
            {
                _tbSearch.Text = Generator.CurrentSearch.SearchText;
                _tbSearch.Foreground = System.Windows.Media.Brushes.Black;
                _tbClearButton.Visibility = Visibility.Visible;
            }
            _expander.IsExpanded = Generator.CurrentSearch.Expanded;

            TogglePill(_struct, Generator.CurrentSearch.SupplierTags.Contains(ConstsAndEnums.SupplierTags.kStructural));
            TogglePill(_archi, Generator.CurrentSearch.SupplierTags.Contains(ConstsAndEnums.SupplierTags.kArchitecture));
            TogglePill(_mep, Generator.CurrentSearch.SupplierTags.Contains(ConstsAndEnums.SupplierTags.kMEP));
            TogglePill(_buildup, Generator.CurrentSearch.SupplierTags.Contains(ConstsAndEnums.SupplierTags.kBuildup));

            // Offline means either no classification pills were built or an image download failed,
            // so the panel stays hidden instead of being synced.
            if (Generator.PanelIsOffline)
            {
                _wpClassification.Visibility = Visibility.Hidden;
            }
            else
            {
                foreach (var item in _wpClassification.Children)
                {
                    if (item is System.Windows.Controls.Border i)
                    {
                        // Pills are matched to the search's classifications by GUID, not by object
                        // identity, so an equal classification from another list still selects the
                        // pill.
                        string guid = ((ClassificationProperties)i.Tag).GUID;
                        TogglePill(i, Generator.CurrentSearch.Classifications.Find(i => i.GUID == guid) != null);
                    }
                }
            }
        }

        /// <summary>
        /// Tags the four fixed supplier pills and, when online, builds one bordered image pill per
        /// top-level classification. The supplier Tags keep the constructor's empty GUID, which
        /// OnSelectPill uses to tell them from classification pills.
        /// </summary>
        private void GenerateClasifications()
        {
            _buildup.Tag = new ClassificationProperties() { SupplierTag = ConstsAndEnums.SupplierTags.kBuildup };
            _mep.Tag = new ClassificationProperties() { SupplierTag = ConstsAndEnums.SupplierTags.kMEP };
            _archi.Tag = new ClassificationProperties() { SupplierTag = ConstsAndEnums.SupplierTags.kArchitecture };
            _struct.Tag = new ClassificationProperties() { SupplierTag = ConstsAndEnums.SupplierTags.kStructural };

            if (Generator.PanelIsOffline)
            {
                _wpClassification.Visibility = Visibility.Hidden;
                return;
            }

            foreach (ClassificationProperties item in Generator.TopLevelClassifications)
            {
                var brd = new System.Windows.Controls.Border()
                {
                    Style = (System.Windows.Style)FindResource("ImgBorderStyle2"),
                    Tag = item
                };
                var img = new System.Windows.Controls.Image();
                // ImageBitmap is created lazily and cached, so this read and the next return the
                // same instance. Both return null when offline or when the item has no image name.
                img.Source = item.ImageBitmap;
                if (item.ImageBitmap != null)
                    item.ImageBitmap.DownloadFailed += _picture_DownloadFailed;
                img.ToolTip = item.Name;
                brd.Child = img;
                _wpClassification.Children.Add(brd);
            }
        }

        /// <summary>
        /// Sets the shared offline flag, so later ImageBitmap reads create no more bitmaps and
        /// RefreshUI keeps the classification panel hidden.
        /// </summary>
        private void _picture_DownloadFailed(object? sender, ExceptionEventArgs e)
        {
            Generator.PanelIsOffline = true;
            _wpClassification.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Label colours follow the four known themes; any other value leaves them unchanged.
        /// Afterwards each pill is re-toggled with its own Selected flag, only to recompute its
        /// fill for the new theme.
        /// </summary>
        public void SetThemeColors(PanelSettings.ThemeColors newColor)
        {
            ThemeColor = newColor;
            switch (newColor)
            {
                case PanelSettings.ThemeColors.kAcadDARK:
                    _labelType.Foreground = System.Windows.Media.Brushes.White;
                    _labelClasification.Foreground = System.Windows.Media.Brushes.White;
                    break;

                case PanelSettings.ThemeColors.kAcadLIGHT:
                    _labelType.Foreground = System.Windows.Media.Brushes.Black;
                    _labelClasification.Foreground = System.Windows.Media.Brushes.Black;
                    break;

                case PanelSettings.ThemeColors.kRevitLIGHT:
                    _labelType.Foreground = System.Windows.Media.Brushes.Black;
                    _labelClasification.Foreground = System.Windows.Media.Brushes.Black;
                    break;

                case PanelSettings.ThemeColors.kRevitDARK:
                    _labelType.Foreground = System.Windows.Media.Brushes.White;
                    _labelClasification.Foreground = System.Windows.Media.Brushes.White;
                    break;
            }

            TogglePill(_struct, ((ClassificationProperties)_struct.Tag).Selected);
            TogglePill(_archi, ((ClassificationProperties)_archi.Tag).Selected);
            TogglePill(_mep, ((ClassificationProperties)_mep.Tag).Selected);
            TogglePill(_buildup, ((ClassificationProperties)_buildup.Tag).Selected);

            foreach (var item in _wpClassification.Children)
            {
                if (item is System.Windows.Controls.Border i)
                {
                    TogglePill(i, ((ClassificationProperties)i.Tag).Selected);
                }
            }
        }

        /// <summary>
        /// Loads the fixed icons by file name from the generic pictures folder.
        /// </summary>
        private void SetPictures()
        {
            _tbSearchImg.Source = UIHelpers.ImageSourceFromFile(Path.Combine(UIHelpers.GenericPicturesDirectory, "search.png"));
            _tbClearImg.Source = UIHelpers.ImageSourceFromFile(Path.Combine(UIHelpers.GenericPicturesDirectory, "clear.png"));

            _structImg.Source = UIHelpers.ImageSourceFromFile(Path.Combine(UIHelpers.GenericPicturesDirectory, "icon_structural.png"));
            _archiImg.Source = UIHelpers.ImageSourceFromFile(Path.Combine(UIHelpers.GenericPicturesDirectory, "icon_architectural.png"));
            _mepImg.Source = UIHelpers.ImageSourceFromFile(Path.Combine(UIHelpers.GenericPicturesDirectory, "icon_mep.png"));
            _buildupImg.Source = UIHelpers.ImageSourceFromFile(Path.Combine(UIHelpers.GenericPicturesDirectory, "icon_buildup.png"));

        }

        /// <summary>
        /// Puts the placeholder back when the user leaves the box with no stored search text.
        /// </summary>
        private void _tbSearch_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Generator.CurrentSearch.SearchText == "")
            {
                _tbSearch.Text = SearchTextNull;
                _tbSearch.Foreground = System.Windows.Media.Brushes.Gray;
            }
            else
            {
                _tbSearch.Foreground = System.Windows.Media.Brushes.Black;
            }
        }

        /// <summary>
        /// Enter only raises the search event. Every other key copies the box text into the shared
        /// search, so by the time Enter is released the text from earlier keystrokes is already
        /// stored.
        /// </summary>
        private void _tbSearch_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                DoSearch();
            }
            else
            {
                Generator.CurrentSearch.SearchText = _tbSearch.Text;
            }
        }

        /// <summary>
        /// Blanks the placeholder when the box gains focus, so typing starts from empty text.
        /// KeyDown does the same in case keys arrive while the placeholder is still shown.
        /// </summary>
        private void _tbSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            if (_tbSearch.Text == SearchTextNull)
            {
                _tbSearch.Text = "";
                _tbSearch.Foreground = System.Windows.Media.Brushes.Black;
            }
        }

        private void _tbSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (_tbSearch.Text == SearchTextNull)
            {
                _tbSearch.Text = "";
                _tbSearch.Foreground = System.Windows.Media.Brushes.Black;
            }
        }

        /// <summary>
        /// Flips the clicked pill, then rebuilds the matching filter list from the Selected flags
        /// of every pill in its group and assigns a new list to the shared search. The order
        /// follows pill order, not click order: clicking MEP then Structural gives [kStructural,
        /// kMEP].
        /// </summary>
        private void OnSelectPill(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Controls.Border bItem = sender as System.Windows.Controls.Border;
            var tag = ((ClassificationProperties)bItem.Tag);
            TogglePill(bItem, !tag.Selected);

            // An empty GUID marks one of the four supplier-tag pills; classification pills carry
            // the GUID of their item.
            if (tag.GUID == "")
            {
                var list = new List<ConstsAndEnums.SupplierTags>();
                if (((ClassificationProperties)_struct.Tag).Selected)
                    list.Add(ConstsAndEnums.SupplierTags.kStructural);
                if (((ClassificationProperties)_archi.Tag).Selected)
                    list.Add(ConstsAndEnums.SupplierTags.kArchitecture);
                if (((ClassificationProperties)_mep.Tag).Selected)
                    list.Add(ConstsAndEnums.SupplierTags.kMEP);
                if (((ClassificationProperties)_buildup.Tag).Selected)
                    list.Add(ConstsAndEnums.SupplierTags.kBuildup);
                Generator.CurrentSearch.SupplierTags = list;
            }
            else
            {
                var list = new List<ClassificationProperties>();
                foreach (var item in _wpClassification.Children)
                {
                    if (item is System.Windows.Controls.Border i)
                    {
                        ClassificationProperties? prop = ((ClassificationProperties)i.Tag);
                        if (prop.Selected)
                            list.Add(prop);
                    }
                }
                Generator.CurrentSearch.Classifications = list;
            }
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            ClearSearch();
        }

        /// <summary>
        /// With results on screen the button clears everything and notifies listeners; otherwise it
        /// only empties the text. Marking the event handled stops the press from routing further.
        /// </summary>
        private void _tbClearButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Generator.SearchResultsVisible)
            {
                ClearSearch();
            }
            else
            {
                Generator.CurrentSearch.SearchText = "";
            }
            e.Handled = true;
        }

        /// <summary>
        /// Pills and the shared search are reset before the event is raised, so handlers see an
        /// empty search. TogglePill's default argument deselects each classification pill.
        /// </summary>
        private void ClearSearch()
        {
            TogglePill(_struct, false);
            TogglePill(_archi, false);
            TogglePill(_mep, false);
            TogglePill(_buildup, false);
            foreach (var item in _wpClassification.Children)
            {
                if (item is System.Windows.Controls.Border i)
                {
                    TogglePill(i);
                }
            }

            Generator.CurrentSearch.SearchText = "";
            Generator.CurrentSearch.SupplierTags = new List<ConstsAndEnums.SupplierTags>();
            Generator.CurrentSearch.Classifications = new List<ClassificationProperties>();

            ClearSearchCommandCalledEventArgs args = new ClearSearchCommandCalledEventArgs();
            args.CommandArgs = "clear search";
            OnClearSearchCommandCalled(args);
        }

        protected virtual void OnClearSearchCommandCalled(ClearSearchCommandCalledEventArgs e)
        {
            ClearSearchCommandCalled?.Invoke(this, e);
        }

        private void Search_Click(object sender, RoutedEventArgs e)
        {
            DoSearch();
        }

        private void _tbSearchButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DoSearch();
            e.Handled = true;
        }

        /// <summary>
        /// Only announces the request with CommandArgs "search". The criteria are not passed along
        /// and stay in Generator.CurrentSearch.
        /// </summary>
        private void DoSearch()
        {
            SearchCommandCalledEventArgs args = new SearchCommandCalledEventArgs();
            args.CommandArgs = "search";
            OnSearchCommandCalled(args);
        }

        protected virtual void OnSearchCommandCalled(SearchCommandCalledEventArgs e)
        {
            SearchCommandCalled?.Invoke(this, e);
        }

        /// <summary>
        /// Sets the pill's Selected flag and its fill together. A selected pill gets a near-white
        /// fill on dark themes and a dark blue-gray one on light themes, the reverse of the panel
        /// backgrounds SupplierList uses; an unselected pill is transparent. A null pill is
        /// ignored, but a pill whose Tag is not a ClassificationProperties throws on the cast.
        /// </summary>
        private void TogglePill(System.Windows.Controls.Border pill, bool selected = false)
        {
            if (pill != null)
            {
                ((ClassificationProperties)pill.Tag).Selected = selected;
                if (((ClassificationProperties)pill.Tag).Selected)
                {
                    if (ThemeColor == PanelSettings.ThemeColors.kAcadDARK ||
                        ThemeColor == PanelSettings.ThemeColors.kRevitDARK)
                    {
                        pill.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 245, 245, 245));
                    }
                    else
                    {
                        pill.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 59, 68, 83));
                    }
                }
                else
                {
                    pill.Background = System.Windows.Media.Brushes.Transparent;
                }
            }
        }

        /// <summary>
        /// Both expander handlers store the state so RefreshUI can restore it after the shared
        /// search changes.
        /// </summary>
        private void _expander_Collapsed(object sender, RoutedEventArgs e)
        {
            Generator.CurrentSearch.Expanded = _expander.IsExpanded;
        }

        private void _expander_Expanded(object sender, RoutedEventArgs args)
        {
            Generator.CurrentSearch.Expanded = _expander.IsExpanded;
        }
    }

    /// <summary>
    /// Filter data behind one pill: its selection flag, display name, GUID, image name and supplier
    /// tag. The constructor starts every string empty and the tag at kAll.
    /// </summary>
    public class ClassificationProperties
    {
        private BitmapImage _picture;

        public ClassificationProperties(bool selected = false)
        {
            Selected = selected;
            Name = "";
            GUID = "";
            ImageName = "";
            SupplierTag = ConstsAndEnums.SupplierTags.kAll;

        }

        public bool Selected { get; set; }
        public string Name { get; set; }
        public string GUID { get; set; }
        public string ImageName { get; set; }
        public ConstsAndEnums.SupplierTags SupplierTag { get; set; }

        /// <summary>
        /// Creates the image on first read, but only if the panel is online and an image name
        /// exists, by appending the name to a fixed base path. Otherwise it returns the cached
        /// bitmap or null. A bitmap created before going offline is still returned afterwards.
        /// </summary>
        public BitmapImage ImageBitmap
        {
            get
            {
                if (!(Generator.PanelIsOffline) && (_picture == null) && (ImageName != ""))
                    _picture = new BitmapImage(new Uri("https://images.example/classificationimages_alias/" + ImageName));
                return _picture;
            }
        }
    }
}
