/*
 * Data shapes for the template engine: LibraryTemplate holds a supplier's page definitions, and
 * CategoryTemplate or ItemTemplate bundle one node with the flat lists the template page looks
 * things up in. The records link to each other only through GUID strings, such as
 * PropertyValue.PropertyGUID to Property.GUID, PropertyValue.ParentGUID to the owning node and
 * ValueListValue.ValueListGUID to ValueList.GUID, so a consumer resolves those links by matching
 * text, not by object references.
 */
using System.Collections.Generic;
using ElreRia;

namespace ProdLib.TemplateEngine.Models
{
    /// <summary>
    /// A supplier's pagedef.json; each page definition keeps every key the file gives, so it goes back to the page unchanged.
    /// </summary>
    public class LibraryTemplate
    {
        public List<TemplatePageDefinition> TemplatePageDefinition { get; set; }
    }

    /// <summary>
    /// It derives from Dictionary&lt;string, object&gt; and adds no members, so a definition has no
    /// fixed fields: any key is kept, and each value stays whatever object the deserializer
    /// produced.
    /// </summary>
    public class TemplatePageDefinition : Dictionary<string, object>
    {
    }

    /// <summary>
    /// What the template page gets for a category (or the supplier's front page).
    /// </summary>
    public class CategoryTemplate
    {
        /// <summary>
        /// Besides the lists that ItemTemplate also carries, a category adds ChildCategories and
        /// ChildItems for the nodes under it.
        /// </summary>
        public Category Category { get; set; }
        public List<PropertyValue> PropertyValues { get; set; }
        public List<Property> Properties { get; set; }
        /// <summary>
        /// Each entry pairs a GUID with that node's PropertyValueInfo list, so look-ups go by GUID
        /// and not by list position.
        /// </summary>
        public List<TE_PropertyValueInfo> PropertyValueInfos { get; set; }
        public List<ProductImage> ProductImages { get; set; }
        public List<Category> ChildCategories { get; set; }
        public List<Item> ChildItems { get; set; }
        public List<ValueList> ValueLists { get; set; }
        public List<ValueListValue> ValueListValues { get; set; }
    }

    /// <summary>
    /// What the template page gets for an item.
    /// </summary>
    public class ItemTemplate
    {
        public Item Item { get; set; }
        public List<PropertyValue> PropertyValues { get; set; }
        public List<Property> Properties { get; set; }
        public List<TE_PropertyValueInfo> PropertyValueInfos { get; set; }
        public List<ProductImage> ProductImages { get; set; }
        public List<ValueList> ValueLists { get; set; }
        public List<ValueListValue> ValueListValues { get; set; }
    }

    public class Item
    {
        public string GUID { get; set; }
        public string Name { get; set; }
        public string ParentCategoryGUID { get; set; }
        public int Index { get; set; }
        public int CADPlatforms { get; set; }
        public bool ExcludeFromWebView { get; set; }
        /// <summary>
        /// It is spelled HTMLFileGUID here but HtmlFileGUID on Category, so code or a serialized
        /// key written for one type's name will not match the other's.
        /// </summary>
        public string HTMLFileGUID { get; set; }
        public string FilenameFilter { get; set; }
    }

    public class Category
    {
        public string GUID { get; set; }
        public string Name { get; set; }
        public string ParentCategoryGUID { get; set; }
        public int Index { get; set; }
        public int CADPlatforms { get; set; }
        public bool ExcludeFromWebView { get; set; }
        public bool DisplaySubItemsAsPage { get; set; }
        public string HtmlFileGUID { get; set; }
        public bool IsDivider { get; set; }
    }

    public class PropertyValue
    {
        public string GUID { get; set; }
        public string ParentGUID { get; set; }
        public string PropertyGUID { get; set; }
        /// <summary>
        /// Value, MinValue and MaxValue are all text, and nothing here parses or compares them, so
        /// any range check belongs to whoever reads them.
        /// </summary>
        public string Value { get; set; }
        public string UnitGUID { get; set; }
        public int UIEditingMode { get; set; }
        public int CADPlatforms { get; set; }
        public bool NotInheritable { get; set; }
        /// <summary>
        /// Links this value to a ValueList by GUID; that list's choices are the ValueListValue
        /// records whose ValueListGUID matches it.
        /// </summary>
        public string ValueListGUID { get; set; }
        public bool IsProjectProperty { get; set; }
        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        public string AttachmentFilenamePattern { get; set; }
        public bool BelongsToTableView { get; set; }
        public string PropertyName { get; set; }
        public string ToolTip { get; set; }
        public bool IsAttachmentFilter { get; set; }
    }

    /// <summary>
    /// The property values with their infos of one node, flattened over the property types.
    /// </summary>
    public class TE_PropertyValueInfo
    {
        public string GUID { get; set; }
        public List<PropertyValueInfo> propertyValueInfos { get; set; }
    }

    public class Property
    {
        public string GUID { get; set; }
        public string Name { get; set; }
        public string PropertyTypeGUID { get; set; }
        public string ValueTypeGUID { get; set; }
        public string UnitGUID { get; set; }
        public string UnitTypeGUID { get; set; }
        public string AutoCADPropertyName { get; set; }
        public string RevitPropertyName { get; set; }
    }

    public class ProductImage
    {
        public string GUID { get; set; }
        public string ParentGUID { get; set; }
        public string Language { get; set; }
        public bool IsGalleryImage { get; set; }
        public int ImageNumber { get; set; }
        public string FilePath { get; set; }
        public string ImageFileGUID { get; set; }
    }

    public class ValueListValue
    {
        public string GUID { get; set; }
        public string ValueListGUID { get; set; }
        public string PropertyValueGUID { get; set; }
        public string Value { get; set; }
        public string DisplayName { get; set; }
        public string Data { get; set; }
        /// <summary>
        /// Names another ValueList by GUID, so one choice can lead to a further list that is
        /// resolved the same way.
        /// </summary>
        public string SubValueListGUID { get; set; }
        public string ImageFileGUID { get; set; }
        public string ImageFilePath { get; set; }
        public int IndexOrder { get; set; }
    }

    public class ValueList
    {
        public string GUID { get; set; }
        public string Name { get; set; }
    }
}
