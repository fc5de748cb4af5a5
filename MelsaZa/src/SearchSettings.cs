/*
 * Holds the palette's search text, expanded state, supplier tags and classifications. It reports
 * each assignment through PropertyChanged with the name of the property that changed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ProdLib_Common;

namespace MelsaZa
{
    /// <summary>
    /// The search the palette shows and filters by. Every setter raises PropertyChanged, so each
    /// CustomSearch redraws.
    /// </summary>
    public class SearchSettings : INotifyPropertyChanged
    {
        private string _searchText = "";
        private bool _expanded;
        private List<ConstsAndEnums.SupplierTags> _supplierTags = new List<ConstsAndEnums.SupplierTags>();
        private List<ClassificationProperties> _classifications = new List<ClassificationProperties>();

        public event PropertyChangedEventHandler PropertyChanged;

        public string SearchText
        {
            get { return _searchText; }
            // Raises the event even when the value is unchanged, so assigning the same text still
            // notifies listeners.
            set { _searchText = value; OnPropertyChanged(nameof(SearchText)); }
        }

        public bool Expanded
        {
            get { return _expanded; }
            set { _expanded = value; OnPropertyChanged(nameof(Expanded)); }
        }

        public List<ConstsAndEnums.SupplierTags> SupplierTags
        {
            get { return _supplierTags; }
            // Only replacing the whole list raises PropertyChanged; adding to or removing from the
            // current list does not.
            set { _supplierTags = value; OnPropertyChanged(nameof(SupplierTags)); }
        }

        public List<ClassificationProperties> Classifications
        {
            get { return _classifications; }
            set { _classifications = value; OnPropertyChanged(nameof(Classifications)); }
        }

        private void OnPropertyChanged(string name)
        {
            // With no subscriber the event is null, and nothing happens.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
