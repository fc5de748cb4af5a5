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
            return x.Index.CompareTo(y.Index);
        }
    }

    public class SuppliersRowCustomComparer : IComparer<ProdLibDataset.SuppliersRow>
    {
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

        /// <summary>
        /// Null categories are overwritten with "" on the rows themselves, which changes the data
        /// as a side effect of sorting. String CompareTo is culture-sensitive, and a null Name
        /// throws.
        /// </summary>
        public int Compare(ProdLibDataset.SuppliersRow x, ProdLibDataset.SuppliersRow y)
        {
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
                // Unreachable with the current enum, but it treats any unknown sort key as equal.
                return 0;
            }
        }
    }

    public class SuppliersRowIndexComparer : IComparer<ProdLibDataset.SuppliersRow>
    {
        public int Compare(ProdLibDataset.SuppliersRow x, ProdLibDataset.SuppliersRow y)
        {
            return x.Index.CompareTo(y.Index);
        }
    }

    public class ItemsRowIndexComparer : IComparer<SupplierDataset.ItemsRow>
    {
        public int Compare(SupplierDataset.ItemsRow x, SupplierDataset.ItemsRow y)
        {
            // A null row compares equal to anything. Rows with a null Index sort before rows that
            // have an index, but two null-index rows still return -1, so the ordering is not
            // consistent among them.
            if (x == null || y == null)
            {
                return 0;
            }
            if (x.IsIndexNull())
            {
                return -1;
            }
            else if (y.IsIndexNull())
            {
                return 1;
            }
            return x.Index.CompareTo(y.Index);
        }
    }
}
