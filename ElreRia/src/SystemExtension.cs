/*
 * Lets a supplier hand catalogue questions to a plug-in DLL named in its dataset. SystemExtension
 * reads the supplier's dataset and finds the CADExtensions row named SystemExtension. On first use
 * it loads that DLL and instantiates the DLL's first ISystemExtension subclass. Each overridden
 * method calls Init and forwards to the loaded object, falling back to null or the base behaviour
 * when loading failed. Instances are cached both by supplier GUID and by extension file GUID.
 * MapExternalGuid uses the wrapper to swap a GUID the dataset does not contain for the representor
 * GUID the plug-in returns.
 */
using ElreRia;
using ProdLib_Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace ElreRia
{
    /// <summary>
    /// Base contract for plug-ins. Every member is a default returning this, null, NA or empty,
    /// except MergeAlternatives, which appends the second list onto the first and returns that same
    /// list object.
    /// </summary>
    public abstract class ISystemExtension
    {
        public virtual ISystemExtension SetSupplierContext(string supplierGUID) { return this; }
        public virtual string GetRepresentorGuid(string catOrItemGuid, RepresentorInfo ri) { return null; }
        public virtual List<PropertyValueInfo> GetPropertyValues(string catOrItemGuid) { return null; }
        public virtual HashSet<string> GetRepresentedGuids(string supplierGuid) { return null; }
        public virtual HashSet<string> GetRelatedGuids(string supplierGuid) { return null; }
        public virtual List<string> GetRelatedSuppliers() { return null; }
        public virtual ConstsAndEnums.StructuralTypes GetStructuralType(string catOrItemGuid) { return ConstsAndEnums.StructuralTypes.NA; }
        public virtual string GetFolderPath(FolderType folderType) { return null; }
        public virtual void SetPropertyValue(string itemGuid, string propGUID, string val) { }
        public virtual string WriteArchicadXml(string attFilePath, Alternative alt) { return ""; }
        public virtual List<Alternative> MergeAlternatives(List<Alternative> alternatives, List<Alternative> addAlternatives)
        {
            alternatives.AddRange(addAlternatives);
            return alternatives;
        }
                
        /// <summary>
        /// Options passed to GetRepresentorGuid; both MapExternalGuid overloads pass null instead
        /// of an instance.
        /// </summary>
        public class RepresentorInfo
        {
            public bool _showBuildUpUI = false;
            public bool _addBuildUpAttachments = true;
        }

        public enum FolderType
        {
            BuildUpUserDataset,
            BuildUpGlobalSettingsDataset
        }
    }

    public class SystemExtension : ISystemExtension
    {
        public static string BuildUpSupplierGUID = "Supplier_BuildUp";
        public static string BuildUpAnyWallGUID = "BuildUpAnyWall";
        public static string BuildUpAnyFloorGUID = "BuildUpAnyFloor";
        public static string BuildUpAnyRoofGUID = "BuildUpAnyRoof";
        public static string BuildUpAnyCeilingGUID = "BuildUpAnyCeiling";

        public string Error { get; private set; }

        public static bool IsBuildUpInstaled()
        {
            return true;
        }

        /// <summary>
        /// A cached entry is returned even when its value is null, so a dataset without a matching
        /// row is read from disk only once. A missing dataset file is never cached and is checked
        /// again on every call.
        /// </summary>
        public static SystemExtension Get(string supplierGuid)
        {
            if (_cacheSystemExtensionBySupplierGuid.ContainsKey(supplierGuid))
            {
                return _cacheSystemExtensionBySupplierGuid[supplierGuid];
            }

            // Read old system extensions
            var filePath = Helpers.GetSupplierDatasetPath(supplierGuid);
            if (System.IO.File.Exists(filePath))
            {
                SupplierDataset sd = new SupplierDataset();
                sd.SafeReadXml(filePath, ReadXmlExtension.Mode.CATCH_SILENT);
                var se = Get(sd);
                _cacheSystemExtensionBySupplierGuid[supplierGuid] = se;
                return se;
            }

            return null;
        }

        public static SystemExtension Get(SupplierDataset supplierDataset)
        {
            // Picks the first CADExtensions row named SystemExtension with SoftwareVersion 0; its
            // FileGUID locates the DLL and keys the second cache.
            string fileGuid = supplierDataset.CADExtensions.FirstOrDefault(x => x.Name == "SystemExtension" && x.SoftwareVersion == 0)?.FileGUID;
            if (fileGuid != null)
            {
                // Because this cache is keyed by file GUID, a second dataset that references the
                // same file gets the instance built from the first dataset. IsExternalGuid on that
                // instance then checks the first dataset's Items and Categories.
                if (_cacheSystemExtensionByFileGuid.ContainsKey(fileGuid))
                {
                    return _cacheSystemExtensionByFileGuid[fileGuid];
                }
                SystemExtension se = new SystemExtension(supplierDataset, fileGuid);
                _cacheSystemExtensionByFileGuid[fileGuid] = se;
                return se;
            }
            return null;
        }

        /// <summary>
        /// Returns true and overwrites itemOrCatGuid only when the supplier has an extension, the
        /// GUID is absent from its dataset, and the plug-in returns a non-null representor;
        /// otherwise the GUID is left unchanged. For example, a GUID found among the dataset's
        /// Items returns false without the plug-in being asked.
        /// </summary>
        public static bool MapExternalGuid(string supplierGuid, ref string itemOrCatGuid)
        {
            var me = Get(supplierGuid);
            if (me != null)
            {
                me.SetSupplierContext(supplierGuid);
                if (me.IsExternalGuid(itemOrCatGuid))
                {
                    string mappedGuid = me.GetRepresentorGuid(itemOrCatGuid, null);
                    if (mappedGuid != null)
                    {
                        itemOrCatGuid = mappedGuid;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Works on a dataset already in hand and sets the plug-in context to mainSupplierGuid
        /// rather than the dataset's own supplier. The context is set only after the GUID is found
        /// to be external.
        /// </summary>
        public static bool MapExternalGuid(string mainSupplierGuid, SupplierDataset supplierDataset, ref string itemOrCatGuid)
        {
            var me = Get(supplierDataset);
            if (me != null)
            {
                if (me.IsExternalGuid(itemOrCatGuid))
                {
                    me.SetSupplierContext(mainSupplierGuid);
                    if (me.IsExternalGuid(itemOrCatGuid))
                    {
                        string mappedGuid = me.GetRepresentorGuid(itemOrCatGuid, null);
                        if (mappedGuid != null)
                        {
                            itemOrCatGuid = mappedGuid;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A GUID counts as external when it matches neither an item row nor a category row in this
        /// dataset; with no dataset, nothing counts as external.
        /// </summary>
        public bool IsExternalGuid(string catOrItemGuid)
        {
            if (_supplierDataset != null)
            {
                if (_supplierDataset.Items.FirstOrDefault(x => x.GUID == catOrItemGuid) == null &&
                    _supplierDataset.Categories.FirstOrDefault(x => x.GUID == catOrItemGuid) == null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Every override below loads the plug-in lazily through Init and then forwards the call,
        /// so any call may show an error box when loading fails.
        /// </summary>
        public override string GetFolderPath(FolderType folderType)
        {
            Init();
            return _object?.GetFolderPath(folderType);
        }

        public override void SetPropertyValue(string itemGUID, string propGUID, string val)
        {
            Init();
            _object?.SetPropertyValue(itemGUID, propGUID, val);
        }

        public override ConstsAndEnums.StructuralTypes GetStructuralType(string catOrItemGuid)
        {
            Init();
            if (_object != null)
            { 
                return _object.GetStructuralType(catOrItemGuid); 
            }
            // Without a loaded plug-in the base default applies: NA here, and appending in
            // MergeAlternatives.
            return base.GetStructuralType(catOrItemGuid);
        }

        public override List<PropertyValueInfo> GetPropertyValues(string catOrItemGuid)
        {
            Init();
            if (_object != null)
            {
                return _object.GetPropertyValues(catOrItemGuid);
            }
            return null;
        }

        public override string GetRepresentorGuid(string catOrItemGuid, RepresentorInfo ri)
        {
            Init();
            return _object?.GetRepresentorGuid(catOrItemGuid, ri);
        }

        public override HashSet<string> GetRepresentedGuids(string supplierGuid)
        {
            Init();
            return _object?.GetRepresentedGuids(supplierGuid);
        }

        public override HashSet<string> GetRelatedGuids(string supplierGuid)
        {
            Init();
            return _object?.GetRelatedGuids(supplierGuid);
        }

        public override List<string> GetRelatedSuppliers()
        {
            Init();
            return _object?.GetRelatedSuppliers();
        }

        public override ISystemExtension SetSupplierContext(string supplierGUID)
        {
            Init();
            if (_object != null)
            {
                _object.SetSupplierContext(supplierGUID);
            }
            // Returns the wrapper rather than the plug-in object, so chained calls still go
            // through Init.
            return this;
        }

        public override string WriteArchicadXml(string attFilePath, Alternative alt)
        {
            Init();
            return _object?.WriteArchicadXml(attFilePath, alt);
        }

        public override List<Alternative> MergeAlternatives(List<Alternative> alternatives, List<Alternative> addAlternatives)
        {
            Init();
            return _object != null ? _object.MergeAlternatives(alternatives, addAlternatives) : base.MergeAlternatives(alternatives, addAlternatives);
        }
        
        // Privates

        private SupplierDataset _supplierDataset = null;
        private string _fileGuid = null;
        private Assembly _assembly = null;
        private Type _type = null;
        private ISystemExtension _object = null;

        /// <summary>
        /// Keyed by supplier GUID and may hold null values, as described for Get(string).
        /// </summary>
        private static Dictionary<string, SystemExtension> _cacheSystemExtensionBySupplierGuid = new Dictionary<string, SystemExtension>();
        /// <summary>
        /// Keyed by extension file GUID and only ever assigned non-null instances.
        /// </summary>
        public static Dictionary<string, SystemExtension> _cacheSystemExtensionByFileGuid = new Dictionary<string, SystemExtension>();

        private SystemExtension(SupplierDataset supplierDataSet, string fileGuid)
        {
            _supplierDataset = supplierDataSet;
            _fileGuid = fileGuid;
        }

        /// <summary>
        /// Builds the plug-in in three cached steps: assembly, then type, then object. Each step is
        /// skipped once its field is set, so a step that failed is tried again on the next call.
        /// Error is cleared on entry and shown in a message box on exit, once per failing call.
        /// </summary>
        private void Init()
        {
            try
            {
                Error = null;
                if (_object == null)
                {
                    if (_type == null)
                    {
                        if (_assembly == null)
                        {
                            string dllPath = Helpers.GetFullFilePathOnDisk(_supplierDataset, _fileGuid);
                            try
                            {
                                // The certificate is checked against the GUID of the dataset's
                                // first Supplier row before loading; if the check or the load
                                // fails, _assembly stays null.
                                Helpers.VerifyFileCertificate(dllPath, _supplierDataset?.Supplier.FirstOrDefault()?.GUID, false);
                                _assembly = FileHelpers.LoadAssemblyOrUseLoaded(dllPath);
                            }
                            catch (Exception e) { Error = e.Message; }
                        }
                        // GetTypes also returns non-public types, and the first subclass found is
                        // used. If loading failed above, the exception raised here goes to the
                        // outer catch, which keeps the loading message already in Error.
                        foreach (var exp in _assembly.GetTypes())
                        {
                            if (exp.IsSubclassOf(typeof(ISystemExtension)))
                            {
                                _type = exp;
                                break;
                            }
                        }
                    }
                    // Creating the instance by full name needs a public parameterless constructor.
                    // If no subclass was found, _type is null and this line throws into the catch
                    // below. If the created object is not an ISystemExtension, _object stays null
                    // and this step runs again on the next call.
                    _object = (_assembly.CreateInstance(_type.FullName) as ISystemExtension);
                }
            }
            catch (Exception e)
            {
                if (Error == null)
                    Error = e.Message;
            }
            if (Error != null)
            {
                MessageBox.Show(Error);
            }
        }
    }
}
