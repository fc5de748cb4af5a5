/*
 * Supplies IComparer implementations that sort typed dataset rows and property-info lists. Each is
 * handed to a sort as a standalone ordering rule. Most order by an Index value. The supplier
 * comparer is set through SortBy and Descending before use, and it fills null categories on the
 * rows it compares. The property comparers first sort within type groups and then order the groups
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;


namespace ElreRia
{
    public class InstalledSuppliersRowIndexComparer : IComparer<InstalledSuppliersDataset.InstalledSuppliersRow>
    {
        public int Compare(InstalledSuppliersDataset.InstalledSuppliersRow x, InstalledSuppliersDataset.InstalledSuppliersRow y)
        {
            // Sorts ascending by Index, and the rows are not checked for null.
            return x.Index.CompareTo(y.Index);
        }
    }

    public class SuppliersRowCustomComparer : IComparer<SolriTiaDataset.SuppliersRow>
    {
        /// <summary>
        /// Defaults to ascending order by Name.
        /// </summary>
        public SuppliersRowCustomComparer()
        {
            Descending = false;
            SortBy = SortByProperty.Name;
        }

        public enum SortByProperty
        {
            Name,
            Category,
        }

        public SortByProperty SortBy { get; set; }

        public bool Descending { get; set; }

        public int Compare(SolriTiaDataset.SuppliersRow x, SolriTiaDataset.SuppliersRow y)
        {
            // Null categories are replaced with "" on the rows themselves, so sorting changes the
            // data. This lets the Category branch call CompareTo without a null receiver.
            if (y.IsCategoryNull())
            {
                y.Category = "";
            }
            if (x.IsCategoryNull())
                {
                x.Category = "";
                }

            if (SortBy == SortByProperty.Name)
            { 
                // Descending swaps the operands instead of negating the result, so names "A" and
                // "B" give a positive value and B sorts first.
                if(this.Descending == true)
                {
                    return y.Name.CompareTo(x.Name);
                }
                else
                {
                    return x.Name.CompareTo(y.Name);
                }
            }
            else if (SortBy == SortByProperty.Category)
            {
                if (this.Descending == true)
                {
                    return y.Category.CompareTo(x.Category);
                }
                else
                {
                    return x.Category.CompareTo(y.Category);
                }
            }
            else
            {
                // Reached only when SortBy holds a value outside the enum, and every pair then
                // counts as equal.
                return 0;
            }
        }
    }

    public class SuppliersRowIndexComparer : IComparer<SolriTiaDataset.SuppliersRow>
    {
        public int Compare(SolriTiaDataset.SuppliersRow x, SolriTiaDataset.SuppliersRow y)
        {
            // Sorts ascending by Index with no null handling, unlike the items comparer below.
            return x.Index.CompareTo(y.Index);
        }
    }

    public class ItemsRowIndexComparer : IComparer<SupplierDataset.ItemsRow>
    {
        public int Compare(SupplierDataset.ItemsRow x, SupplierDataset.ItemsRow y)
        {
            // A null row compares equal to anything. Rows with a null Index sort before rows that
            // have an index, and two null-index rows compare equal.
            if (x == null || y == null)
            {
                return 0;
            }
            if (x.IsIndexNull())
            {
                return y.IsIndexNull() ? 0 : -1;
            }
            else if (y.IsIndexNull())
            {
                return 1;
            }
            return x.Index.CompareTo(y.Index);
        }
    }

    /// <summary>
    /// Orders the properties of one type group by their index, then by name.
    /// </summary>
    public class PropertyValueInfoComparer : IComparer<PropertyValueInfo>
    {
        public int Compare(PropertyValueInfo x, PropertyValueInfo y)
        {
            int result = x.PropertyIndex.CompareTo(y.PropertyIndex);
            if (result == 0)
            {
                // Equal indexes fall back to an ordinal, case-sensitive name comparison, so the
                // order does not depend on culture.
                result = string.CompareOrdinal(x.PropertyName, y.PropertyName);
            }
            return result;
        }
    }

    /// <summary>
    /// Orders the type groups by the type index of their first property; an empty group goes first.
    /// </summary>
    public class PropertyTypeIndexComparer : IComparer<List<PropertyValueInfo>>
    {
        public int Compare(List<PropertyValueInfo> x, List<PropertyValueInfo> y)
        {
            // Only the first member is read, so every list is taken to share one type index.
            // int.MinValue puts an empty list below any real index, and two empty lists tie.
            int xindex = x.Count > 0 ? x[0].PropertyTypeIndex : int.MinValue;
            int yindex = y.Count > 0 ? y[0].PropertyTypeIndex : int.MinValue;
            return xindex.CompareTo(yindex);
        }
    }

    /// <summary>
    /// Orders sub-items by their Index text: numbers by value before other texts, which compare as
    /// text; a null index counts as "".
    /// </summary>
    public class SubItemIndexComparer : IComparer<SupplierDataset.SubItemsRow>
    {
        public int Compare(SupplierDataset.SubItemsRow x, SupplierDataset.SubItemsRow y)
        {
            string xindex = x.IsIndexNull() ? "" : x.Index;
            string yindex = y.IsIndexNull() ? "" : y.Index;
            int xvalue, yvalue;
            // An empty or null index fails to parse and is treated as text. For example, "10",
            // "2", "b" and "" sort as 2, 10, "", "b", since ordinal "" comes before "b".
            bool xnumber = int.TryParse(xindex, out xvalue);
            bool ynumber = int.TryParse(yindex, out yvalue);
            if (xnumber && ynumber)
            {
                return xvalue.CompareTo(yvalue);
            }
            if (xnumber != ynumber)
            {
                return xnumber ? -1 : 1;
            }
            return string.CompareOrdinal(xindex, yindex);
        }
    }
}
