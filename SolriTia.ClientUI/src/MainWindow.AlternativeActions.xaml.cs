/*
 * Turns an Alternative record into a file on disk and hands it to the user by dragging it out,
 * opening it with the shell, or passing it to InsertObject. getFilePathFromAlternative is the
 * shared resolver behind dragAlternative and openAlternative. Depending on the alternative type,
 * it returns the stored path, copies a DXF to the temp folder and writes text into it, or
 * generates a product card, Archicad XML, PDF or DXF from the modified property values. dxfToPng
 * draws a DXF on PlaceholderCanvas, saves it as a PNG, and then empties the canvas again. The
 * resolver returns an empty string whenever the resulting file does not exist, and the callers
 * treat that as nothing to do.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Drawing;
using Size = System.Drawing.Size;
using System.Windows.Documents;
using ElreRia;
using ProdLib_Common;
using DaldeVo;
using SolriTia.UserManager;
using ProdLib.TemplateEngine;
using static ProdLib_Common.ConstsAndEnums;
using System.Windows.Threading;
using System.Linq;
using System.Diagnostics;
using Microsoft.Win32;
using MyLibrary;
using Matrix = ProdLib_Common.Matrix;
using Line = System.Windows.Shapes.Line;
using ProdLib.PDFTools;
using ThicknessConverter = ProdLib_Common.ThicknessConverter;
using System.Web.Script.Serialization;
using Point = System.Windows.Point;
using Path = System.IO.Path;
using SolriTia.Logger;

namespace SolriTia.ClientUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Rendering

        /// <summary>
        /// Imports the DXF, loads its primitives onto PlaceholderCanvas, zooms to fit and snapshots
        /// the canvas to target; the result is SnapShotPNG's result, or false with a message and no
        /// image when the import returns null.
        /// </summary>
        private bool dxfToPng(string source, string target)
        {
            List<DrawingPrimitiveBase> obj;
            obj = SolriTia.CADTools.netDxfHelpers.ImportDXFFile(source);

            if (obj == null)
            {
                MessageBox.Show("Could not generate thumbnail image for this DXF file");
                return false;
            }

            // The canvas takes a DrawingObjectDictionary, so the imported list is copied into one
            // item by item.
            ProdLib_Common.DrawingObjectDictionary converted = new ProdLib_Common.DrawingObjectDictionary();
            foreach (ProdLib_Common.DrawingPrimitiveBase item in obj)
            {
                converted.Add(item);
            }

            // The canvas is set up as a passive view before the objects are assigned; then items
            // are refreshed, zoomed to their extents and drawn, in that order.
            PlaceholderCanvas.MouseActionsEnabled = false;
            PlaceholderCanvas.DisplayLineTypes = false;
            PlaceholderCanvas.Objects = converted;
            PlaceholderCanvas.RefreshItems();
            PlaceholderCanvas.ZoomExtents(false);
            PlaceholderCanvas.DrawGraphics();
            // Lets the dispatcher process pending work and redoes layout so the canvas holds the
            // newly drawn content when the snapshot is taken; otherwise the PNG could capture an
            // earlier state.
            AllowUIToUpdate();
            InvalidateVisual();

            UpdateLayout();

            bool result = SnapShotPNG(PlaceholderCanvas, new Uri(target), 1);

            // Runs whether or not the snapshot succeeded, so the placeholder never keeps the DXF
            // after this call.
            PlaceholderCanvas.Objects.Clear();
            return result;
        }

        /// <summary>
        /// Get filepath from the given Alternative object. If the filetype is extension and returnEmptyIfExtension is true, empty string is returned.
        /// If the filetype is dxf, it will have the text inserted into it.
        /// </summary>
        /// <param name="supplierDataset"></param>
        /// <param name="alternative"></param>
        /// <param name="returnEmmptyIfExtension"></param>
        /// <returns></returns>
        private string getFilePathFromAlternative(SupplierDataset supplierDataset, Alternative alternative, bool returnEmmptyIfExtension = true)
        {
            // Every branch ends at the single File.Exists check below, so an empty or missing path
            // comes back as "".
            string filePath = "";

            //Path dxf/dwg
            if (alternative.AlternativeType == Alternative.AlternativeTypes.Path ||
                alternative.AlternativeType == Alternative.AlternativeTypes.DWGDrawing ||
                alternative.AlternativeType == Alternative.AlternativeTypes.StepModel ||
                alternative.AlternativeType == Alternative.AlternativeTypes.DWGComponent ||
                alternative.AlternativeType == Alternative.AlternativeTypes.Component3DModel ||
                alternative.AlternativeType == Alternative.AlternativeTypes.DXFFile ||
                alternative.AlternativeType == Alternative.AlternativeTypes.PreviewPNG ||
                alternative.AlternativeType == Alternative.AlternativeTypes.GenericModel ||
                alternative.AlternativeType == Alternative.AlternativeTypes.IFCModel ||
                alternative.AlternativeType == Alternative.AlternativeTypes.DWGModel ||
                alternative.AlternativeType == Alternative.AlternativeTypes.PDFFile ||
                alternative.AlternativeType == Alternative.AlternativeTypes.RCPModel ||
                alternative.AlternativeType == Alternative.AlternativeTypes.XMLFile)
            {

                // Plain file types use the stored path unchanged.
                filePath = alternative.FilePath;
            }
            //Extension for ArchiCAD
            else if (alternative.AlternativeType == Alternative.AlternativeTypes.Extension)
            {

                // With the flag set (the default), Extension alternatives of Student, Manufacturer
                // or Supplier type yield "", so drag and open do nothing; other structural types,
                // or a false flag, use the stored path.
                if (
                    returnEmmptyIfExtension &&
                    (alternative.StructuralType == ConstsAndEnums.StructuralTypes.Student ||
                    alternative.StructuralType == ConstsAndEnums.StructuralTypes.Manufacturer ||
                    alternative.StructuralType == ConstsAndEnums.StructuralTypes.Supplier)
                )
                {
                    return "";
                }
                filePath = alternative.FilePath;

            }
            //dxf
            else if (alternative.AlternativeType == Alternative.AlternativeTypes.TextDxf)
            {
                filePath = alternative.FilePath;

                // Text is written into a copy in the temp folder under the same file name, so the
                // original file is not modified; an existing copy is deleted first, and any copy
                // error is swallowed, leaving the existence check to decide.
                string tempFile = FileHelpers.PathCombine(Helpers.GetSolriTiaTempFolder(), Path.GetFileName(filePath));

                try
                {
                    if (File.Exists(tempFile))
                    {
                        File.Delete(tempFile);
                    }
                    File.Copy(filePath, tempFile);
                }
                catch { }

                filePath = tempFile;
                // Text is only added when the extension ends with lowercase "dxf"; for example
                // ".DXF" or ".dwg" copies are returned as copied.
                if (Path.GetExtension(filePath).EndsWith("dxf"))
                {
                    Dictionary<string, PropertyValueInfo> modifiedPropertyValuesProductCard = GetModifiedPropertyValues(alternative.ItemGUID, alternative.SupplierGUID);

                    string text = "";
                    // Label text is the item's name, else the name of a category with the same
                    // GUID, falling back to alternative.Text when the found row has no name; if
                    // neither row exists it stays "".
                    SupplierDataset.ItemsRow itemRow = supplierDataset.Items.FindByGUID(alternative.ItemGUID);
                    if (itemRow == null)
                    {
                        SupplierDataset.CategoriesRow itemrowcategory = supplierDataset.Categories.FindByGUID(alternative.ItemGUID);
                        if (itemrowcategory != null)
                            text = itemrowcategory.IsNameNull() ? alternative.Text : itemrowcategory.Name;
                    }
                    else
                    {
                        text = itemRow.IsNameNull() ? alternative.Text : itemRow.Name;
                    }
                    // filePath is passed by ref, so AddTextToDXF may replace it with the path of
                    // the file it actually wrote.
                    AddTextToDXF(ref filePath, alternative.ItemGUID, text, alternative.TextInDXF, alternative.TextPositionInDXF, modifiedPropertyValuesProductCard, supplierDataset);
                }
            }
            else if (alternative.AlternativeType == Alternative.AlternativeTypes.GenericURL ||
                alternative.AlternativeType == Alternative.AlternativeTypes.LinkURL ||
                alternative.AlternativeType == Alternative.AlternativeTypes.DocURL ||
                alternative.AlternativeType == Alternative.AlternativeTypes.ClassificationURL)
            {
                // With the flag set, URL alternatives give "" so nothing is dragged or opened;
                // with it cleared, FilePath passes on, but the final existence check still returns
                // "" unless it names an existing file.
                if (returnEmmptyIfExtension)
                {
                    return "";
                }
                filePath = alternative.FilePath;

            }
            //Inventor backstage
            else if (alternative.AlternativeType == Alternative.AlternativeTypes.InventorBackstage)
            {
                Dictionary<string, PropertyValueInfo> modifiedPropertyValuesProductCard = GetModifiedPropertyValues(alternative.ItemGUID, alternative.SupplierGUID);
                // The returned path is the generated product card, built from the item's modified
                // property values with alternative.FilePath passed in.
                filePath = writeProductCard(alternative.ItemGUID, modifiedPropertyValuesProductCard, alternative.FilePath, supplierDataset);
            }
            else if (alternative.AlternativeType == Alternative.AlternativeTypes.ArchicadXml)
            {
                Dictionary<string, PropertyValueInfo> modifiedPropertyValuesProductCard = GetModifiedPropertyValues(alternative.ItemGUID, alternative.SupplierGUID);
                filePath = writeArchicadXml(alternative, modifiedPropertyValuesProductCard, supplierDataset);
            }
            else//Create DXF or PDF on the fly
            {

                Dictionary<string, PropertyValueInfo> modifiedPropertyValues = GetModifiedPropertyValues(alternative.ItemGUID, alternative.SupplierGUID);
                // Only a Filetype of exactly "pdf" produces a PDF; every other value produces a
                // DXF.
                if (alternative.Filetype == "pdf")
                {
                    filePath = writePdfFile(alternative.ItemGUID, modifiedPropertyValues, alternative.FilePath, supplierDataset);
                }
                else
                {
                    filePath = writeDxfFile(alternative.ItemGUID, modifiedPropertyValues, alternative.FilePath, supplierDataset);
                }

            }

            if (!File.Exists(filePath))
            {
                return "";
            }
            return filePath;
        }

        /// <summary>
        /// Copies the file of given Alternative and launches DoDragDrop with the file
        /// </summary>
        /// <param name="supplierDataset"></param>
        /// <param name="alternative"></param>
        public void dragAlternative(SupplierDataset supplierDataset, Alternative alternative)
        {
            // Uses the default flag, so Extension and URL alternatives filtered above never start
            // a drag.
            string filePath = getFilePathFromAlternative(supplierDataset, alternative);
            if (filePath == null || filePath == "" || !File.Exists(filePath))
            {
                return;
            }

            // Takes the last segment after either separator, so mixed paths work; for example
            // "C:\a/b.dxf" gives "b.dxf".
            string fileName = filePath.Split('\\').Last().Split('/').Last();
            string toPath = Helpers.GetSolriTiaTempFolder() + "\\" + fileName;

            //Dont copy if the file is already in the temp folder
            if (filePath != toPath)
            {
                try
                {
                    // Overwrites an existing temp copy; on failure the error is logged and shown,
                    // but the drag still goes ahead with toPath.
                    File.Copy(filePath, toPath, true);
                }
                catch (Exception ex)
                {
                    CommonHelpers.WriteLogLine(ex.Message);
                    MessageBox.Show("Could not copy file. Do you already have a file with the same name open?");
                }
            }

            string[] fileDropPath = new string[] { toPath };
            // A FileDrop with a single path, so drop targets receive it as an ordinary dragged
            // file.
            DataObject fileDrop = new System.Windows.DataObject(System.Windows.DataFormats.FileDrop, fileDropPath);

            // Logs the resolved source path, not the temp copy, before the drag starts.
            Logger.Logger.Log(alternative.ItemGUID, CadSoftware.ToString() + " " + SoftwareVersion.ToString(), filePath, StructuralTypes.Manufacturer);

            // A new, unattached Border serves as the drag source; the call returns only when the
            // drag operation ends.
            DragDrop.DoDragDrop(new System.Windows.Controls.Border(), fileDrop, DragDropEffects.All);
        }
        /// <summary>
        /// Launches the file of given Alternative object with Process.Start, showing MessageBox if exception
        /// </summary>
        /// <param name="supplierDataset"></param>
        /// <param name="alternative"></param>
        public void openAlternative(SupplierDataset supplierDataset, Alternative alternative)
        {
            // Unlike dragging, the resolved path is opened in place without copying to the temp
            // folder.
            string filePath = getFilePathFromAlternative(supplierDataset, alternative);
            if (filePath == null || filePath == "")
            {
                return;
            }
            // Usage is logged before launching, so it is recorded even if the launch fails.
            Logger.Logger.Log(alternative.ItemGUID, CadSoftware.ToString() + " " + SoftwareVersion.ToString(), filePath, StructuralTypes.Manufacturer);

            try
            {

                Process process = new System.Diagnostics.Process();

                process.StartInfo = new ProcessStartInfo(filePath);
                process.StartInfo.CreateNoWindow = false;
                // Shell execution lets the system pick the application associated with the file
                // type.
                process.StartInfo.UseShellExecute = true;
                process.Start();
            }

            catch (Exception ex)
            {
                // Launch errors are reported to the user here instead of propagating to the
                // caller.
                MessageBox.Show("Unable to launch file: " + ex.Message, "Launch error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Calls <c>InsertObject(...)</c> with propertyvalues from <c>GetModifiedPropertyValues(...)</c>
        /// </summary>
        /// <param name="alternative"></param>
        public void insertAlternative(Alternative alternative)
        {

            Dictionary<string, PropertyValueInfo> modifiedPropertyValuesProductCard = new Dictionary<string, PropertyValueInfo>();

            // Property values are looked up by item and supplier GUID, then passed to InsertObject
            // together with the ProductCard tab and _reopenUI.
            modifiedPropertyValuesProductCard = GetModifiedPropertyValues(alternative.ItemGUID, alternative.SupplierGUID);
            InsertObject(alternative, modifiedPropertyValuesProductCard, "", UITab.ProductCard, _reopenUI);
        }

        /// <summary>
        /// Calls <c>InsertObject(...)</c> with given propertyValuesProduct card
        /// </summary>
        /// <param name="alternative"></param>
        /// <param name="propvalues"></param>
        public void insertAlternative(Alternative alternative, Dictionary<string, PropertyValueInfo> propvalues)
        {

            // Overload for callers that already hold property values, skipping the lookup by GUID.
            InsertObject(alternative, propvalues, "", UITab.ProductCard, _reopenUI);
        }
        #endregion

    }
}
