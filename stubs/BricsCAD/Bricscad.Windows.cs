// Stand-in for BricsCAD's Bricscad.Windows (BrxMgd): the palette set and the ribbon's object model (held, not drawn).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Bricscad.Windows
{
    [Flags]
    public enum DockSides { None = 0, Left = 0x1000, Right = 0x2000, Top = 0x4000, Bottom = 0x8000 }

    [Flags]
    public enum PaletteSetStyles { ShowPropertiesMenu = 0x2, ShowAutoHideButton = 0x4, ShowCloseButton = 0x8 }

    public class Palette
    {
        internal Palette(string name) { Name = name; }
        public string Name { get; set; }
    }

    public class PaletteSet
    {
        private readonly List<Palette> _palettes = new List<Palette>();

        public PaletteSet(string name) { Name = name; }

        public string Name { get; set; }
        public bool Visible { get; set; }
        public System.Drawing.Icon Icon { get; set; }
        public DockSides DockEnabled { get; set; } = DockSides.Left | DockSides.Right | DockSides.Top | DockSides.Bottom;
        public DockSides Dock { get; set; } = DockSides.None;
        public System.Drawing.Size Size { get; set; } = new System.Drawing.Size(300, 600);
        public PaletteSetStyles Style { get; set; } = PaletteSetStyles.ShowCloseButton | PaletteSetStyles.ShowPropertiesMenu;

        public int Count => _palettes.Count;
        public Palette this[int index] => _palettes[index];

        /// <summary>
        /// The control is ignored, so nothing is displayed and only a palette with the name is
        /// recorded. The host shows the visual in the new palette.
        /// </summary>
        public Palette AddVisual(string name, System.Windows.Media.Visual control)
        {
            var p = new Palette(name);
            _palettes.Add(p);
            return p;
        }

        /// <summary>
        /// Only the index is checked, and no palette is brought forward. The host activates the
        /// palette at that index.
        /// </summary>
        public void Activate(int index)
        {
            if (index < 0 || index >= _palettes.Count) throw new ArgumentOutOfRangeException(nameof(index));
        }

        public void Remove(int index)
        {
            _palettes.RemoveAt(index);
        }
    }

    public static class ComponentManager
    {
        /// <summary>Exists once the ribbon palette set was created (Bricscad.Ribbon.RibbonServices).</summary>
        public static RibbonControl Ribbon { get; internal set; }
    }

    public class RibbonControl
    {
        /// <summary>The host's own tab is there and active from the start.</summary>
        internal RibbonControl()
        {
            Tabs.Add(new RibbonTab { Title = "Home", Id = "ID_HOME" });
            ActiveTab = Tabs[0];
        }

        public Collection<RibbonTab> Tabs { get; } = new Collection<RibbonTab>();
        public RibbonTab ActiveTab { get; set; }
        public event EventHandler Loaded;

        public RibbonTab FindTab(string id) => Tabs.FirstOrDefault(t => t.Id == id);
    }

    public class RibbonTab
    {
        public string Title { get; set; }
        public string Id { get; set; }
        public Collection<RibbonPanel> Panels { get; } = new Collection<RibbonPanel>();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Title { get; set; }
        public Collection<RibbonItem> Items { get; } = new Collection<RibbonItem>();
    }

    public class RibbonItem
    {
        public string Text { get; set; }
        public object ToolTip { get; set; }
    }

    public enum RibbonButtonStyle { LargeWithText }

    public class RibbonButton : RibbonItem
    {
        /// <summary>The command line text that a click sends.</summary>
        public string CommandParameter { get; set; }
        public RibbonButtonStyle ButtonStyle { get; set; }
        /// <summary>True when LargeImage names a picture file.</summary>
        public bool ExternalImage { get; set; }
        public string LargeImage { get; set; }
    }

    public class RibbonRowBreak : RibbonItem { }
    public class RibbonPanelBreak : RibbonItem { }

    public enum RibbonSeparatorStyle { Line }

    public class RibbonSeparator : RibbonItem
    {
        public RibbonSeparatorStyle SeparatorStyle { get; set; }
    }
}
