/*
 * Implements a drop-down list whose options appear in a popup that is built from the Items list
 * each time the main border is clicked. Choosing an option sets SelectedItem, which updates the
 * shown text, raises OnSelectedItemChanged when the item changed, and closes the popup. A static
 * flag shared by all instances records that a popup is open. A mouse-down on the border while the
 * flag is set closes the popup and suppresses the mouse-up that follows, so that click closes the
 * list instead of reopening it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace DaldeVo
{
    /// <summary>
    /// Interaction logic for SolriTiaDropDownList.xaml
    /// </summary>
    public partial class SolriTiaDropDownList : UserControl
    {
        /// <summary>
        /// Shared by every instance: set when a popup opens, cleared when the popup closes or is
        /// dismissed by a mouse-down on the border.
        /// </summary>
        public static bool IsOpenReserved = false;
        Popup popup;
        
        public List<SolriTiaDropDownItem> Items { get; set; }
        private SolriTiaDropDownItem _selectedItem;
        private event System.EventHandler _onSelectedItemChanged;
        public event System.EventHandler OnSelectedItemChanged
        {
            add { _onSelectedItemChanged += value; }
            remove { _onSelectedItemChanged -= value; }
        }
        /// <summary>
        /// The new item must not be null, since its Text is read. The event fires with the item as
        /// sender and null args, and only when the reference differs from the previous one;
        /// assigning the same item again refreshes the text without raising it.
        /// </summary>
        public SolriTiaDropDownItem SelectedItem { get { return _selectedItem; } set
            {
                var prev = _selectedItem;
                _selectedItem = value;
                this.TextBlock_Text.Text = value.Text;
                if (_onSelectedItemChanged != null && (System.Object)prev != (System.Object)value)
                    _onSelectedItemChanged(value, null);
            } }

        public double TextHeight
        {
            get { return (double)TextBlock_Text.FontSize; }
            set { TextBlock_Text.FontSize = value; }
        }

        public double CornerRadius
        {
            // The setter applies one radius to all four corners, so reading the bottom-left corner
            // returns that value.
            get { return (double)Border_Main.CornerRadius.BottomLeft; }
            set { Border_Main.CornerRadius = new CornerRadius(value); }
        }

        public double BThickness
        {
            // Reads only the left side, which matches the uniform thickness the setter applies.
            get { return (double)Border_Main.BorderThickness.Left; }
            set { Border_Main.BorderThickness = new Thickness(value); }
        }

        public SolriTiaDropDownList()
        {
            InitializeComponent();
            Items = new List<SolriTiaDropDownItem>();
            TextBlock_Text.FontSize = 14;
        }

        private void Border_Main_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Swallows the mouse-up that follows a mouse-down which just closed the popup, so the
            // same click does not reopen it.
            if (preventopenpopup)
            {
                preventopenpopup = false;
                return;
            }
            IsOpenReserved = true;
            // A fresh popup is built on every open, sized to the border's current width, with one
            // grid row per item in list order.
            popup = new Popup();
            popup.Width = Border_Main.ActualWidth;
            popup.Closed += popup_Closed;
            Grid grid = new Grid();
            Border pGrid = new Border();
            pGrid.Background = System.Windows.Media.Brushes.White;
            pGrid.BorderBrush = System.Windows.Media.Brushes.LightGray;
            pGrid.BorderThickness = new Thickness(2);
            pGrid.Child = grid;
            int index = 0;
            foreach (var prod in Items)
            {
                grid.RowDefinitions.Add(new RowDefinition());
                TextBlock textblock = new TextBlock();
                textblock.Background = Brushes.White;
                textblock.Text = prod.Text;
                textblock.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                textblock.MouseLeftButtonUp += textblock_MouseLeftButtonUp;
                textblock.MouseEnter += textblock_MouseEnter;
                textblock.MouseLeave += textblock_MouseLeave;
                // The item is stored in Tag so that the click handler can recover it from the
                // clicked TextBlock.
                textblock.Tag = prod;
                textblock.Margin = new Thickness(4, 2, 2, 2);
                textblock.FontSize = TextBlock_Text.FontSize;
                grid.Children.Add(textblock);
                Grid.SetRow(textblock, index);
                index++;
            }
            popup.Child = pGrid;
            popup.PlacementTarget = (UIElement)Border_Main;
            popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            // With StaysOpen false the popup closes when the user clicks outside it, and
            // popup_Closed then clears the shared flag.
            popup.StaysOpen = false;
            popup.IsOpen = true;
        }

        void popup_Closed(object sender, System.EventArgs e)
        {
            IsOpenReserved = false;
        }

        private void textblock_MouseLeave(object sender, MouseEventArgs e)
        {
            var sndr = sender as TextBlock;
            sndr.Background = Brushes.White;
        }
        private void textblock_MouseEnter(object sender, MouseEventArgs e)
        {
            var sndr = sender as TextBlock;
            sndr.Background = Brushes.LightGray;
        }

        private bool preventopenpopup = false;
        void textblock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var prod = (SolriTiaDropDownItem)(sender as TextBlock).Tag;
            SelectedItem = prod;
            popup.IsOpen = false;
        }

        private void Border_Main_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsOpenReserved && popup != null)
            {
                popup.IsOpen = false;
                IsOpenReserved = false;
                preventopenpopup = true;
            }
        }
    }

    public class SolriTiaDropDownItem
    {
        public SolriTiaDropDownItem(string text, string value)
        {
            Text = text;
            Value = value;
        }
        public string Value { get; set; }
        public string Text { get; set; }
    }
}
