/*
 * Shows one clickable tile for an alternative of a supplier item. AlternativeType decides which
 * child is visible: the image, the 2D drawing view or the loading indicator. ThumbnailSourcePath
 * then loads content for the current type, so the type must be assigned before the path. Shape
 * files are read using the item's modified property values, which come from the main window, while
 * DXF and DMD files are imported as drawing primitives. When the control loads, it refits the 2D
 * view. A click on the border raises OnAlternativeClicked, and IsSelected restyles the border.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ElreRia;
using System.IO;
using DaldeVo;
using ProdLib_Common;

namespace SolriTia.ClientUI
{
    /// <summary>
    /// Interaction logic for AlternativeItem.xaml
    /// </summary>
    public partial class AlternativeItem : System.Windows.Controls.UserControl
    {        
        /// <summary>
        /// The last three members are aliases that share a value with an earlier member, so they
        /// compare equal to it. For example, CommonData == Loading, and Export == GeneralFile.
        /// </summary>
        public enum AlternativeTypes
        {
            Picture,
            ShapeFile,
            DxfFile,
            DMDFile,
            PYFile,
            GeneralFile,
            Loading,
            CommonData = Loading,
            Export = GeneralFile,
            Dxf = DxfFile
        };

        private MainWindow _mainwindow;
        private string _supplierguid;
        private string _itemguid;
        private AlternativeTypes _alternativeType;

        public string SupplierGUID
        {
            get
            {
                return _supplierguid;
            }
        }

        public bool isDMD { get; set; } = false;

        public AlternativeItem(SupplierDataset supplierdataset, MainWindow mainwindow, string supplierguid, string itemguid, string itemname = "", bool isItem = false, string textindxf = "", string textpositionindxf = "") : base()
        {
            InitializeComponent();
            
            // The click is raised when the left button is released over the border, not when it is
            // pressed.
            this.Border_Main.MouseLeftButtonUp += this.Border_Main_MouseLeftButtonDown;

            this.SupplierDataset = supplierdataset;
            this._mainwindow = mainwindow;
            this._supplierguid = supplierguid;
            this._itemguid = itemguid;
            this.IsItem = isItem;                        
            this.TextInDXF = textindxf;
            this.TextPositionInDXF = textpositionindxf;            
            this.ItemName = itemname;

            this.View2DWpf_ShapeFileView.MouseActionsEnabled = false;
            this.View2DWpf_ShapeFileView.DisplayLineTypes = false;

            // The loading indicator starts hidden. The image and 2D view keep their XAML
            // visibility until AlternativeType is assigned, because the field default (Picture)
            // does not run the setter.
            this.WPF_Loading.Visibility = Visibility.Collapsed;
        }

        private void Border_Main_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            // With no subscribers, a click does nothing. Handlers receive this tile as sender and
            // null event args, so they must not dereference e.
            if (_onAlternativeClicked != null)
            {
                _onAlternativeClicked(this, null);
            }            
        }

        private event EventHandler _onAlternativeClicked;

        /// <summary>
        /// The explicit accessors forward to the private event, so only this class can raise it.
        /// </summary>
        public event EventHandler OnAlternativeClicked
        {
            add
            {
                _onAlternativeClicked += value;
            }
            remove
            {
                _onAlternativeClicked -= value;
            }
        }

        public SupplierDataset SupplierDataset { get; set; }
        public Boolean IsItem { get; set; }
        public string TextInDXF { get; set; }
        public string TextPositionInDXF { get; set; }
        public String ItemName { get; set; }
        
        public AlternativeTypes AlternativeType
        {
            get
            {
                return _alternativeType;
            }
            set
            {
                _alternativeType = value;
                
                // Exactly one of the three children ends up visible. ShapeFile, DxfFile and
                // DMDFile show the 2D view; Loading shows the indicator; Picture, PYFile and
                // GeneralFile show the image.
                if (value == AlternativeTypes.ShapeFile || value == AlternativeTypes.DxfFile || value == AlternativeTypes.DMDFile)
                {
                    this.Image_Image.Visibility = Visibility.Collapsed;
                    this.View2DWpf_ShapeFileView.Visibility = Visibility.Visible;
                    this.WPF_Loading.Visibility = Visibility.Collapsed;
                }
                else if (value == AlternativeTypes.Loading)
                {
                    this.Image_Image.Visibility = Visibility.Collapsed;
                    this.View2DWpf_ShapeFileView.Visibility = Visibility.Collapsed;
                    this.WPF_Loading.Visibility = Visibility.Visible;
                }
                else
                {
                    this.Image_Image.Visibility = Visibility.Visible;
                    this.View2DWpf_ShapeFileView.Visibility = Visibility.Collapsed;
                    this.WPF_Loading.Visibility = Visibility.Collapsed;
                }
            }
        }

        private Boolean _isSelected = false;
        public Boolean IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;

                // Selected tiles get a 3-unit border on light grey; unselected tiles get 1 unit on
                // white. A new brush is created on each assignment.
                if (value)
                {
                    Border_Main.BorderThickness = new Thickness(3);
                    Border_Main.Background = new SolidColorBrush(Colors.LightGray);
                }
                else
                {
                    Border_Main.BorderThickness = new Thickness(1);
                    Border_Main.Background = new SolidColorBrush(Colors.White);
                }
            }
        }

        private string _thumbnailSourcePath = "";
        public string ThumbnailSourcePath
        {
            get
            {
                return _thumbnailSourcePath;
            }
            set
            {
                // The path is stored even if loading fails. Changing AlternativeType afterwards
                // does not reload anything, because loading happens only here.
                this._thumbnailSourcePath = value;
                switch (AlternativeType)
                {
                    case AlternativeTypes.Picture:
                        {
                            // A picture path is taken relative to the supplier's files folder. If
                            // the file is missing, the previous image stays.
                            string path = System.IO.Path.Combine(Helpers.GetSupplierFilesPath(this._supplierguid), _thumbnailSourcePath);
                            
                            if (File.Exists(path))
                            {
                                this.Image_Image.Source = UIHelpers.ImagePathToImageSource(path);
                            }                                
                        }
                        break;
                    case AlternativeTypes.ShapeFile:
                        {
                            CrossSection crosssection = new CrossSection();

                            Dictionary<string, object> dictionary = new Dictionary<string, object>();

                            // This builds a name-to-value map for the shape reader, skipping
                            // entries with an empty property name or a null final value.
                            // Dictionary.Add throws if two entries share a property name.
                            List<PropertyValueInfo> list = _mainwindow.GetModifiedPropertyValues(this._itemguid, this._supplierguid).Values.ToList();

                            foreach (PropertyValueInfo info in list)
                            {
                                if (info.PropertyName != "")
                                {
                                    if (info.FinalValue != null)
                                    {
                                        dictionary.Add(info.PropertyName, info.FinalValue);
                                    }
                                }
                            }

                            // The path is split into a file name without extension and the full
                            // directory path. For example, "C:\data\profile.shp" gives "profile"
                            // and "C:\data". A relative path is resolved against the current
                            // directory.
                            FileInfo fi = new FileInfo(_thumbnailSourcePath);
                            string cadfile = System.IO.Path.GetFileNameWithoutExtension(_thumbnailSourcePath);
                            DirectoryInfo di = fi.Directory;
                            // Whether this supplier requires signing is passed through to the
                            // reader.
                            Boolean requiresSigning = Helpers.SupplierRequiresSigning(_supplierguid);


                            List<Shape2D> shapes = null;
                            List<DrawingPrimitiveBase> drawingprimitives = null;
                            string errors = "";
                            string readingerror = ProdLib_Common.CrossSection.ReadShapesAndDrawingPrimitives(cadfile, di.FullName, 
                                dictionary, false, true, null, requiresSigning, out shapes, out drawingprimitives, out errors);

                            // A non-empty reading error is shown in a message box, but processing
                            // continues with whatever shapes and primitives were returned.
                            if (readingerror != "")
                            {
                                System.Windows.MessageBox.Show(readingerror);
                            }

                            crosssection.Shapes = shapes;

                            if (drawingprimitives != null)
                            {
                                // The primitives are copied into a new dictionary that replaces
                                // the view's objects. When the reader returns null primitives, the
                                // view keeps its previous objects.
                                DrawingObjectDictionary obj = new DrawingObjectDictionary();

                                foreach (DrawingPrimitiveBase prim in drawingprimitives)
                                {
                                    obj.Add(prim);
                                }

                                View2DWpf_ShapeFileView.Objects = obj;
                            }

                        }
                        break;
                    case AlternativeTypes.DxfFile:
                        {
                            // Unlike the DMD branch, this branch does not check that the file
                            // exists first, so a missing path goes straight to the importer.
                            List<DrawingPrimitiveBase> drawingprimitives = SolriTia.CADTools.netDxfHelpers.ImportDXFFile( _thumbnailSourcePath);

                            if (drawingprimitives != null)
                            {
                                DrawingObjectDictionary obj = new DrawingObjectDictionary();

                                foreach (DrawingPrimitiveBase prim in drawingprimitives)
                                {
                                    obj.Add(prim);
                                }

                                View2DWpf_ShapeFileView.Objects = obj;
                            }
                        }
                        break;
                    case AlternativeTypes.DMDFile:
                        {
                            if (File.Exists(_thumbnailSourcePath))
                            {
                                // DMD files go through the same DXF importer, but only after the
                                // file is confirmed to exist.
                                List<DrawingPrimitiveBase> drawingprimitives = SolriTia.CADTools.netDxfHelpers.ImportDXFFile(_thumbnailSourcePath);

                                if (drawingprimitives != null)
                                {
                                    DrawingObjectDictionary obj = new DrawingObjectDictionary();

                                    foreach (DrawingPrimitiveBase prim in drawingprimitives)
                                    {
                                        obj.Add(prim);
                                    }

                                    View2DWpf_ShapeFileView.Objects = obj;
                                }
                            }
                        }
                        break;
                    case AlternativeTypes.GeneralFile:
                        {                            
                            // General files ignore the stored path and always show the generic
                            // file icon. If that icon is missing, the image is left unchanged.
                            string path = System.IO.Path.Combine(UIHelpers.GenericPicturesDirectory, "GeneralFileIcon.png");

                            if (File.Exists(path))
                            {
                                this.Image_Image.Source = UIHelpers.ImagePathToImageSource(path);
                            }
                        }
                        break;
                    case AlternativeTypes.PYFile:
                        // PY files load nothing, so the tile keeps whatever image it already had.
                        break;                    
                }
            }
        }

        private string _text = "";
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {                
                _text = value;

                // The name block is made visible only for non-empty text. Setting empty text later
                // clears the text but does not hide the block.
                if (!String.IsNullOrEmpty(value))
                {
                    this.TextBlock_Name.Visibility = Visibility.Visible;
                }

                this.TextBlock_Name.Text = value;
            }
        }

        private string _cadFileGUID = "";
        public string CADFileGUID
        {
            get
            {
                return _cadFileGUID;
            }
            set
            {
                _cadFileGUID = value;
            }
        }
        
        /// <summary>
        /// There is no backing field: the extension lives only in the text block, so reading it
        /// returns what is displayed.
        /// </summary>
        public string FileExtension
        {
            get
            {
                return this.TextBlock_FileType.Text;
            }
            set
            {
                this.TextBlock_FileType.Text = value;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Content for the 2D types is usually assigned before the control enters the visual
            // tree. Here the view refreshes, zooms to fit all objects, then redraws. WPF can raise
            // Loaded again when the control is re-added, which repeats the fit.
            if (AlternativeType == AlternativeTypes.ShapeFile || AlternativeType == AlternativeTypes.DxfFile || AlternativeType == AlternativeTypes.DMDFile)
            {
                View2DWpf_ShapeFileView.RefreshItems();
                View2DWpf_ShapeFileView.ZoomExtents(false);
                View2DWpf_ShapeFileView.DrawGraphics();
            }
        }

        private void Border_Main_MouseMove(object sender, MouseEventArgs e)
        {            
        }

        private void Border_Main_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {        
        }

        private void Border_Main_MouseLeave(object sender, MouseEventArgs e)
        {        
        }
    }
}
