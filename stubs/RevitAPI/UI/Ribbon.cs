// Stand-in for the Revit UI API (RevitAPIUI.dll, Autodesk.Revit.UI): ribbon panels and buttons (mirrored into the AdWindows ribbon) and dockable panes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    /// <summary>Keeps the AdWindows ribbon that Revit's own tabs live in.</summary>
    internal static class RibbonHost
    {
        public static void EnsureSystemTabs()
        {
            var ribbon = Autodesk.Windows.ComponentManager.Ribbon;
            foreach (var (tab, panel, title) in new[] { ("Modify", "modify_shr", "Modify"), ("Annotate", "detail_shr", "Detail") })
            {
                if (ribbon.FindTab(tab) != null) continue;
                var t = new Autodesk.Windows.RibbonTab { Id = tab };
                var p = new Autodesk.Windows.RibbonPanel();
                p.Source.Id = panel;
                p.Source.Title = title;
                t.Panels.Add(p);
                ribbon.Tabs.Add(t);
            }
        }
        public static bool ButtonExists(string id) =>
            Autodesk.Windows.ComponentManager.Ribbon.Tabs.SelectMany(t => t.Panels).SelectMany(p => p.Source.Items).Any(i => i.Id == id);
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name) { Name = name; }
        public string Name { get; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        /// <summary>
        /// The help is dropped in this stub, whereas Revit attaches it to the item so that F1 opens
        /// it.
        /// </summary>
        public void SetContextualHelp(ContextualHelp contextualHelp) { }
    }

    public abstract class ButtonData : RibbonItemData
    {
        object _image, _largeImage, _toolTipImage;
        protected ButtonData(string name, string text) : base(name) { Text = text; }
        public string Text { get; set; }
        public System.Windows.Media.ImageSource Image { get => (System.Windows.Media.ImageSource)_image; set => _image = value; }
        public System.Windows.Media.ImageSource LargeImage { get => (System.Windows.Media.ImageSource)_largeImage; set => _largeImage = value; }
        public System.Windows.Media.ImageSource ToolTipImage { get => (System.Windows.Media.ImageSource)_toolTipImage; set => _toolTipImage = value; }
    }

    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public string AvailabilityClassName { get; set; }
    }

    public class SplitButtonData : ButtonData
    {
        public SplitButtonData(string name, string text) : base(name, text) { }
    }

    public class RibbonItem
    {
        internal RibbonItem(RibbonPanel panel, RibbonItemData data, Autodesk.Windows.RibbonItem adItem)
        {
            Panel = panel;
            Name = data.Name;
            ToolTip = data.ToolTip;
            LongDescription = data.LongDescription;
            AdItem = adItem;
            adItem.Tag = this;
        }
        internal RibbonPanel Panel { get; }
        internal Autodesk.Windows.RibbonItem AdItem { get; }
        public string Name { get; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        public bool Visible { get => AdItem.IsVisible; set => AdItem.IsVisible = value; }
        public string ItemText => AdItem.Text;
        /// <summary>
        /// The help is dropped in this stub, whereas Revit attaches it to the item so that F1 opens
        /// it.
        /// </summary>
        public void SetContextualHelp(ContextualHelp contextualHelp) { }
    }

    public class RibbonButton : RibbonItem
    {
        object _largeImage;
        internal RibbonButton(RibbonPanel panel, ButtonData data, Autodesk.Windows.RibbonItem adItem) : base(panel, data, adItem)
        {
            _largeImage = data.LargeImage;
        }
        public System.Windows.Media.ImageSource LargeImage { get => (System.Windows.Media.ImageSource)_largeImage; set => _largeImage = value; }
    }

    public class PushButton : RibbonButton
    {
        internal PushButton(RibbonPanel panel, PushButtonData data, Autodesk.Windows.RibbonItem adItem) : base(panel, data, adItem)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
            AvailabilityClassName = data.AvailabilityClassName;
        }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public string AvailabilityClassName { get; set; }
        internal RevitCommandId CommandId => new RevitCommandId(AdItem.Id);

        /// <summary>
        /// Stand-in: the user clicks the button. As Revit does, this raises PreviewExecute, asks the availability
        /// class (when one is named), then creates the command class from its assembly and runs Execute.
        /// </summary>
        public Result Click(UIApplication uiApp)
        {
            Autodesk.Windows.ComponentManager.RaisePreviewExecute(AdItem);
            if (!IsAvailable(uiApp)) return Result.Cancelled;
            Assembly asm = LoadAssembly(AssemblyName);
            var command = (IExternalCommand)Activator.CreateInstance(asm.GetType(ClassName, true), true);
            string message = "";
            return command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
        }

        /// <summary>Stand-in: what Revit asks before it enables the button.</summary>
        public bool IsAvailable(UIApplication uiApp)
        {
            if (string.IsNullOrEmpty(AvailabilityClassName)) return true;
            Assembly asm = LoadAssembly(AssemblyName);
            var availability = (IExternalCommandAvailability)Activator.CreateInstance(asm.GetType(AvailabilityClassName, true), true);
            return availability.IsCommandAvailable(uiApp, new CategorySet());
        }

        static Assembly LoadAssembly(string path)
        {
            string full = Path.GetFullPath(path);
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && string.Equals(SafeLocation(a), full, StringComparison.OrdinalIgnoreCase))
                ?? Assembly.LoadFrom(full);
        }
        static string SafeLocation(Assembly a)
        {
            try { return a.Location; } catch (NotSupportedException) { return ""; }
        }
    }

    public class SplitButton : RibbonButton
    {
        internal SplitButton(RibbonPanel panel, SplitButtonData data, Autodesk.Windows.RibbonItem adItem) : base(panel, data, adItem) { }
        internal readonly List<PushButton> Buttons = new List<PushButton>();
        public PushButton AddPushButton(PushButtonData buttonData)
        {
            var ad = new Autodesk.Windows.RibbonButton { Id = Panel.ItemIdPrefix + buttonData.Name, Text = buttonData.Text };
            ((Autodesk.Windows.RibbonSplitButton)AdItem).Items.Add(ad);
            var b = new PushButton(Panel, buttonData, ad);
            Buttons.Add(b);
            return b;
        }
    }

    public class RibbonPanel
    {
        readonly List<RibbonItem> _items = new List<RibbonItem>();
        readonly Autodesk.Windows.RibbonPanel _adPanel;
        internal RibbonPanel(Autodesk.Windows.RibbonTab tab, string name)
        {
            TabName = tab.Id;
            Name = name;
            _adPanel = new Autodesk.Windows.RibbonPanel();
            _adPanel.Source.Id = "CustomCtrl_%" + tab.Id + "%" + name;
            _adPanel.Source.Title = name;
            tab.Panels.Add(_adPanel);
        }
        internal string TabName { get; }
        internal string ItemIdPrefix => "CustomCtrl_%CustomCtrl_%" + TabName + "%" + Name + "%";
        public string Name { get; }
        public bool Visible { get => _adPanel.IsVisible; set => _adPanel.IsVisible = value; }
        public bool HasSlideOut { get; private set; }
        internal IEnumerable<PushButton> AllButtons => _items.OfType<PushButton>().Concat(_items.OfType<SplitButton>().SelectMany(s => s.Buttons));

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            if (_items.Any(i => i.Name == itemData.Name)) throw new Autodesk.Revit.Exceptions.ArgumentException("An item named " + itemData.Name + " exists already on this panel.");
            RibbonItem item;
            switch (itemData)
            {
                case PushButtonData pbd:
                    var ad = new Autodesk.Windows.RibbonButton { Id = ItemIdPrefix + pbd.Name, Text = pbd.Text };
                    _adPanel.Source.Items.Add(ad);
                    item = new PushButton(this, pbd, ad);
                    break;
                case SplitButtonData sbd:
                    var ads = new Autodesk.Windows.RibbonSplitButton { Id = ItemIdPrefix + sbd.Name, Text = sbd.Text };
                    _adPanel.Source.Items.Add(ads);
                    item = new SplitButton(this, sbd, ads);
                    break;
                default:
                    // Any other item data throws in this stub, whereas Revit's AddItem also takes
                    // pull-down buttons, combo boxes and text boxes.
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The stand-in's panels take push and split buttons.");
            }
            _items.Add(item);
            return item;
        }
        public IList<RibbonItem> GetItems() => _items.ToList();
        public void AddSlideOut()
        {
            if (HasSlideOut) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The panel has a slide-out already.");
            HasSlideOut = true;
        }
    }

    public class DockablePaneId
    {
        public DockablePaneId(Guid value) { Guid = value; }
        public Guid Guid { get; }
    }

    /// <summary>
    /// Only Floating and Tabbed exist here, whereas Revit's DockPosition also has Top, Bottom, Left
    /// and Right.
    /// </summary>
    public enum DockPosition { Floating, Tabbed }

    public class DockablePaneState
    {
        public DockPosition DockPosition { get; set; } = DockPosition.Floating;
        public DockablePaneId TabBehind { get; set; }
    }

    public class DockablePaneProviderData
    {
        object _element;
        public System.Windows.FrameworkElement FrameworkElement { get => (System.Windows.FrameworkElement)_element; set => _element = value; }
        public DockablePaneState InitialState { get; set; }
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public class DockablePane
    {
        bool _shown = true;
        public bool IsShown() => _shown;
        public void Show() { _shown = true; }
        public void Hide() { _shown = false; }
    }

    namespace DockablePanes
    {
        public static class BuiltInDockablePanes
        {
            public static DockablePaneId ProjectBrowser { get; } = new DockablePaneId(new Guid("9b1c9d2e-0a11-4e47-8b6a-5d0c2f2f7a01"));
        }
    }
}
