// Stand-in for BricsCAD's COM type library (BricscadApp): the application's menu groups, loaded from partial menu (.cui) files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace BricscadApp
{
    public enum AcMenuItemType { acMenuItem = 0, acMenuSeparator = 1 }

    public class AcadApplication
    {
        public AcadMenuGroups MenuGroups { get; } = new AcadMenuGroups();
    }

    /// <summary>
    /// Reads the plain partial menu form that the plug-in's PartialCUICreator writes:
    /// &lt;MenuGroup Name&gt;&lt;PopMenu Name&gt;&lt;MenuItem Label Command Description Image/&gt;&lt;MenuSeparator/&gt;...
    /// </summary>
    public class AcadMenuGroups : IEnumerable
    {
        internal readonly List<AcadMenuGroup> _groups = new List<AcadMenuGroup>();

        public AcadMenuGroup Load(string menuFileName)
        {
            if (!File.Exists(menuFileName)) throw new FileNotFoundException("Menu file not found", menuFileName);
            var root = XDocument.Load(menuFileName).Root;
            if (root == null || root.Name.LocalName != "MenuGroup") throw new InvalidDataException("Not a partial menu file: " + menuFileName);
            var name = (string)root.Attribute("Name");
            if (_groups.Any(g => g.Name == name)) throw new InvalidOperationException("Menu group already loaded: " + name);
            var group = new AcadMenuGroup(this, name, menuFileName);
            foreach (var pop in root.Elements("PopMenu"))
            {
                var menu = new AcadPopupMenu();
                foreach (var el in pop.Elements())
                {
                    if (el.Name.LocalName == "MenuSeparator")
                        menu._items.Add(new AcadPopupMenuItem(AcMenuItemType.acMenuSeparator, "", "", ""));
                    else
                        menu._items.Add(new AcadPopupMenuItem(AcMenuItemType.acMenuItem, (string)el.Attribute("Label"), (string)el.Attribute("Command"), (string)el.Attribute("Description")));
                }
                group.Menus._menus.Add(menu);
            }
            _groups.Add(group);
            return group;
        }

        public IEnumerator GetEnumerator() => _groups.ToList().GetEnumerator();
    }

    public class AcadMenuGroup
    {
        private readonly AcadMenuGroups _owner;
        internal AcadMenuGroup(AcadMenuGroups owner, string name, string fileName) { _owner = owner; Name = name; MenuFileName = fileName; }
        public string Name { get; }
        public string MenuFileName { get; }
        public AcadPopupMenus Menus { get; } = new AcadPopupMenus();
        public void Unload() => _owner._groups.Remove(this);
    }

    public class AcadPopupMenus : IEnumerable
    {
        internal readonly List<AcadPopupMenu> _menus = new List<AcadPopupMenu>();
        public int Count => _menus.Count;
        /// <summary>
        /// Only a numeric index works here, and a menu name gives a FormatException. The COM Item
        /// also accepts a menu's name.
        /// </summary>
        public AcadPopupMenu Item(object index) => _menus[Convert.ToInt32(index)];
        public IEnumerator GetEnumerator() => _menus.GetEnumerator();
    }

    public class AcadPopupMenu : IEnumerable
    {
        internal readonly List<AcadPopupMenuItem> _items = new List<AcadPopupMenuItem>();
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class AcadPopupMenuItem
    {
        internal AcadPopupMenuItem(AcMenuItemType type, string label, string macro, string helpString) { Type = type; Label = label; Macro = macro; HelpString = helpString; }
        public AcMenuItemType Type { get; }
        public string Label { get; }
        public string Macro { get; }
        public string HelpString { get; }
    }
}
