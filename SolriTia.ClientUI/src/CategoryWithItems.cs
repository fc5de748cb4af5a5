using System.Collections.Generic;
using ElreRia;

namespace SolriTia.ClientUI
{
    /// <summary>
    /// A sub-category and its items, as listed on a category page; CategoriesRow is null for items lying in the start category.
    /// </summary>
    public class CategoryWithItems
    {
        public SupplierDataset.CategoriesRow CategoriesRow { get; set; }
        public List<SupplierDataset.ItemsRow> ItemsRows { get; } = new List<SupplierDataset.ItemsRow>();
    }

    public class CategoryWithItemsCategoriesIndexComparer : IComparer<CategoryWithItems>
    {
        public int Compare(CategoryWithItems x, CategoryWithItems y)
        {
            return x.CategoriesRow.Index.CompareTo(y.CategoriesRow.Index);
        }
    }

    /// <summary>
    /// A value list reached from a start list and its depth below it.
    /// </summary>
    public class LevelAndListGUIDs
    {
        public int Level { get; set; }
        public string ListGUID { get; set; }

        public LevelAndListGUIDs(int level, string listGUID)
        {
            Level = level;
            ListGUID = listGUID;
        }
    }

    /// <summary>
    /// Four values written together as one JSON object.
    /// </summary>
    public class JsonTuple<T1, T2, T3, T4>
    {
        public T1 Item1 { get; set; }
        public T2 Item2 { get; set; }
        public T3 Item3 { get; set; }
        public T4 Item4 { get; set; }

        public JsonTuple(T1 item1, T2 item2, T3 item3, T4 item4)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
            Item4 = item4;
        }
    }
}
