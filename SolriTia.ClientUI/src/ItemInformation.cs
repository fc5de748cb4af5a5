namespace SolriTia.ClientUI
{
    /// <summary>
    /// What buildUpInPage knows of the node it renders: the node clicked, the row that stands for it
    /// (differs when an external GUID is mapped), the item selected in it, and its HTML file.
    /// </summary>
    public class ItemInformation
    {
        public string NodeGUID { get; set; }
        public string RepresentorGUID { get; set; }
        public string SelectedItemGUID { get; set; }
        public string HTMLFileGUID { get; set; }
        public bool IsCategory { get; set; }

        public ItemInformation(string nodeGUID, string htmlFileGUID, bool isCategory)
        {
            NodeGUID = nodeGUID;
            RepresentorGUID = nodeGUID;
            SelectedItemGUID = nodeGUID;
            HTMLFileGUID = htmlFileGUID;
            IsCategory = isCategory;
        }
    }
}
