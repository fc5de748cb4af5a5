/*
 * Plain data for one list entry (title, command id, GUID, image and supplier tags), with no
 * behaviour of its own.
 */
using ProdLib_Common;
using System.Windows.Media;
using static ProdLib_Common.ConstsAndEnums;

namespace MelsaZa
{
    public class ManagerPanel_ListItem
    {
        public string Title { get; set; }
        public string CommandId { get; set; }
        public string GUID { get; set; }
        public ImageSource ImageData { get; set; }
        public ConstsAndEnums.SupplierTags Tags { get; set; }
    }
}
