using System.IO;
using System.Xml.Linq;
using ElreRia;
using ProdLibDataset = ElreRia.SolriTiaDataset;

namespace ProdLib_BcadExtension
{
    /// <summary>
    /// Writes the ProdLib partial menu file: one menu group holding one pull-down menu whose items
    /// run the plug-in's commands. BricsCAD loads it with MenuGroups.Load(_path).
    /// </summary>
    public class PartialCUICreator
    {
        public string _path;

        private XElement _menuGroup;
        private XElement _popMenu;

        public PartialCUICreator(string path)
        {
            _path = path;
        }

        public void CreateMenuGroup(string name)
        {
            _popMenu = new XElement("PopMenu", new XAttribute("Name", name));
            _menuGroup = new XElement("MenuGroup", new XAttribute("Name", name), _popMenu);
        }

        public void AddMenuItem(string label, string command, string description, string image)
        {
            _popMenu.Add(new XElement("MenuItem",
                new XAttribute("Label", label),
                new XAttribute("Command", command),
                new XAttribute("Description", description ?? ""),
                new XAttribute("Image", image ?? "")));
        }

        /// <summary>The item that opens the supplier's catalogue, labelled as its ribbon button.</summary>
        public void AddMenuItem(ProdLibDataset.SuppliersRow supplier)
        {
            string logo = ApplicationClass.GetLogoImagePath(supplier.Name, Helpers.GetSupplierSmallLogoImage(supplier.GUID));
            AddMenuItem(ApplicationClass.FixName(supplier.Name), ApplicationClass.COMMAND_PRODLIB_SHOWUI + supplier.GUID + " ",
                string.Format(ApplicationClass._supplierItemDescription, supplier.Name), logo);
        }

        public void AddSeparator()
        {
            _popMenu.Add(new XElement("MenuSeparator"));
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            new XDocument(_menuGroup).Save(_path);
        }
    }
}
