/*
 * Classifies downloadable alternatives for CAD platforms and defines the messages and settings
 * objects passed around them. Data flows through Alternative in a fixed order. A file-type GUID
 * gives the AlternativeType and structural type. setAlternativeFileTypeAndCategory then derives
 * Filetype and category, falling back to setAlternativeCategory for general types. Last,
 * setAlternativeFunctionality uses IsAlternativeSupportedBy for one platform to choose Open,
 * Insert, Export or DragAndDrop. The order matters: the type and FilePath must be set before the
 * file type, and the file type before the functionality, because the pdf check reads Filetype.
 * ActionInformation pairs an action code with one of several payloads, and ProdLibAppSettings
 * loads Settings.json once into a process-wide cache.
 */
using ProdLib_Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElreRia
{
    public class Alternative
    {
        /// <summary>
        /// The lower-case members at the end are aliases with the same values as earlier members,
        /// so pdf equals PDF and parsing "dxf" gives DwgDxf. ToString on such a value may return
        /// either name. None is 0 and is the category a new Alternative starts with.
        /// </summary>
        public enum AlternativeCategories
        {
            None,
            PDF,
            DwgDxf,
            Revit,
            Tekla,
            BricsCAD,
            Archicad,
            ThreeD,
            Attachment,
            RevitSwitch,
            none = None,
            pdf = PDF,
            dxf = DwgDxf,
            revit = Revit,
            tekla = Tekla,
            bcad = BricsCAD
        }

        /// <summary>
        /// Represents the allowed actions to be made to an Alternative
        /// </summary>
        [Flags]
        public enum AlternativeFunctionalities
        {
            /// <summary>
            /// There is no member for 0. The constructor never sets AlternativeFunctionality, so a
            /// new Alternative holds an unnamed 0 until setAlternativeFunctionality runs.
            /// </summary>
            Open = 1,
            Insert = 2,
            Export = 4,
            /// <summary>
            /// DragAndDrop is 5, which is the bit pattern Open | Insert, so HasFlag(Open) and
            /// HasFlag(Insert) are both true for it. Compare it with == rather than flag tests.
            /// </summary>
            DragAndDrop = 5,
            WindowsAppExe = 8
        }

        public enum AlternativeTypes
        {
            /// <summary>
            /// Members without explicit values count from 0, so None is 0, the value of an unset
            /// AlternativeType, and ArchicadXml is 22.
            /// </summary>
            None, NativeType_, DxfFile, ShapeFile, RevitComponent, RevitProject, DMDFile, PYFile, RevitItemExtension, RevitSharedParametersTxt, RevitPropertySetTxt, PdfFile, DwgFile, File3D, SketchupFile, BcadItemExtension, TeklaCustomItem, TeklaProfile, RevitTxt, ProductCard, ArchicadFile, TeklaTsepInstaller, ArchicadXml,
            /// <summary>
            /// Every member on this line is an alias and adds no new value. PythonFile equals
            /// ShapeFile (3), not PYFile (7), and RevitTXT equals RevitSharedParametersTxt (9), not
            /// RevitTxt (18), so code using these aliases takes the cases of the target member.
            /// </summary>
            RevitFile = RevitComponent, DXFFile = DxfFile, DWGFile = DwgFile, PDFFile = PdfFile, DocumentFile = PdfFile, PythonFile = ShapeFile, DMD = DMDFile, RevitTXT = RevitSharedParametersTxt, Import_3D = File3D, RevitDLL = RevitItemExtension, BcadDLL = BcadItemExtension, InsertUEL = TeklaCustomItem, InsertProfile = TeklaProfile, InsertTeklaTsep = TeklaTsepInstaller, ArchicadXML = ArchicadXml, OtherFile = NativeType_,
            /// <summary>
            /// Undefined is fixed at 23, one above ArchicadXml, and the members after it count up
            /// from 24. A new member appended to the first line would take 23 and share its value
            /// with Undefined.
            /// </summary>
            Undefined = 23, Unknown, Revit, RevitExe, StructuralProperties, Curves2D, Windows_Exe, DWG, LocalDynamicDWG, LocalFile, SchedulableElement, Path, DWGDrawing, StepModel, DWGComponent, Component3DModel, PreviewPNG, GenericModel, IFCModel, DWGModel, RCPModel, XMLFile, Extension, TextDxf, GenericURL, LinkURL, DocURL, ClassificationURL, InventorBackstage, Rhino, ItemAdjuster, BuildupAdjuster, Schematic, Drawing2D, Drawing, OutputsPdf, RequiresSatAlternative, Component, ParameterFile, IFCExport
        }

        /// <summary>
        /// Both outputs get defaults first, so a GUID that is unknown, empty or null (a switch on a
        /// null string matches no case) yields NativeType_ with Family. Matching is exact and
        /// case-sensitive.
        /// </summary>
        public static void getAlternativeTypesWithFileTypeGUID(string fileTypeGUID, out Alternative.AlternativeTypes altType, out ConstsAndEnums.StructuralTypes structuralType)
        {
            altType = AlternativeTypes.NativeType_;
            structuralType = ConstsAndEnums.StructuralTypes.Family;
            // For example, "Filetype_rfacolumn" gives RevitComponent with Column, while
            // "Filetype_RFA" matches no case and keeps NativeType_ with Family.
            switch (fileTypeGUID)
            {
                case "Filetype_rfa":
                    altType = AlternativeTypes.RevitComponent;
                    break;

                case "Filetype_rvt":
                    altType = AlternativeTypes.RevitProject;
                    break;

                case "Filetype_rfabeam":
                    altType = AlternativeTypes.RevitComponent;
                    structuralType = ConstsAndEnums.StructuralTypes.Beam;
                    break;

                case "Filetype_rfacolumn":
                    altType = AlternativeTypes.RevitComponent;
                    structuralType = ConstsAndEnums.StructuralTypes.Column;
                    break;

                case "Filetype_rfacurtainpanel":
                    altType = AlternativeTypes.RevitComponent;
                    structuralType = ConstsAndEnums.StructuralTypes.CurtainPanel;
                    break;

                case "Filetype_rfacurtainmullion":
                    altType = AlternativeTypes.RevitComponent;
                    structuralType = ConstsAndEnums.StructuralTypes.CurtainMullion;
                    break;

                // Braces share the Beam structural type, so they cannot be told apart from beams
                // afterwards.
                case "Filetype_rfabrace":
                    altType = AlternativeTypes.RevitComponent;
                    structuralType = ConstsAndEnums.StructuralTypes.Beam;
                    break;

                // A schedule maps to RevitComponent, not RevitProject, and the ProjectFeature
                // structural type marks it.
                case "Filetype_rvtschedule":
                    altType = AlternativeTypes.RevitComponent;
                    structuralType = ConstsAndEnums.StructuralTypes.ProjectFeature;
                    break;

                case "Filetype_dwg":
                    altType = AlternativeTypes.DwgFile;
                    break;

                case "Filetype_pdf":
                    altType = AlternativeTypes.PdfFile;
                    break;

                // C# and VB sources both map to ShapeFile, and setAlternativeFileTypeAndCategory
                // later gives them a dxf or pdf file type.
                case "Filetype_csharp":
                    altType = AlternativeTypes.ShapeFile;
                    break;

                case "Filetype_vb":
                    altType = AlternativeTypes.ShapeFile;
                    break;

                case "Filetype_dxf":
                    altType = AlternativeTypes.DxfFile;
                    break;

                // Only the two Revit text types set NA. The dwg, pdf and other non-Revit GUIDs
                // keep the default Family structural type.
                case "Filetype_revittxt":
                    altType = AlternativeTypes.RevitSharedParametersTxt;
                    structuralType = ConstsAndEnums.StructuralTypes.NA;
                    break;

                case "Filetype_revitpset":
                    altType = AlternativeTypes.RevitPropertySetTxt;
                    structuralType = ConstsAndEnums.StructuralTypes.NA;
                    break;

                case "Filetype_dmd":
                    altType = AlternativeTypes.DMDFile;
                    break;

                case "Filetype_3D":
                    altType = AlternativeTypes.File3D;
                    break;

                case "Filetype_skp":
                    altType = AlternativeTypes.SketchupFile;
                    break;

                case "Filetype_revititemdll":
                    altType = AlternativeTypes.RevitItemExtension;
                    break;

                case "Filetype_bcaditemdll":
                    altType = AlternativeTypes.BcadItemExtension;
                    break;

                case "Filetype_teklaitemuel":
                    altType = AlternativeTypes.TeklaCustomItem;
                    break;

                case "Filetype_teklaprofile":
                    altType = AlternativeTypes.TeklaProfile;
                    break;

                case "Filetype_productcard":
                    altType = AlternativeTypes.ProductCard;
                    break;

                case "Filetype_gsm"://the same as filetype_lcf
                case "Filetype_lcf":
                    altType = AlternativeTypes.ArchicadFile;
                    break;

                // The installer and the Archicad XML are handled specially later: the XML always
                // gets the "zip" file type, and the installer is forced to Open in
                // setAlternativeFunctionality.
                case "Filetype_teklatsepinstaller":
                    altType = AlternativeTypes.TeklaTsepInstaller;
                    break;
                case "Filetype_archicadxml":
                    altType = AlternativeTypes.ArchicadXml;
                    break;
            }
        }

        /// <summary>
        /// Filetype, ImagePath, FilePath and the GUID strings are left null here. The setters below
        /// read FilePath for some types and would throw while it is null.
        /// </summary>
        public Alternative()
        {
            // Text starts as "", so the String.IsNullOrEmpty checks in
            // setAlternativeFileTypeAndCategory treat an untouched caption as missing and fill it
            // in.
            this.Text = "";
            this.FunctionalityText = "";
            this.FunctionalityImagePath = "";
            // Family matches the structural type that getAlternativeTypesWithFileTypeGUID returns
            // for an unknown GUID.
            this.StructuralType = ConstsAndEnums.StructuralTypes.Family;
            // Nothing in this class sets IsActive to false. setAlternativeFunctionality only
            // forces it to true in some cases.
            this.IsActive = true;
            // AlternativeType is not assigned and is therefore None (0). The category stays None
            // for any type that setAlternativeCategory does not list.
            this.AlternativeCategory = AlternativeCategories.None;
            // -1 means no software version has been set.
            this.SoftwareVersion = -1;
        }

        /// <summary>
        /// Used as the caption. setAlternativeFileTypeAndCategory sets it to "Insert" for Revit and
        /// BricsCAD item extensions when it is null or empty.
        /// </summary>
        public string Text { get; set; }

        public string ImagePath { get; set; }

        /// <summary>
        /// Holds either a lower-case extension or one of the fixed values "pdf", "dxf", "zip",
        /// "Revit" and "Bcad". The last two are capitalised, and the exact string comparisons in
        /// this class match them only as written.
        /// </summary>
        public string Filetype { get; set; }

        public AlternativeTypes AlternativeType { get; set; }

        public ConstsAndEnums.StructuralTypes StructuralType { get; set; }

        public AlternativeFunctionalities AlternativeFunctionality { get; set; }

        public string AttachmentGUID { get; set; }

        /// <summary>
        /// Must be set before setAlternativeFileTypeAndCategory for ArchicadFile and for every type
        /// that reaches the extension branch. ShapeFile, the two item extensions, ProductCard and
        /// ArchicadXml never read it.
        /// </summary>
        public string FilePath { get; set; }

        public string ItemGUID { get; set; }

        public int Index { get; set; }

        public string TextInDXF { get; set; }

        public string TextPositionInDXF { get; set; }

        public string FunctionalityText { get; set; }

        public string FunctionalityImagePath { get; set; }

        public string SupplierGUID { get; set; }

        public int SoftwareVersion { get; set; }

        public bool IsActive { get; set; }

        public AlternativeCategories AlternativeCategory { get; set; }

        /// <summary>
        /// AlternativeType must be set before calling this. For ShapeFile, only the text document
        /// attachment type gives pdf, and every other value gives dxf.
        /// </summary>
        public void setAlternativeFileTypeAndCategory(string attachmentTypeGUID)
        {
            // The branch depends only on AlternativeType and, for ShapeFile, on the attachment
            // type, so the type must be set first, normally from
            // getAlternativeTypesWithFileTypeGUID.
            if (this.AlternativeType == AlternativeTypes.ShapeFile)
            {
                // The comparison is exact and case-sensitive, so a null or differently cased
                // attachment type takes the dxf branch.
                if (attachmentTypeGUID == "atttype_textdocument")
                {
                    this.Filetype = "pdf";
                    this.AlternativeCategory = AlternativeCategories.PDF;
                }
                else
                {
                    this.Filetype = "dxf";
                    this.AlternativeCategory = AlternativeCategories.DwgDxf;
                }
            }
            else
            {
                if (this.AlternativeType == AlternativeTypes.RevitItemExtension)
                {
                    // The category is set directly here and setAlternativeCategory is not called,
                    // so the capitalised "Revit" value never goes through the extension switch.
                    this.Filetype = "Revit";
                    this.AlternativeCategory = AlternativeCategories.Revit;
                    // A caption is filled in only when none was given, so a supplied Text is kept.
                    if (String.IsNullOrEmpty(this.Text))
                    {
                        this.Text = "Insert";
                    }
                }
                else if (this.AlternativeType == AlternativeTypes.BcadItemExtension)
                {
                    this.Filetype = "Bcad";
                    this.AlternativeCategory = AlternativeCategories.BricsCAD;
                    if (String.IsNullOrEmpty(this.Text))
                    {
                        this.Text = "Insert";
                    }
                }
                else if (this.AlternativeType == AlternativeTypes.ProductCard)
                {
                    // Product cards get pdf whatever the path says. FilePath is not read here, so
                    // it may be null for them.
                    this.Filetype = "pdf";
                    this.AlternativeCategory = AlternativeCategories.PDF;
                }
                else if (this.AlternativeType == AlternativeTypes.ArchicadFile)
                {
                    // The extension is the text after the last dot, in lower case. For "a.GSM" it
                    // is "gsm". A path with no dot returns the whole path, and a null FilePath
                    // throws.
                    this.Filetype = this.FilePath.Split('.').Last().ToLower();
                    this.AlternativeCategory = AlternativeCategories.Archicad;
                }
                else if (this.AlternativeType == AlternativeTypes.ArchicadXml)
                {
                    // The Archicad XML alternative gets the zip file type whatever extension its
                    // path has, and FilePath is not read.
                    this.Filetype = "zip";
                    this.AlternativeCategory = AlternativeCategories.Archicad;
                }
                else
                {
                    // For "C:\lib\Beam.RFA" this gives "rfa". setAlternativeCategory does not list
                    // "rfa", so a RevitComponent then gets Revit from its type. ToLower uses the
                    // current culture. When the only dot is in a folder name, the text after that
                    // dot is the result, for example "2\door" for "C:\v1.2\door".
                    this.Filetype = this.FilePath.Split('.').Last().ToLower();
                    // The category is derived from the extension just computed, and falls back to
                    // the alternative type when the extension is not recognised.
                    this.setAlternativeCategory();
                }
            }
        }

        /// <summary>
        /// Known extensions take priority over AlternativeType. For example, a RevitComponent with
        /// a dwg file becomes DwgDxf. Types not listed leave the category unchanged rather than
        /// resetting it to None.
        /// </summary>
        public void setAlternativeCategory()
        {
            // A null Filetype matches no case and goes to the type switch.
            switch (this.Filetype)
            {
                case "dxf":
                case "dwg":
                    this.AlternativeCategory = AlternativeCategories.DwgDxf;
                    break;
                case "pdf":
                    this.AlternativeCategory = AlternativeCategories.PDF;
                    break;
                // IFC files always get None, whatever their AlternativeType is.
                case "ifc":
                    this.AlternativeCategory = AlternativeCategories.None;
                    break;
                default:
                    // Reached for every extension other than dxf, dwg, pdf and ifc. For example, a
                    // TeklaProfile whose path ends in ".lis" gets Tekla here.
                    switch (this.AlternativeType)
                    {
                        case AlternativeTypes.DxfFile:
                            this.AlternativeCategory = AlternativeCategories.DwgDxf;
                            break;
                        case AlternativeTypes.PdfFile:
                            this.AlternativeCategory = AlternativeCategories.PDF;
                            break;
                        case AlternativeTypes.DwgFile:
                            this.AlternativeCategory = AlternativeCategories.DwgDxf;
                            break;
                        case AlternativeTypes.BcadItemExtension:
                            this.AlternativeCategory = AlternativeCategories.BricsCAD;
                            break;
                        case AlternativeTypes.TeklaProfile:
                        case AlternativeTypes.TeklaCustomItem:
                        case AlternativeTypes.TeklaTsepInstaller:
                            this.AlternativeCategory = AlternativeCategories.Tekla;
                            break;
                        case AlternativeTypes.ArchicadFile:
                            this.AlternativeCategory = AlternativeCategories.Archicad;
                            break;
                        case AlternativeTypes.RevitComponent:
                        case AlternativeTypes.RevitProject:
                        case AlternativeTypes.RevitItemExtension:
                        case AlternativeTypes.RevitSharedParametersTxt:
                        case AlternativeTypes.RevitPropertySetTxt:
                            this.AlternativeCategory = AlternativeCategories.Revit;
                            break;
                        // Types such as ShapeFile, SketchupFile, File3D, ProductCard and
                        // NativeType_ land here and keep their current category, which is None on
                        // a new object.
                        default:
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Functionality is decided in a fixed order and later steps overwrite earlier ones. When
        /// supported, a property set becomes Export and everything else becomes Insert. A pdf file
        /// type then always becomes Open.
        /// </summary>
        public void setAlternativeFunctionality(ConstsAndEnums.CADSoftware cadSoftware, decimal cadSoftwareVersion = 0m)
        {
            // The default version 0m is below 2018, so on BricsCAD a RevitComponent family is
            // reported as unsupported unless a version is passed.
            bool supported = this.IsAlternativeSupportedBy(cadSoftware, cadSoftwareVersion);
            if (supported)
            {
                if (this.AlternativeType == AlternativeTypes.RevitPropertySetTxt)
                {
                    this.AlternativeFunctionality = AlternativeFunctionalities.Export;
                }
                else
                {
                    this.AlternativeFunctionality = AlternativeFunctionalities.Insert;
                }
            }
            // For example, a ShapeFile made pdf by its text-document attachment is supported on
            // GStarCAD, so it first gets Insert and then Open here. A ProductCard, which no
            // platform supports, also gets Open.
            if (this.Filetype == "pdf")
            {
                this.AlternativeFunctionality = AlternativeFunctionalities.Open;
            }
            // When supported is true and the file type is pdf or the type is a property set,
            // IsActive is forced back to true here. A plain Insert result keeps whatever IsActive
            // already held.
            if (this.AlternativeFunctionality == AlternativeFunctionalities.Open || this.AlternativeFunctionality == AlternativeFunctionalities.Export)
            {
                // When supported is false, the check above sees Open if the file type is pdf.
                // Otherwise it sees whatever AlternativeFunctionality held before this call, such
                // as 0 on a new object.
                this.IsActive = true;
            }
            // This runs after the IsActive step, so an unsupported alternative ends up as Open
            // without IsActive being changed by that step.
            if (!supported)
            {
                this.AlternativeFunctionality = AlternativeFunctionalities.Open;
            }
            // Archicad files and Tekla installers override every earlier result, even when the
            // platform does not support them, so these two checks must stay last.
            if (this.AlternativeType == AlternativeTypes.ArchicadFile)
            {
                this.AlternativeFunctionality = AlternativeFunctionalities.DragAndDrop;
                this.IsActive = true;
            }
            if (this.AlternativeType == AlternativeTypes.TeklaTsepInstaller)
            {
                // A Tekla installer always ends as Open and active, even on Tekla, where it is
                // supported and would otherwise have been Insert.
                this.AlternativeFunctionality = AlternativeFunctionalities.Open;
                this.IsActive = true;
            }
        }

        /// <summary>
        /// Uses this object's AlternativeType and StructuralType, so both must be set first.
        /// Callers that hold only a GUID can pass the outputs of
        /// getAlternativeTypesWithFileTypeGUID to the static overload.
        /// </summary>
        public bool IsAlternativeSupportedBy(ConstsAndEnums.CADSoftware cadSoftware, decimal cadSoftwareVersion)
        {
            return IsAlternativeSupportedBy(this.AlternativeType, this.StructuralType, cadSoftware, cadSoftwareVersion);
        }

        /// <summary>
        /// The platform checks are not exclusive. BricsCAD passes both the shared DWG check and its
        /// own check. Only BricsCAD uses the version, accepting plain Revit families from 2018 on,
        /// so 2017.9m gives false and 2018m gives true. Any type not listed returns false.
        /// </summary>
        public static bool IsAlternativeSupportedBy(AlternativeTypes altType, ConstsAndEnums.StructuralTypes strType, ConstsAndEnums.CADSoftware cadSoftware, decimal cadSoftwareVersion)
        {
            // DXF, shape, DMD and DWG alternatives are accepted by both GStarCAD and BricsCAD at
            // any version.
            if (cadSoftware == ConstsAndEnums.CADSoftware.GStarCAD || cadSoftware == ConstsAndEnums.CADSoftware.BricsCAD)
            {
                if (
                    altType == AlternativeTypes.DxfFile
                    || altType == AlternativeTypes.ShapeFile
                    || altType == AlternativeTypes.DMDFile
                    || altType == AlternativeTypes.DwgFile
                    )
                {
                    return true;
                }
            }
            // Revit accepts a RevitComponent of any structural type, including schedules marked
            // ProjectFeature, but never RevitProject.
            if (cadSoftware == ConstsAndEnums.CADSoftware.Revit)
            {
                if (altType == AlternativeTypes.RevitComponent
                    || altType == AlternativeTypes.RevitItemExtension
                    || altType == AlternativeTypes.RevitSharedParametersTxt
                    || altType == AlternativeTypes.RevitPropertySetTxt
                    )
                {
                    return true;
                }
            }
            if (cadSoftware == ConstsAndEnums.CADSoftware.BricsCAD)
            {
                // BricsCAD item extensions are accepted at any version.
                if (altType == AlternativeTypes.BcadItemExtension)
                {
                    return true;
                }
                // The version is compared as a decimal, so 2018.5m also passes. Beam, Column and
                // other non-Family structural types stay unsupported on BricsCAD at every version.
                if (cadSoftwareVersion >= 2018 && altType == AlternativeTypes.RevitComponent && strType == ConstsAndEnums.StructuralTypes.Family)
                {
                    return true;
                }
            }
            if (cadSoftware == ConstsAndEnums.CADSoftware.SketchUp)
            {
                if (altType == AlternativeTypes.SketchupFile)
                {
                    return true;
                }
            }
            if (cadSoftware == ConstsAndEnums.CADSoftware.Archicad)
            {
                if (altType == AlternativeTypes.ArchicadFile || altType == AlternativeTypes.ArchicadXml)
                {
                    return true;
                }
            }
            if (cadSoftware == ConstsAndEnums.CADSoftware.Tekla)
            {
                if (
                    altType == AlternativeTypes.TeklaCustomItem
                    || altType == AlternativeTypes.TeklaProfile
                    || altType == AlternativeTypes.TeklaTsepInstaller)
                {
                    return true;
                }
            }

            // RevitProject, PdfFile, ProductCard, File3D and NativeType_, for example, reach this
            // line on every platform.
            return false;
        }
    }

    /// <summary>
    /// Levels and FamilyInstances are not initialised and stay null until they are assigned.
    /// </summary>
    public class CADData
    {
        public CADData() { }

        public List<CADLevel> Levels { get; set; }

        public List<string> FamilyInstances { get; set; }
    }

    public class CADLevel
    {
        public CADLevel() { }

        /// <summary>
        /// Neither constructor sets FrontDoor or RearDoor, so both start false.
        /// </summary>
        public CADLevel(string name, double elevation)
        {
            this.Name = name;
            this.Elevation = elevation;
        }

        public string Name { get; set; }

        public bool FrontDoor { get; set; }

        public bool RearDoor { get; set; }

        public double Elevation { get; set; }
    }

    public class MaterialsDataSet
    {
        public MaterialsDataSet()
        {
        }

        public class MaterialsDataTable
        {
            public MaterialsDataTable()
            {
            }
        }
    }

    public class InsertRequestEventArgs : System.EventArgs
    {
        public InsertRequestEventArgs()
        {
            // Only this member is set by the constructor. Every other member keeps its default, so
            // the strings and PropertyValueInfos start null and both object ids start at 0.
            this.GenerateUniqueTypeName = false;
        }

        public string FullFilename { get; set; }

        public ElreRia.Alternative.AlternativeTypes AlternativeType { get; set; }

        public string TypeName { get; set; }

        public string SupplierGUID { get; set; }

        public string SupplierName { get; set; }

        public string ItemGUID { get; set; }

        public Dictionary<string, PropertyValueInfo> PropertyValueInfos { get; set; }

        public bool SetProperties { get; set; }

        public ProdLib_Common.ConstsAndEnums.StructuralTypes StructuralType { get; set; }

        public bool GenerateUniqueTypeName { get; set; }

        public string ProdLibID { get; set; }

        public string ProdLibLink { get; set; }

        public long SelectedObjectIdLong { get; set; }

        public int SelectedObjectId { get; set; }

        public bool UpdateMode { get; set; }

        public bool UpdateModeEnabled { get; set; }

        public string ExternalApplicationName { get; set; }

        public UITab UItab { get; set; }

        public bool ReOpenUIAfterInsert { get; set; }

        public bool EnableDoNotSetCADParametersForAttachment { get; set; }

        public string AttachementName { get; set; }

        public string Lang { get; set; }
    }

    /// <summary>
    /// ReplyObject is typed as object, so the receiver must cast it to whatever the action
    /// identified by ActionGUID replies with.
    /// </summary>
    public class ActionReturnValue
    {
        public ActionReturnValue()
        {
        }

        public ActionReturnValue(string actionguid, object replyobject)
        {
            this.ActionGUID = actionguid;
            this.ReplyObject = replyobject;
        }

        public string ActionGUID { get; set; }

        public object ReplyObject { get; set; }
    }

    public class ActionInformation
    {
        /// <summary>
        /// The numeric values are explicit, so they must stay stable if the numbers are stored or
        /// sent between processes. New actions should be given new numbers at the end.
        /// </summary>
        public enum Actions
        {
            SetSelectedItem = 0,
            SetSelectedItemWithIndex = 1,
            SetSelectedItemGUID = 2,
            SetAttachmentFilter = 3,
            SetAttachmentFilter2 = 4,
            HideLoadingMessage = 5,
            HideLoadingMessage2 = 6,
            SetPropertyValue = 7,
            SetPropertyValueWithItemIndex = 8,
            RefreshUI = 9,
            RecomputeDMD = 10,
            UpdateSavedConfigurations = 11,
            OpenSavedConfiguration = 12,
            RegenerateAfterFamilyEdit = 13,
            RefreshSuppliers = 14,
            RenderNodePage = 15,
            UnselectItem = 16,
            CreateAlternatives = 17,
            CreateAlternativesInitial = 18,
            csToPng = 19,
            AnnounceDownloadCompleted = 20,
            DragDropItem = 21,
            OpenItem = 22,
            InsertItem = 23,
            InsertItemWithPropertyValues = 24,
            CheckSoftwareVersion = 25,
            UpdateSoftware = 26,
            CheckLibraryVersion = 27,
            UpdateLibrary = 28,
            ChangeLibrarySettings = 29,
            ChangeSoftwareSettings = 30,
            RevitExtension_Insert = 31,
            RevitExtension_Edit = 32,
            RevitExtension_Change = 33,
            RestartUI = 34,
            Unhide = 35,
            ShowProdLibLicense = 36,
            CallCADExtension = 37,
            DownloadAttachment = 38,
            ActivateConfiguratorBrowser = 39,
            HideConfiguratorBrowsers = 40,
            ExecuteJSCodeInMainWindowBrowser = 41,
            RevitExtension_SetShemaToElements = 42,
            CallCADExtensionInTheSameProcess = 43,
            /// <summary>
            /// setSelectedItem and setSelectedItemGUID differ from SetSelectedItem and
            /// SetSelectedItemGUID only in case, and they have other numbers (44 and 45, against 0
            /// and 2). A case-insensitive parse of the name cannot tell them apart.
            /// </summary>
            setSelectedItem = 44,
            setSelectedItemGUID = 45,
            JavaScript = 46,
            renderItemFromResults = 47,
            reopen = 48,
            reopenWithFilenameFilter = 49,
            showLoading = 50,
            ResetPropertyValues = 51,
            UpdateUserEditedPropertyValue = 52,
            ResizeUI = 53,
            UpdateSinglePropertyValue = 54,
            showAlternativesWorkaround = 55,
            CreateAlternativesGroupClean = 56,
            StartExternalDownload = 57,
            dragAlternative = 58,
            OpenAlternative = 59,
            InsertAlternative = 60,
            InsertAlternativePropertyValues = 61,
            DownloadUpdateManually = 62,
            DownloadAndInstallUpdate = 63,
            AutoUpdateSuppliers = 64,
            CancelRestartUI = 65,
            UpdateLibraryFinished = 66,
            OnConfigurationSubmitted = 67,
            OnSoftwareSettingsSubmitted = 68,
            ShowWindow = 69,
            ShowAbout = 70,
            ShowExtensionDocument = 71,
            ShowExtensionDocumentSameProcess = 72,
            ActivateConfigurator = 73,
            HideConfigurators = 74,
            GlobalObjectLanguage = 75,
            TriggerOpenAttachment = 76,
            TriggerInsertAttachment = 77,
            TriggerInsertModule = 78,
            TriggerDXFToPNG = 79,
            SetPropertyValue_FromHTMLPage = 80,
            SelectItemByIndex_FromHTMLPage = 81,
            SelectItemByGUID_FromHTMLPage = 82,
            SetSelectedItemGUID_FromHTMLPage = 83,
            SelectUiTab = 84,
            SwitchProject = 85,
            InsertPosition = 86,
            RedrawInsertPreview = 87,
            InsertInBackground = 88,
            ProcessCADExtensionRequest = 89,
            CADEXTENSIONREQUEST = 90,
            InsertEditStructuralObject = 91,
            WebLib_ShowEditWindow = 92,
            RestartAndOpenUi = 93,
            TransferProdLibDataTypeInstance = 94,
            SetSchemaAfterPlacement = 95,
            InsertObjectDWGWithoutLayerMapping = 96,
            CADextCall = 97,
            ElevatorCreated = 98,
            InvokeFamilyTypeDialog = 99,
            ReRegisterFileWatchers = 100,
            /// <summary>
            /// DatasetUpdated, at 101, is the highest value, so the next new action would take 102.
            /// </summary>
            DatasetUpdated = 101,
        }

        /// <summary>
        /// Each constructor fills only the payload it receives and leaves the others null.
        /// Receivers pick the payload to read based on Action.
        /// </summary>
        public ActionInformation(string ownerwindowguid, Actions action, string data = "", string data2 = "", string data3 = "")
        {
            // The string payloads default to "" rather than null, but a caller can still pass null
            // explicitly.
            this.OwnerWindowGUID = ownerwindowguid;
            this.Data = data;
            this.Data2 = data2;
            this.Data3 = data3;
            this.DataDict = null;
            this.Alternative = null;
            this.Action = action;
        }

        public ActionInformation(string ownerwindowguid, Actions action, Dictionary<string, object> dataDict)
        {
            this.OwnerWindowGUID = ownerwindowguid;
            this.Data = "";
            this.Data2 = "";
            this.Data3 = "";
            this.DataDict = dataDict;
            this.Alternative = null;
            this.Action = action;
        }

        public ActionInformation(string ownerwindowguid, Actions action, Alternative alternative)
        {
            this.OwnerWindowGUID = ownerwindowguid;
            this.Data = "";
            this.Data2 = "";
            this.Data3 = "";
            this.DataDict = null;
            this.Alternative = alternative;
            this.Action = action;
        }

        public ActionInformation(string ownerwindowguid, Actions action, LibrarySettingsData librarySettingsData)
        {
            this.OwnerWindowGUID = ownerwindowguid;
            this.Data = "";
            this.Data2 = "";
            this.Data3 = "";
            this.DataDict = null;
            this.Alternative = null;
            this.LibrarySettingsData = librarySettingsData;
            this.Action = action;
        }

        public ActionInformation(string ownerwindowguid, Actions action, SoftwareSettingsData softwareSettingsData)
        {
            this.OwnerWindowGUID = ownerwindowguid;
            this.Data = "";
            this.Data2 = "";
            this.Data3 = "";
            this.DataDict = null;
            this.Alternative = null;
            this.SoftwareSettingsData = softwareSettingsData;
            this.Action = action;
        }

        public ActionInformation(string ownerwindowguid, Actions action, InsertRequestEventArgs e)
        {
            this.OwnerWindowGUID = ownerwindowguid;
            this.Data = "";
            this.Data2 = "";
            this.Data3 = "";
            this.DataDict = null;
            this.Alternative = null;
            this.LibrarySettingsData = null;
            this.InsertRequestEventArgs = e;
            this.Action = action;
        }

        public ActionInformation(string ownerwindowguid, Actions action, CADRequestEventArgs e)
        {
            this.OwnerWindowGUID = ownerwindowguid;
            this.Data = "";
            this.Data2 = "";
            this.Data3 = "";
            this.DataDict = null;
            this.Alternative = null;
            this.LibrarySettingsData = null;
            this.CADRequestEventArgs = e;
            this.Action = action;
        }

        public ActionInformation(string ownerwindowguid, Actions action, RestartUIEventArgs e)
        {
            this.OwnerWindowGUID = ownerwindowguid;
            this.Data = "";
            this.Data2 = "";
            this.Data3 = "";
            this.DataDict = null;
            this.Alternative = null;
            this.LibrarySettingsData = null;
            this.RestartUIEventArgs = e;
            this.Action = action;
        }

        /// <summary>
        /// The parameterless constructor leaves every string null rather than "". Action stays 0,
        /// which is SetSelectedItem, until it is assigned.
        /// </summary>
        public ActionInformation() { }

        public string OwnerWindowGUID { get; set; }

        /// <summary>
        /// The supplier window an action belongs to is the window that queued it.
        /// </summary>
        public string SupplierWindowName { get { return this.OwnerWindowGUID; } set { this.OwnerWindowGUID = value; } }

        public string Data { get; set; }

        public string Data2 { get; set; }

        public string Data3 { get; set; }

        public Dictionary<string, object> DataDict { get; set; }

        public Alternative Alternative { get; set; }

        public LibrarySettingsData LibrarySettingsData { get; set; }

        public SoftwareSettingsData SoftwareSettingsData { get; set; }

        public InsertRequestEventArgs InsertRequestEventArgs { get; set; }

        public CADRequestEventArgs CADRequestEventArgs { get; set; }

        public RestartUIEventArgs RestartUIEventArgs { get; set; }

        public Actions Action { get; set; }
    }

    public class CADRequestEventArgs : System.EventArgs
    {
        public string RequestGUID { get; set; }
        public ExtensionCallData Data { get; set; }
        /// <summary>
        /// RequestGUID and Data stay null until the caller assigns them.
        /// </summary>
        public CADRequestEventArgs()
        {
        }
    }

    public class RestartUIEventArgs : System.EventArgs
    {
        public string SupplierName { get; set; }

        public string SupplierGUID { get; set; }

        public string UserConfigurationToLoad { get; set; }

        public RestartUIEventArgs()
        {
        }
    }

    public class StandardSetting<T>
    {
        public StandardSetting()
        {
        }

        /// <summary>
        /// A null otherInfo becomes an empty list, so readers can iterate it without a null check.
        /// </summary>
        public StandardSetting(T selected, List<T> available, List<string> otherInfo = null)
        {
            this.selected = selected;
            this.available = available;
            // The available list is stored by reference, so later changes to the caller's list
            // show here. The parameterless constructor leaves both lists null.
            this.otherInfo = otherInfo == null ? new List<string>() : otherInfo;
        }

        public T selected { get; set; }

        public List<T> available { get; set; }
        public List<string> otherInfo { get; set; }
    }

    public class FieldSetting<T>
    {
        public FieldSetting()
        {
        }

        public FieldSetting(T selected, List<string> otherInfo = null)
        {
            this.selected = selected;
            // As in StandardSetting, a null otherInfo becomes an empty list here, but it stays
            // null after the parameterless constructor.
            this.otherInfo = otherInfo == null ? new List<string>() : otherInfo;
        }

        public T selected { get; set; }
        public List<string> otherInfo { get; set; }
    }

    public class LibrarySettingsData
    {
        public StandardSetting<string> localization { get; set; }
        public StandardSetting<string> region { get; set; }
        /// <summary>
        /// notes starts as an empty list, while localization and region stay null until they are
        /// set.
        /// </summary>
        public List<string> notes { get; set; } = new List<string>();
    }

    public class SoftwareSettingsData
    {
        public StandardSetting<bool> reopenAfterInsertion { get; set; }
        public StandardSetting<bool> useProxy { get; set; }
        public FieldSetting<string> proxyAddress { get; set; }
        public FieldSetting<int> proxyPort { get; set; }
        public FieldSetting<string> proxyUsername { get; set; }
        public FieldSetting<string> proxyPassword { get; set; }
        /// <summary>
        /// Only notes is created up front; each setting stays null until it is assigned.
        /// </summary>
        public List<string> notes { get; set; } = new List<string>();
    }

    public class ExtensionCallData
    {
        /// <summary>
        /// The CAD host sets HasFinished and ResultValue when the extension call completes.
        /// Parameters and DllFilePath describe the call being made.
        /// </summary>
        public bool HasFinished = false;
        public string ResultValue = "";
        public string SupplierGuid = "";
        /// <summary>
        /// A new instance targets Revit until CADSoftware is assigned.
        /// </summary>
        public ConstsAndEnums.CADSoftware CADSoftware = ConstsAndEnums.CADSoftware.Revit;
        public string Parameters = "";
        public string DllFilePath = "";
    }

    public class ClientContext
    {
        public string _supplierGuid;
        public string _itemGuid;
        public string _localization;
    }

    public class Features
    {
        public Features()
        {
            // A Features made by this constructor always has a WebLibInCad carrying that class's
            // default platform mask.
            WebLibInCad = new WebLibInCad();
        }
        public WebLibInCad WebLibInCad { get; set; }
    }

    public class WebLibInCad
    {
        /// <summary>
        /// Holds CADSoftware values combined with bitwise OR and stored as an int, and IsEnabled
        /// tests it.
        /// </summary>
        public int platforms { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public WebLibInCad()
        {
            // By default only Revit and GStarCAD are enabled. This masking works only if
            // CADSoftware values are distinct bits.
            platforms = (int)(ConstsAndEnums.CADSoftware.Revit | ConstsAndEnums.CADSoftware.GStarCAD);
            name = "Online search";
            description = "Online search";
        }

        /// <summary>
        /// True when any bit of the platform value is set in platforms. A combined value such as
        /// Revit | GStarCAD is therefore enabled if either bit is set.
        /// </summary>
        public bool IsEnabled(ConstsAndEnums.CADSoftware platform)
        {
            // A platform whose numeric value is 0 is never enabled, because the AND is then always
            // 0.
            if ((this.platforms & (int)platform) != 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    public class ProdLibAppSettings
    {
        /// <summary>
        /// Shared by every caller of Get. It is set on the first call and nothing in this class
        /// clears it.
        /// </summary>
        static ProdLibAppSettings _settings;
        public ProdLibAppSettings()
        {
            features = new Features();
        }
        public Features features { get; set; }

        /// <summary>
        /// The file is read once and the result is cached in a static for the process. A file that
        /// is missing, unreadable or malformed silently gives the defaults. There is no lock, so
        /// concurrent first calls may each load the file.
        /// </summary>
        public static ProdLibAppSettings Get()
        {
            if (_settings == null)
            {
                try
                {
                    // The catch also covers an exception from building the folder path, not only
                    // from reading or parsing the file.
                    string settingsPath = System.IO.Path.Combine(Helpers.GetSolriTiaWebUIFolderPath(), "Settings.json");
                    if (System.IO.File.Exists(settingsPath))
                    {
                        _settings = JsonHelpers.Deserialize<ProdLibAppSettings>(System.IO.File.ReadAllText(settingsPath));
                    }
                }
                catch (Exception)
                {
                }
                // This also covers a file that deserialises to null.
                if (_settings == null)
                {
                    _settings = new ProdLibAppSettings();
                }
            }
            // Every call returns the same instance, so a change made to it is seen by all later
            // callers in the process.
            return _settings;
        }
    }
}
