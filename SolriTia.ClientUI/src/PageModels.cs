/*
 * Plain data holders for the library page: supplierProperties gathers the supplier's contact and
 * social fields, its tabs as supplierPageProperties, one groupFilter and its version notes as
 * versionNoteProperties. None of them checks or converts a value; every field is text, a flag, an
 * int or a list, so whatever builds them decides what reaches the page.
 */
using System.Collections.Generic;

namespace SolriTia.ClientUI
{
    /// <summary>
    /// The supplier's data that getSupplierProperties sends to the library page as JSON.
    /// </summary>
    public class supplierProperties
    {
        public string supplierGUID { get; set; }
        public string name { get; set; }
        public string website { get; set; }
        /// <summary>
        /// No constructor or initializer here sets pages, groupFilter or versionHistory, so they
        /// stay null until something assigns them. Each tab carries its own index and supplierGUID,
        /// and nothing ties these to the list order or to the outer supplierGUID.
        /// </summary>
        public List<supplierPageProperties> pages { get; set; }
        public bool overrideInfoPage { get; set; }
        public string overridingPagePath { get; set; }
        public string companyName { get; set; }
        public string longDescription { get; set; }
        public string address { get; set; }
        public string fax { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public string contactPerson { get; set; }
        public string facebook { get; set; }
        public string linkedIn { get; set; }
        public string twitter { get; set; }
        public string youtube { get; set; }
        public string webrootFolder { get; set; }
        public string frontpage { get; set; }
        public string logoPath { get; set; }
        public groupFilter groupFilter { get; set; }
        public List<versionNoteProperties> versionHistory { get; set; }
        public bool showTutorial { get; set; }
    }

    /// <summary>
    /// One tab of the library page.
    /// </summary>
    public class supplierPageProperties
    {
        public string name { get; set; }
        public int index { get; set; }
        public string htmlPath { get; set; }
        public string iconPath { get; set; }
        public string supplierGUID { get; set; }
        public bool plainBrowserInstance { get; set; }
        public string plainInstanceUrl { get; set; }
        public bool isBuildUpsPage { get; set; }

        /// <summary>
        /// This is the only constructor and it takes every property, so each tab is built whole in
        /// one call; there is no parameterless form.
        /// </summary>
        public supplierPageProperties(string name, int index, string htmlPath, string iconPath, string supplierGUID, bool plainBrowserInstance, string plainInstanceUrl, bool isBuildUpsPage)
        {
            this.name = name;
            this.index = index;
            this.htmlPath = htmlPath;
            this.iconPath = iconPath;
            this.supplierGUID = supplierGUID;
            this.plainBrowserInstance = plainBrowserInstance;
            this.plainInstanceUrl = plainInstanceUrl;
            this.isBuildUpsPage = isBuildUpsPage;
        }
    }

    /// <summary>
    /// The group filter of the library page: its caption, the show-all text, the groups and those selected.
    /// </summary>
    public class groupFilter
    {
        public string title { get; set; }
        public string showAllText { get; set; }
        public List<string> groups { get; set; }
        public List<string> selectedGroups { get; set; }

        /// <summary>
        /// The two lists are stored by reference, so items the caller later adds to groups or
        /// selectedGroups also show in this filter. Nothing checks that selectedGroups is a subset
        /// of groups.
        /// </summary>
        public groupFilter(string title, string showAllText, List<string> groups, List<string> selectedGroups)
        {
            this.title = title;
            this.showAllText = showAllText;
            this.groups = groups;
            this.selectedGroups = selectedGroups;
        }
    }

    public class versionNoteProperties
    {
        public string date { get; set; }
        public string note { get; set; }

        /// <summary>
        /// The date is kept as the given text and never parsed, so any format passes through
        /// unchanged.
        /// </summary>
        public versionNoteProperties(string date, string note)
        {
            this.date = date;
            this.note = note;
        }
    }
}
