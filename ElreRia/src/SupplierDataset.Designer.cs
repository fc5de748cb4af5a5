namespace ElreRia {
    public partial class SupplierDataset : global::System.Data.DataSet {

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::System.Data.DataTableCollection Tables {
            get {
                return base.Tables;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::System.Data.DataRelationCollection Relations {
            get {
                return base.Relations;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        protected override void InitializeDerivedDataSet() {
            this.BeginInit();
            this.InitClass();
            this.EndInit();
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        public override global::System.Data.DataSet Clone() {
            SupplierDataset cln = ((SupplierDataset)(base.Clone()));
            cln.InitVars();
            cln.SchemaSerializationMode = this.SchemaSerializationMode;
            return cln;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        protected override bool ShouldSerializeTables() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        protected override bool ShouldSerializeRelations() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        protected override void ReadXmlSerializable(global::System.Xml.XmlReader reader) {
            if ((this.DetermineSchemaSerializationMode(reader) == global::System.Data.SchemaSerializationMode.IncludeSchema)) {
                this.Reset();
                global::System.Data.DataSet ds = new global::System.Data.DataSet();
                ds.ReadXml(reader);
                if ((ds.Tables["Items"] != null)) {
                    base.Tables.Add(new ItemsDataTable(ds.Tables["Items"]));
                }
                if ((ds.Tables["Categories"] != null)) {
                    base.Tables.Add(new CategoriesDataTable(ds.Tables["Categories"]));
                }
                if ((ds.Tables["Catalogs"] != null)) {
                    base.Tables.Add(new CatalogsDataTable(ds.Tables["Catalogs"]));
                }
                if ((ds.Tables["Supplier"] != null)) {
                    base.Tables.Add(new SupplierDataTable(ds.Tables["Supplier"]));
                }
                if ((ds.Tables["Properties"] != null)) {
                    base.Tables.Add(new PropertiesDataTable(ds.Tables["Properties"]));
                }
                if ((ds.Tables["CatalogProperties"] != null)) {
                    base.Tables.Add(new CatalogPropertiesDataTable(ds.Tables["CatalogProperties"]));
                }
                if ((ds.Tables["PropertyValues"] != null)) {
                    base.Tables.Add(new PropertyValuesDataTable(ds.Tables["PropertyValues"]));
                }
                if ((ds.Tables["Attachments"] != null)) {
                    base.Tables.Add(new AttachmentsDataTable(ds.Tables["Attachments"]));
                }
                if ((ds.Tables["Views"] != null)) {
                    base.Tables.Add(new ViewsDataTable(ds.Tables["Views"]));
                }
                if ((ds.Tables["ViewProperties"] != null)) {
                    base.Tables.Add(new ViewPropertiesDataTable(ds.Tables["ViewProperties"]));
                }
                if ((ds.Tables["Files"] != null)) {
                    base.Tables.Add(new FilesDataTable(ds.Tables["Files"]));
                }
                if ((ds.Tables["OverriddenPropertyValues"] != null)) {
                    base.Tables.Add(new OverriddenPropertyValuesDataTable(ds.Tables["OverriddenPropertyValues"]));
                }
                if ((ds.Tables["Folders"] != null)) {
                    base.Tables.Add(new FoldersDataTable(ds.Tables["Folders"]));
                }
                if ((ds.Tables["Groups"] != null)) {
                    base.Tables.Add(new GroupsDataTable(ds.Tables["Groups"]));
                }
                if ((ds.Tables["GroupBindings"] != null)) {
                    base.Tables.Add(new GroupBindingsDataTable(ds.Tables["GroupBindings"]));
                }
                if ((ds.Tables["ValueLists"] != null)) {
                    base.Tables.Add(new ValueListsDataTable(ds.Tables["ValueLists"]));
                }
                if ((ds.Tables["ValueListValues"] != null)) {
                    base.Tables.Add(new ValueListValuesDataTable(ds.Tables["ValueListValues"]));
                }
                if ((ds.Tables["SubItems"] != null)) {
                    base.Tables.Add(new SubItemsDataTable(ds.Tables["SubItems"]));
                }
                if ((ds.Tables["Materials"] != null)) {
                    base.Tables.Add(new MaterialsDataTable(ds.Tables["Materials"]));
                }
                if ((ds.Tables["OverriddenSubItems"] != null)) {
                    base.Tables.Add(new OverriddenSubItemsDataTable(ds.Tables["OverriddenSubItems"]));
                }
                if ((ds.Tables["Localizations"] != null)) {
                    base.Tables.Add(new LocalizationsDataTable(ds.Tables["Localizations"]));
                }
                if ((ds.Tables["Translations"] != null)) {
                    base.Tables.Add(new TranslationsDataTable(ds.Tables["Translations"]));
                }
                if ((ds.Tables["Words"] != null)) {
                    base.Tables.Add(new WordsDataTable(ds.Tables["Words"]));
                }
                if ((ds.Tables["OpenAttachmentBlacklist"] != null)) {
                    base.Tables.Add(new OpenAttachmentBlacklistDataTable(ds.Tables["OpenAttachmentBlacklist"]));
                }
                if ((ds.Tables["ProductImages"] != null)) {
                    base.Tables.Add(new ProductImagesDataTable(ds.Tables["ProductImages"]));
                }
                if ((ds.Tables["ItemExtensions"] != null)) {
                    base.Tables.Add(new ItemExtensionsDataTable(ds.Tables["ItemExtensions"]));
                }
                if ((ds.Tables["Pages"] != null)) {
                    base.Tables.Add(new PagesDataTable(ds.Tables["Pages"]));
                }
                if ((ds.Tables["VersionHistory"] != null)) {
                    base.Tables.Add(new VersionHistoryDataTable(ds.Tables["VersionHistory"]));
                }
                if ((ds.Tables["CADExtensions"] != null)) {
                    base.Tables.Add(new CADExtensionsDataTable(ds.Tables["CADExtensions"]));
                }
                if ((ds.Tables["ClassificationBindings"] != null)) {
                    base.Tables.Add(new ClassificationBindingsDataTable(ds.Tables["ClassificationBindings"]));
                }
                if ((ds.Tables["Contacts"] != null)) {
                    base.Tables.Add(new ContactsDataTable(ds.Tables["Contacts"]));
                }
                if ((ds.Tables["ContactFields"] != null)) {
                    base.Tables.Add(new ContactFieldsDataTable(ds.Tables["ContactFields"]));
                }
                if ((ds.Tables["ContactPage"] != null)) {
                    base.Tables.Add(new ContactPageDataTable(ds.Tables["ContactPage"]));
                }
                if ((ds.Tables["BindingValueListValue"] != null)) {
                    base.Tables.Add(new BindingValueListValueDataTable(ds.Tables["BindingValueListValue"]));
                }
                if ((ds.Tables["FilterBinding"] != null)) {
                    base.Tables.Add(new FilterBindingDataTable(ds.Tables["FilterBinding"]));
                }
                if ((ds.Tables["BindingValueList"] != null)) {
                    base.Tables.Add(new BindingValueListDataTable(ds.Tables["BindingValueList"]));
                }
                if ((ds.Tables["CustomPropertyGroups"] != null)) {
                    base.Tables.Add(new CustomPropertyGroupsDataTable(ds.Tables["CustomPropertyGroups"]));
                }
                this.DataSetName = ds.DataSetName;
                this.Prefix = ds.Prefix;
                this.Namespace = ds.Namespace;
                this.Locale = ds.Locale;
                this.CaseSensitive = ds.CaseSensitive;
                this.EnforceConstraints = ds.EnforceConstraints;
                this.Merge(ds, false, global::System.Data.MissingSchemaAction.Add);
                this.InitVars();
            }
            else {
                this.ReadXml(reader);
                this.InitVars();
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        protected override global::System.Xml.Schema.XmlSchema GetSchemaSerializable() {
            global::System.IO.MemoryStream stream = new global::System.IO.MemoryStream();
            this.WriteXmlSchema(new global::System.Xml.XmlTextWriter(stream, null));
            stream.Position = 0;
            return global::System.Xml.Schema.XmlSchema.Read(new global::System.Xml.XmlTextReader(stream), null);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        internal void InitVars() {
            this.InitVars(true);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        internal void InitVars(bool initTable) {
            this.tableItems = ((ItemsDataTable)(base.Tables["Items"]));
            if ((initTable == true)) {
                if ((this.tableItems != null)) {
                    this.tableItems.InitVars();
                }
            }
            this.tableCategories = ((CategoriesDataTable)(base.Tables["Categories"]));
            if ((initTable == true)) {
                if ((this.tableCategories != null)) {
                    this.tableCategories.InitVars();
                }
            }
            this.tableCatalogs = ((CatalogsDataTable)(base.Tables["Catalogs"]));
            if ((initTable == true)) {
                if ((this.tableCatalogs != null)) {
                    this.tableCatalogs.InitVars();
                }
            }
            this.tableSupplier = ((SupplierDataTable)(base.Tables["Supplier"]));
            if ((initTable == true)) {
                if ((this.tableSupplier != null)) {
                    this.tableSupplier.InitVars();
                }
            }
            this.tableProperties = ((PropertiesDataTable)(base.Tables["Properties"]));
            if ((initTable == true)) {
                if ((this.tableProperties != null)) {
                    this.tableProperties.InitVars();
                }
            }
            this.tableCatalogProperties = ((CatalogPropertiesDataTable)(base.Tables["CatalogProperties"]));
            if ((initTable == true)) {
                if ((this.tableCatalogProperties != null)) {
                    this.tableCatalogProperties.InitVars();
                }
            }
            this.tablePropertyValues = ((PropertyValuesDataTable)(base.Tables["PropertyValues"]));
            if ((initTable == true)) {
                if ((this.tablePropertyValues != null)) {
                    this.tablePropertyValues.InitVars();
                }
            }
            this.tableAttachments = ((AttachmentsDataTable)(base.Tables["Attachments"]));
            if ((initTable == true)) {
                if ((this.tableAttachments != null)) {
                    this.tableAttachments.InitVars();
                }
            }
            this.tableViews = ((ViewsDataTable)(base.Tables["Views"]));
            if ((initTable == true)) {
                if ((this.tableViews != null)) {
                    this.tableViews.InitVars();
                }
            }
            this.tableViewProperties = ((ViewPropertiesDataTable)(base.Tables["ViewProperties"]));
            if ((initTable == true)) {
                if ((this.tableViewProperties != null)) {
                    this.tableViewProperties.InitVars();
                }
            }
            this.tableFiles = ((FilesDataTable)(base.Tables["Files"]));
            if ((initTable == true)) {
                if ((this.tableFiles != null)) {
                    this.tableFiles.InitVars();
                }
            }
            this.tableOverriddenPropertyValues = ((OverriddenPropertyValuesDataTable)(base.Tables["OverriddenPropertyValues"]));
            if ((initTable == true)) {
                if ((this.tableOverriddenPropertyValues != null)) {
                    this.tableOverriddenPropertyValues.InitVars();
                }
            }
            this.tableFolders = ((FoldersDataTable)(base.Tables["Folders"]));
            if ((initTable == true)) {
                if ((this.tableFolders != null)) {
                    this.tableFolders.InitVars();
                }
            }
            this.tableGroups = ((GroupsDataTable)(base.Tables["Groups"]));
            if ((initTable == true)) {
                if ((this.tableGroups != null)) {
                    this.tableGroups.InitVars();
                }
            }
            this.tableGroupBindings = ((GroupBindingsDataTable)(base.Tables["GroupBindings"]));
            if ((initTable == true)) {
                if ((this.tableGroupBindings != null)) {
                    this.tableGroupBindings.InitVars();
                }
            }
            this.tableValueLists = ((ValueListsDataTable)(base.Tables["ValueLists"]));
            if ((initTable == true)) {
                if ((this.tableValueLists != null)) {
                    this.tableValueLists.InitVars();
                }
            }
            this.tableValueListValues = ((ValueListValuesDataTable)(base.Tables["ValueListValues"]));
            if ((initTable == true)) {
                if ((this.tableValueListValues != null)) {
                    this.tableValueListValues.InitVars();
                }
            }
            this.tableSubItems = ((SubItemsDataTable)(base.Tables["SubItems"]));
            if ((initTable == true)) {
                if ((this.tableSubItems != null)) {
                    this.tableSubItems.InitVars();
                }
            }
            this.tableMaterials = ((MaterialsDataTable)(base.Tables["Materials"]));
            if ((initTable == true)) {
                if ((this.tableMaterials != null)) {
                    this.tableMaterials.InitVars();
                }
            }
            this.tableOverriddenSubItems = ((OverriddenSubItemsDataTable)(base.Tables["OverriddenSubItems"]));
            if ((initTable == true)) {
                if ((this.tableOverriddenSubItems != null)) {
                    this.tableOverriddenSubItems.InitVars();
                }
            }
            this.tableLocalizations = ((LocalizationsDataTable)(base.Tables["Localizations"]));
            if ((initTable == true)) {
                if ((this.tableLocalizations != null)) {
                    this.tableLocalizations.InitVars();
                }
            }
            this.tableTranslations = ((TranslationsDataTable)(base.Tables["Translations"]));
            if ((initTable == true)) {
                if ((this.tableTranslations != null)) {
                    this.tableTranslations.InitVars();
                }
            }
            this.tableWords = ((WordsDataTable)(base.Tables["Words"]));
            if ((initTable == true)) {
                if ((this.tableWords != null)) {
                    this.tableWords.InitVars();
                }
            }
            this.tableOpenAttachmentBlacklist = ((OpenAttachmentBlacklistDataTable)(base.Tables["OpenAttachmentBlacklist"]));
            if ((initTable == true)) {
                if ((this.tableOpenAttachmentBlacklist != null)) {
                    this.tableOpenAttachmentBlacklist.InitVars();
                }
            }
            this.tableProductImages = ((ProductImagesDataTable)(base.Tables["ProductImages"]));
            if ((initTable == true)) {
                if ((this.tableProductImages != null)) {
                    this.tableProductImages.InitVars();
                }
            }
            this.tableItemExtensions = ((ItemExtensionsDataTable)(base.Tables["ItemExtensions"]));
            if ((initTable == true)) {
                if ((this.tableItemExtensions != null)) {
                    this.tableItemExtensions.InitVars();
                }
            }
            this.tablePages = ((PagesDataTable)(base.Tables["Pages"]));
            if ((initTable == true)) {
                if ((this.tablePages != null)) {
                    this.tablePages.InitVars();
                }
            }
            this.tableVersionHistory = ((VersionHistoryDataTable)(base.Tables["VersionHistory"]));
            if ((initTable == true)) {
                if ((this.tableVersionHistory != null)) {
                    this.tableVersionHistory.InitVars();
                }
            }
            this.tableCADExtensions = ((CADExtensionsDataTable)(base.Tables["CADExtensions"]));
            if ((initTable == true)) {
                if ((this.tableCADExtensions != null)) {
                    this.tableCADExtensions.InitVars();
                }
            }
            this.tableClassificationBindings = ((ClassificationBindingsDataTable)(base.Tables["ClassificationBindings"]));
            if ((initTable == true)) {
                if ((this.tableClassificationBindings != null)) {
                    this.tableClassificationBindings.InitVars();
                }
            }
            this.tableContacts = ((ContactsDataTable)(base.Tables["Contacts"]));
            if ((initTable == true)) {
                if ((this.tableContacts != null)) {
                    this.tableContacts.InitVars();
                }
            }
            this.tableContactFields = ((ContactFieldsDataTable)(base.Tables["ContactFields"]));
            if ((initTable == true)) {
                if ((this.tableContactFields != null)) {
                    this.tableContactFields.InitVars();
                }
            }
            this.tableContactPage = ((ContactPageDataTable)(base.Tables["ContactPage"]));
            if ((initTable == true)) {
                if ((this.tableContactPage != null)) {
                    this.tableContactPage.InitVars();
                }
            }
            this.tableBindingValueListValue = ((BindingValueListValueDataTable)(base.Tables["BindingValueListValue"]));
            if ((initTable == true)) {
                if ((this.tableBindingValueListValue != null)) {
                    this.tableBindingValueListValue.InitVars();
                }
            }
            this.tableFilterBinding = ((FilterBindingDataTable)(base.Tables["FilterBinding"]));
            if ((initTable == true)) {
                if ((this.tableFilterBinding != null)) {
                    this.tableFilterBinding.InitVars();
                }
            }
            this.tableBindingValueList = ((BindingValueListDataTable)(base.Tables["BindingValueList"]));
            if ((initTable == true)) {
                if ((this.tableBindingValueList != null)) {
                    this.tableBindingValueList.InitVars();
                }
            }
            this.tableCustomPropertyGroups = ((CustomPropertyGroupsDataTable)(base.Tables["CustomPropertyGroups"]));
            if ((initTable == true)) {
                if ((this.tableCustomPropertyGroups != null)) {
                    this.tableCustomPropertyGroups.InitVars();
                }
            }
            this.relationCatalogs_CatalogProperties = base.Relations["Catalogs_CatalogProperties"];
            this.relationSuppliers_Catalogs = base.Relations["Suppliers_Catalogs"];
            this.relationCatalogs_Views = base.Relations["Catalogs_Views"];
            this.relationViews_ViewProperties = base.Relations["Views_ViewProperties"];
            this.relationCatalogs_Categories = base.Relations["Catalogs_Categories"];
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        private void InitClass() {
            this.DataSetName = "SupplierDataset";
            this.Prefix = "";
            this.Locale = new global::System.Globalization.CultureInfo("");
            this.EnforceConstraints = true;
            this.SchemaSerializationMode = global::System.Data.SchemaSerializationMode.ExcludeSchema;
            this.tableItems = new ItemsDataTable();
            base.Tables.Add(this.tableItems);
            this.tableCategories = new CategoriesDataTable();
            base.Tables.Add(this.tableCategories);
            this.tableCatalogs = new CatalogsDataTable();
            base.Tables.Add(this.tableCatalogs);
            this.tableSupplier = new SupplierDataTable();
            base.Tables.Add(this.tableSupplier);
            this.tableProperties = new PropertiesDataTable();
            base.Tables.Add(this.tableProperties);
            this.tableCatalogProperties = new CatalogPropertiesDataTable();
            base.Tables.Add(this.tableCatalogProperties);
            this.tablePropertyValues = new PropertyValuesDataTable();
            base.Tables.Add(this.tablePropertyValues);
            this.tableAttachments = new AttachmentsDataTable();
            base.Tables.Add(this.tableAttachments);
            this.tableViews = new ViewsDataTable();
            base.Tables.Add(this.tableViews);
            this.tableViewProperties = new ViewPropertiesDataTable();
            base.Tables.Add(this.tableViewProperties);
            this.tableFiles = new FilesDataTable();
            base.Tables.Add(this.tableFiles);
            this.tableOverriddenPropertyValues = new OverriddenPropertyValuesDataTable();
            base.Tables.Add(this.tableOverriddenPropertyValues);
            this.tableFolders = new FoldersDataTable();
            base.Tables.Add(this.tableFolders);
            this.tableGroups = new GroupsDataTable();
            base.Tables.Add(this.tableGroups);
            this.tableGroupBindings = new GroupBindingsDataTable();
            base.Tables.Add(this.tableGroupBindings);
            this.tableValueLists = new ValueListsDataTable();
            base.Tables.Add(this.tableValueLists);
            this.tableValueListValues = new ValueListValuesDataTable();
            base.Tables.Add(this.tableValueListValues);
            this.tableSubItems = new SubItemsDataTable();
            base.Tables.Add(this.tableSubItems);
            this.tableMaterials = new MaterialsDataTable();
            base.Tables.Add(this.tableMaterials);
            this.tableOverriddenSubItems = new OverriddenSubItemsDataTable();
            base.Tables.Add(this.tableOverriddenSubItems);
            this.tableLocalizations = new LocalizationsDataTable();
            base.Tables.Add(this.tableLocalizations);
            this.tableTranslations = new TranslationsDataTable();
            base.Tables.Add(this.tableTranslations);
            this.tableWords = new WordsDataTable();
            base.Tables.Add(this.tableWords);
            this.tableOpenAttachmentBlacklist = new OpenAttachmentBlacklistDataTable();
            base.Tables.Add(this.tableOpenAttachmentBlacklist);
            this.tableProductImages = new ProductImagesDataTable();
            base.Tables.Add(this.tableProductImages);
            this.tableItemExtensions = new ItemExtensionsDataTable();
            base.Tables.Add(this.tableItemExtensions);
            this.tablePages = new PagesDataTable();
            base.Tables.Add(this.tablePages);
            this.tableVersionHistory = new VersionHistoryDataTable();
            base.Tables.Add(this.tableVersionHistory);
            this.tableCADExtensions = new CADExtensionsDataTable();
            base.Tables.Add(this.tableCADExtensions);
            this.tableClassificationBindings = new ClassificationBindingsDataTable();
            base.Tables.Add(this.tableClassificationBindings);
            this.tableContacts = new ContactsDataTable();
            base.Tables.Add(this.tableContacts);
            this.tableContactFields = new ContactFieldsDataTable();
            base.Tables.Add(this.tableContactFields);
            this.tableContactPage = new ContactPageDataTable();
            base.Tables.Add(this.tableContactPage);
            this.tableBindingValueListValue = new BindingValueListValueDataTable();
            base.Tables.Add(this.tableBindingValueListValue);
            this.tableFilterBinding = new FilterBindingDataTable();
            base.Tables.Add(this.tableFilterBinding);
            this.tableBindingValueList = new BindingValueListDataTable();
            base.Tables.Add(this.tableBindingValueList);
            this.tableCustomPropertyGroups = new CustomPropertyGroupsDataTable();
            base.Tables.Add(this.tableCustomPropertyGroups);
            this.relationCatalogs_CatalogProperties = new global::System.Data.DataRelation("Catalogs_CatalogProperties", new global::System.Data.DataColumn[] {
                        this.tableCatalogs.GUIDColumn}, new global::System.Data.DataColumn[] {
                        this.tableCatalogProperties.CatalogGUIDColumn}, false);
            this.Relations.Add(this.relationCatalogs_CatalogProperties);
            this.relationSuppliers_Catalogs = new global::System.Data.DataRelation("Suppliers_Catalogs", new global::System.Data.DataColumn[] {
                        this.tableSupplier.GUIDColumn}, new global::System.Data.DataColumn[] {
                        this.tableCatalogs.SupplierGUIDColumn}, false);
            this.Relations.Add(this.relationSuppliers_Catalogs);
            this.relationCatalogs_Views = new global::System.Data.DataRelation("Catalogs_Views", new global::System.Data.DataColumn[] {
                        this.tableCatalogs.GUIDColumn}, new global::System.Data.DataColumn[] {
                        this.tableViews.CatalogGUIDColumn}, false);
            this.Relations.Add(this.relationCatalogs_Views);
            this.relationViews_ViewProperties = new global::System.Data.DataRelation("Views_ViewProperties", new global::System.Data.DataColumn[] {
                        this.tableViews.GUIDColumn}, new global::System.Data.DataColumn[] {
                        this.tableViewProperties.ViewGUIDColumn}, false);
            this.Relations.Add(this.relationViews_ViewProperties);
            this.relationCatalogs_Categories = new global::System.Data.DataRelation("Catalogs_Categories", new global::System.Data.DataColumn[] {
                        this.tableCatalogs.GUIDColumn}, new global::System.Data.DataColumn[] {
                        this.tableCategories.CatalogGUIDColumn}, false);
            this.Relations.Add(this.relationCatalogs_Categories);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        private bool ShouldSerializeItems() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        private bool ShouldSerializeCategories() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        private bool ShouldSerializeCatalogs() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        private bool ShouldSerializeSupplier() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        private bool ShouldSerializeProperties() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        private bool ShouldSerializeCatalogProperties() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        private bool ShouldSerializePropertyValues() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        private bool ShouldSerializeAttachments() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        private bool ShouldSerializeViews() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        private bool ShouldSerializeViewProperties() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        private bool ShouldSerializeFiles() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        private bool ShouldSerializeOverriddenPropertyValues() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        private bool ShouldSerializeFolders() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        private bool ShouldSerializeGroups() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        private bool ShouldSerializeGroupBindings() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        private bool ShouldSerializeValueLists() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        private bool ShouldSerializeValueListValues() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        private bool ShouldSerializeSubItems() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "18.0.0.0")]
        private bool ShouldSerializeMaterials() {
            return false;
        }
    }
}
#pragma warning restore 1591
