/*
 * Localizes interface text from a shared language dictionary, drives the custom window chrome, and
 * hands a chosen product alternative to the host CAD program. The chrome covers a resize grip,
 * title-bar dragging, a close link and fading when the cursor leaves the detail area.
 * GetModifiedPropertyValues merges a supplier window's property values with the user's edits for
 * one item and expands multi-property dropdowns into boolean flags. InsertObject takes a property
 * dictionary of that shape and picks a branch by CadSoftware. It copies a file to the temp folder,
 * uses it in place, or generates a DXF through writeDxfFile and labels it with AddTextToDXF, then
 * fills InsertInfo and raises _onInsertRequested. The static _selectedlocalization and
 * _languagedictionary feed every text lookup, while startPosition, startSize and isResizing carry
 * resize state between mouse events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using log4net;
using SolriTia.CADTools;
using ElreRia;
using ProdLib_Common;

namespace SolriTia.ClientUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns nativeword unchanged when no localization is selected or the word is null.
        /// Otherwise it looks up _languagedictionary[word][_selectedlocalization], first with
        /// surrounding whitespace stripped and then with the exact word, and falls back to the
        /// input when neither entry exists.
        /// </summary>
        public static string getLocalizedText(string nativeword)
        {
            if (_selectedlocalization == "" || nativeword == null)
            {
                return nativeword;
            }

            // Holds the word with leading and trailing whitespace trimmed; despite the name, no
            // case change is made anywhere.
            string nativewordlower = nativeword;

            string removedPrefixWhiteSpace = "";
            string removedSuffixWhiteSpace = "";
            {
                string nativeword2 = nativeword.TrimStart();
                if (nativeword2 != nativeword)
                {
                    // The prefix is the characters that TrimStart removed; for "  Save " the
                    // trimmed text "Save " is 5 long against 7, so the prefix is the first two
                    // spaces.
                    removedPrefixWhiteSpace = nativeword.Substring(0, nativeword.Length - nativeword2.Length);
                }
                nativewordlower = nativeword2.TrimEnd();
                if (nativewordlower != nativeword2)
                {
                    // The suffix is what TrimEnd cut from the already left-trimmed text; "Save "
                    // trims to "Save", so the suffix is the single trailing space.
                    removedSuffixWhiteSpace = nativeword2.Substring(nativewordlower.Length);
                }
            }
            // Only padded input tries the trimmed key, so "  Save " reuses the translation of
            // "Save" and returns it padded back as "  " + translation + " ". If the trimmed key
            // has no entry for the language, the exact padded word is tried next.
            if (removedPrefixWhiteSpace != "" || removedSuffixWhiteSpace != "")
            {
                if (_languagedictionary.ContainsKey(nativewordlower) &&
                    _languagedictionary[nativewordlower].ContainsKey(_selectedlocalization))
                {
                    return removedPrefixWhiteSpace + _languagedictionary[nativewordlower][_selectedlocalization] +
                           removedSuffixWhiteSpace;
                }
            }

            // Both the word and the selected language must be present; a word known only in other
            // languages comes back untranslated.
            if (_languagedictionary.ContainsKey(nativeword) && _languagedictionary[nativeword].ContainsKey(_selectedlocalization))
            {
                return _languagedictionary[nativeword][_selectedlocalization];
            }
            else
            {
                return nativeword;
            }



        }

        /// <summary>
        /// Flattens the two-level dictionary into word-to-translation pairs for the selected
        /// language, skipping words with no entry for it. Returns null rather than an empty map
        /// when no language is selected; writeDxfFile passes the result on to the cross-section
        /// reader.
        /// </summary>
        public static Dictionary<string, string> getLocalizedTranslations()
        {
            if (String.IsNullOrEmpty(_selectedlocalization))
            {
                return null;
            }
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (var x in _languagedictionary)
            {
                if (x.Value.ContainsKey(_selectedlocalization))
                {
                    result.Add(x.Key, x.Value[_selectedlocalization]);
                }



            }

            return result;
        }

        /// <summary>
        /// Starts a resize from the grip image: the press point and current window size become the
        /// baseline that Image_MouseMove measures against. Capturing the mouse keeps move events
        /// arriving when the cursor runs outside the small image.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var img = sender as Image;
            if (img != null)
            {
                Point mousePosition = e.GetPosition(img);
                // Screen coordinates give a reference that does not shift when the window, and so
                // the image, changes size during the drag.
                startPosition = img.PointToScreen(new Point(mousePosition.X, mousePosition.Y));
                startSize = new Size(this.Width, this.Height);
                isResizing = true;
                img.CaptureMouse();
            }
        }

        /// <summary>
        /// Ends the resize and releases capture; Image_MouseMove does nothing once isResizing is
        /// false.
        /// </summary>
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var img = sender as Image;
            if (img != null)
            {
                isResizing = false;
                img.ReleaseMouseCapture();
            }
        }
        /// <summary>
        /// New size is baseline plus cursor travel in screen space, applied per axis only above 320
        /// wide and 460 high. Example: baseline 400x600, cursor moved +50,-200 gives width 450,
        /// while height 400 fails the test and keeps its last value.
        /// </summary>
        private void Image_MouseMove(object sender, MouseEventArgs e)
        {
            if (isResizing)
            {
                var img = sender as Image;
                if (img != null)
                {
                    img.CaptureMouse();
                    Point mousePosition = e.GetPosition(img);
                    var mousePositionCur = img.PointToScreen(new Point(mousePosition.X, mousePosition.Y));
                    double deltaX = mousePositionCur.X - startPosition.X;
                    double deltaY = mousePositionCur.Y - startPosition.Y;

                    if (startSize.Width + deltaX > 320)
                    {
                        this.Width = startSize.Width + deltaX;
                    }
                    if (startSize.Height + deltaY > 460)
                    {
                        this.Height = startSize.Height + deltaY;
                    }
                }
            }
        }

        /// <summary>
        /// Dragging is skipped while a grip resize is active so one press does not both move and
        /// resize the window. Marking the event handled stops it from reaching parent elements
        /// before DragMove takes over the mouse.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Note that the mouse down event happens when
            // you first left click on the title bar.
            if (isResizing) return;

            e.Handled = true;
            this.DragMove();
        }

        /// <summary>
        /// Quit is set before Close so the flag is already true when the closing sequence runs; the
        /// wait cursor covers any delay during shutdown.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            this.Quit = true;
            this.Close();
        }

        public void callbackmethod(IAsyncResult result)
        {

        }

        private void Window_MouseEnter(object sender, MouseEventArgs e)
        {
            RemoveWindowTransparency();
        }

        /// <summary>
        /// Restores full opacity and re-arms fading through allowWindowOpacity; both do nothing
        /// when the enableWindowOpacityOnMouseLeave feature is off.
        /// </summary>
        public void RemoveWindowTransparency()
        {
            if (!enableWindowOpacityOnMouseLeave)
            {
                return;
            }
            this.allowWindowOpacity = true;
            this.Opacity = 1.0;

        }

        /// <summary>
        /// Fades the window to 0.2 only when the cursor is truly outside Border_DetailContent. The
        /// leave event alone is not trusted, so the live cursor position is tested against the
        /// border's screen rectangle. No fading happens while a SolriTiaDropDownList is marked
        /// open.
        /// </summary>
        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!enableWindowOpacityOnMouseLeave)
            {
                return;
            }
            if (this.allowWindowOpacity && !DaldeVo.SolriTiaDropDownList.IsOpenReserved)
            {
                // The WinForms cursor position is in screen pixels, the same space as the
                // PointToScreen result it is compared with below.
                System.Drawing.Point mpos = System.Windows.Forms.Control.MousePosition;
                try
                {
                    // PointToScreen throws when the element is not connected to a presentation
                    // source; the catch below leaves the opacity unchanged in that case.
                    Point p = Border_DetailContent.PointToScreen(new Point(0, 0));
#pragma warning disable 0618
                    if (!isPointInside(new Point(mpos.X, mpos.Y), p.X, p.Y, Border_DetailContent.ActualWidth,
                            Border_DetailContent.ActualHeight))
#pragma warning restore 0618
                    {
                        this.Opacity = 0.2;

                    }
                }
                catch (Exception exception)
                {

                }

            }

        }

        /// <summary>
        /// Inclusive test with slack of 2 pixels before the left and top edges and 1 pixel past the
        /// right and bottom. Example: left 100 and width 200 count any X from 98 to 301 as inside.
        /// </summary>
        private bool isPointInside(Point point, double left, double top, double width, double height)
        {
            if (point.X + 2 >= left && point.Y + 2 >= top && point.X - 1 <= left + width &&
                point.Y - 1 <= top + height)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a name-to-value map for one item. The build-up supplier GUID merges every
        /// supplier window; any other GUID uses just its own window. Each window takes two passes:
        /// the first turns multi-property dropdowns into boolean pseudo-properties, the second adds
        /// every real property with the user's edits applied.
        /// </summary>
        public Dictionary<string, PropertyValueInfo> GetModifiedPropertyValues(string itemguid, string supplierguid)
        {
            List<SupplierWindow> lsw = new List<SupplierWindow>();
            if (supplierguid == SystemExtension.BuildUpSupplierGUID)
            {
                lsw = GetAllSuppliersWindows();
            }
            else
            {
                lsw.Add(GetSupplierWindow(supplierguid));
            }

            Dictionary<string, PropertyValueInfo> propertyValueInfos = new Dictionary<string, PropertyValueInfo>();

            foreach (var sw in lsw)
            {
                if (sw._propertyValuesWithInfos != null)
                {
                    foreach (var p2 in sw._propertyValuesWithInfos)
                    {
                        foreach (PropertyValueInfo p3 in p2)
                        {
                            if (p3.ValueTypeGUID == "valuetype_multipropertydropdown")
                            {
                                // A user edit for the dropdown is taken as-is. Otherwise the
                                // stored value is read as "names;label|names;label" and only the
                                // names of the first group are kept, so "A,B;Opt1|C;Opt2" becomes
                                // "A,B".
                                string finalval = p3.FinalValue;
                                bool bindestrekareanvant = false;
                                if (this.UserEditedPropertyValues.ContainsKey(itemguid) && this.UserEditedPropertyValues[itemguid].ContainsKey(Helpers.ModifyParameterName(p3.PropertyName)))
                                {
                                    finalval = this.UserEditedPropertyValues[itemguid][Helpers.ModifyParameterName(p3.PropertyName)];
                                    bindestrekareanvant = true;
                                }

                                if (!bindestrekareanvant)
                                {
                                    string[] mp = finalval.Split('|');
                                    if (mp.Length > 0)
                                    {
                                        string[] bs = mp[0].Split(';');
                                        if (bs.Length > 0)
                                        {
                                            finalval = bs[0];
                                        }
                                    }
                                }

                                // The comma-separated names selected in the dropdown; a name in
                                // this list switches its flag to "1".
                                string[] finalVals = finalval.Split(',');
                                List<string> propnamewithvalueyes = new List<string>();
                                foreach (string v in finalVals)
                                {
                                    propnamewithvalueyes.Add(v);
                                }

                                // Every group of OriginalValue with at least a names part and a
                                // label part yields one boolean per listed name. With original
                                // "A,B;Opt1|C;Opt2" and selection "A,B", A and B become "1" and C
                                // becomes "0".
                                string[] orginalVal = p3.OriginalValue.Split('|');
                                foreach (var v in orginalVal)
                                {
                                    string[] parts = v.Split(';');
                                    if (parts.Length >= 2)
                                    {
                                        string[] propnames = parts[0].Split(',');

                                        foreach (string propname in propnames)
                                        {
                                            // The first dropdown defining a name wins; later
                                            // dropdowns listing the same name do not change its
                                            // flag.
                                            if (!propertyValueInfos.ContainsKey(propname))
                                            {
                                                PropertyValueInfo pval =
                                                    new PropertyValueInfo();
                                                pval.PropertyName = propname;
                                                pval.AutoCADPropertyName = propname;
                                                pval.RevitPropertyName = propname;
                                                pval.ValueTypeGUID = "valuetype_boolean";
                                                if (propnamewithvalueyes.Contains(propname))
                                                {
                                                    pval.FinalValue = "1";
                                                }
                                                else
                                                {
                                                    pval.FinalValue = "0";
                                                }

                                                if (!propertyValueInfos.ContainsKey(propname))
                                                {
                                                    propertyValueInfos.Add(propname, pval);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Second pass: user edits are looked up under the ModifyParameterName form,
                    // but the result is keyed by the raw PropertyName. Assigning FinalValue
                    // changes the PropertyValueInfo objects held by the supplier window itself, so
                    // the edit also stays in that window's data.
                    foreach (var p2 in sw._propertyValuesWithInfos)
                    {
                        foreach (PropertyValueInfo propertyValueInfo in p2)
                        {
                            string propertyname = Helpers.ModifyParameterName(propertyValueInfo.PropertyName);
                            if (this.UserEditedPropertyValues.ContainsKey(itemguid) && this.UserEditedPropertyValues[itemguid].ContainsKey(propertyname))
                            {
                                propertyValueInfo.FinalValue = this.UserEditedPropertyValues[itemguid][propertyname];
                            }

                            // Fires when a real property shares its name with an earlier
                            // pseudo-property or an earlier real property, including one from
                            // another supplier window. The later entry then replaces the earlier
                            // one.
                            if (propertyValueInfos.ContainsKey(propertyValueInfo.PropertyName))
                            {
                                MessageBox.Show("Property '" + propertyValueInfo.PropertyName +
                                                "' is defined more than once");
                            }

                            propertyValueInfos[propertyValueInfo.PropertyName] = propertyValueInfo;
                        }
                    }
                }
            }

            return propertyValueInfos;
        }






        /// <summary>
        /// Sends one alternative to the host CAD program. Returns silently when the alternative is
        /// null or its supplier has no open window. The branch is chosen from CadSoftware and, for
        /// EXTENSIONONLY and RHINO, from which CAD formats the alternative supports. Branches are
        /// tried in order, so EXTENSIONONLY is checked against ARCHICAD support, then AUTOCAD
        /// support, and only then its own.
        /// </summary>
        void InsertObject(Alternative alternative, Dictionary<string, ElreRia.PropertyValueInfo> propvalues,
            string appname, UITab uitab, bool reopenafterinsert)
        {
            if (alternative == null)
            {
                return;
            }

            var sw = GetSupplierWindow(alternative.SupplierGUID);
            if (sw == null)
            {
                return;
            }

            string itemGuid = sw.SelectedItemGUID;
            // Web link to the selected item built from its GUID and passed on as ProdLibLink;
            // ProdLibID carries the same GUID.
            string SolriTiaIDurl = "https://www.library-portal.example/library/nodes/" + sw.SelectedItemGUID;
    
            // Because && binds tighter than ||, this branch is taken for ARCHICAD and Revit always, and
            // for EXTENSIONONLY only when the alternative is insertable as ARCHICAD.
            if (CadSoftware == ProdLib_Common.ConstsAndEnums.CADSoftware.ARCHICAD|| CadSoftware == ProdLib_Common.ConstsAndEnums.CADSoftware.Revit ||
                CadSoftware == ProdLib_Common.ConstsAndEnums.CADSoftware.EXTENSIONONLY && this.IsAlternativeSupportedForInsertion(alternative, ProdLib_Common.ConstsAndEnums.CADSoftware.ARCHICAD, 0))
            {
                // Type name starts as RevitTypeToAdd. A RevitTypeName value acts as a template:
                // the item-name placeholder becomes the original RevitTypeToAdd, and each property
                // placeholder becomes that property's final value. Example: "<%solritia_itemname%>
                // %Width%" with "Door" and Width "900" gives "Door 900".
                string typename = RevitTypeToAdd;
                string nameOfObjectToInserted = typename;
                bool setProperties = true;
                if (propvalues.ContainsKey("RevitTypeName"))
                {
                    typename = propvalues["RevitTypeName"].FinalValue;

                    // The bracketed form is replaced before the bare form; the reverse order would
                    // turn "<%Width%>" into "<900>".
                    typename = typename.Replace("<%solritia_itemname%>", nameOfObjectToInserted);
                    typename = typename.Replace("%solritia_itemname%", nameOfObjectToInserted);

                    foreach (var prop in propvalues.Values)
                    {
                        if (typename.Contains("<%" + prop.PropertyName + "%>"))
                        {
                            typename = typename.Replace("<%" + prop.PropertyName + "%>", prop.FinalValue);
                        }

                        if (typename.Contains("%" + prop.PropertyName + "%"))
                        {
                            typename = typename.Replace("%" + prop.PropertyName + "%", prop.FinalValue);
                        }
                    }

                        setProperties = true;
                }
                StructuralType =  alternative.StructuralType;
                string FullPath = null;
                // FullPath stays null when the alternative has no attachment, the attachment row
                // is missing, or the row has no file GUID.
                if (alternative.AttachmentGUID != null)
                {
                    var y = sw._supplierdataset.Attachments.FindByGUID(alternative.AttachmentGUID);
                    if (y != null && !y.IsFileGUIDNull())
                    {
                        FullPath = ElreRia.Helpers.GetFullFilePathOnDisk(sw._supplierdataset, y.FileGUID);
                    }
                }

                string fullfilename = "";
                if (!string.IsNullOrEmpty(FullPath) && FullPath.Trim() != "")
                {
                    // DLLs and schedulable elements are passed with their stored path. Other files
                    // are copied into the temp folder under their own name, replacing an earlier
                    // copy. Copy errors are ignored, so the temp path is passed on either way.
                    if (System.IO.Path.GetExtension(FullPath) == ".dll"
                        || alternative.AlternativeType == ElreRia.Alternative.AlternativeTypes.SchedulableElement)
                    {
                        fullfilename = FullPath;
                    }
                    else
                    {
                        fullfilename = ProdLib_Common.FileHelpers.PathCombine(Helpers.GetSolriTiaTempFolder(), Path.GetFileName(FullPath));
                        try
                        {
                            if (File.Exists(fullfilename))
                            {
                                File.Delete(fullfilename);
                            }

                            File.Copy(FullPath, fullfilename);
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                }
                    
                    Logger.Logger.Log(sw.SelectedItemGUID, CadSoftware.ToString()+" "+ SoftwareVersion.ToString(), fullfilename, StructuralType, false);
                    InsertInfo = new InsertRequestEventArgs()
                    {
                        FullFilename = fullfilename,
                        AlternativeType = alternative.AlternativeType,
                        TypeName = typename,
                        SupplierGUID = sw.SupplierGUID,
                        ItemGUID = sw.SelectedItemGUID,
                        PropertyValueInfos = propvalues,
                        SetProperties = setProperties,
                        StructuralType = StructuralType,
                        ProdLibID = itemGuid,
                        ProdLibLink = SolriTiaIDurl,
                        ExternalApplicationName = appname,
                        UItab = uitab,
                        ReOpenUIAfterInsert = reopenafterinsert,
                        UpdateModeEnabled = updateEnabled,
                        AttachementName = alternative.Text,
                        Lang = _selectedlocalization
                    };
                    // The window is hidden or closed before the handler runs, and insertRequested
                    // plus the wait cursor are set only when a handler is attached.
                    if (this._reopenUI)
                    {
                        this.Hide();
                    }
                    else
                    {
                        this.Close();
                    }

                    if (this._onInsertRequested != null)
                    {
                        this._onInsertRequested(null, this.InsertInfo);
                        this.Cursor = Cursors.Wait;
                        this.insertRequested = true;
                    }
            }
            else if (CadSoftware == ProdLib_Common.ConstsAndEnums.CADSoftware.AUTOCAD 
                     || CadSoftware == ProdLib_Common.ConstsAndEnums.CADSoftware.BRICSCAD
                     ||  ((CadSoftware == ProdLib_Common.ConstsAndEnums.CADSoftware.RHINO)
                     || (CadSoftware == ProdLib_Common.ConstsAndEnums.CADSoftware.EXTENSIONONLY))
                     && IsAlternativeSupportedForInsertion(alternative, ProdLib_Common.ConstsAndEnums.CADSoftware.AUTOCAD, 0))
            {
                if (alternative != null)
                {
                    // Holds the file that is inserted; the label step may later change its name.
                    string dxffilepath = "";
                    // DWG files are copied to temp. Local files are used where they lie, unless a
                    // label must be stamped into a local DXF, which is then copied to temp. All
                    // other alternatives are generated as a new DXF from the property values.
                    if (alternative.AlternativeType == ElreRia.Alternative.AlternativeTypes.LocalDynamicDWG ||
                        alternative.AlternativeType == Alternative.AlternativeTypes.DWG)
                    {
                        var filepath = alternative.FilePath;
                        dxffilepath =
                            ProdLib_Common.FileHelpers.PathCombine(Helpers.GetSolriTiaTempFolder(), System.IO.Path.GetFileName(filepath));
                        try
                        {
                            if (System.IO.File.Exists(dxffilepath))
                            {
                                System.IO.File.Delete(dxffilepath);
                            }
                            System.IO.File.Copy(filepath, dxffilepath);
                        }
                        catch
                        {

                        }
                    }
                    else if (alternative.AlternativeType ==
                             ElreRia.Alternative.AlternativeTypes.LocalFile)
                    {
                        dxffilepath = alternative.FilePath;
                        // The extension test is case-sensitive, so ".DXF" skips labeling. Labeled
                        // local DXFs are copied first because AddTextToDXF writes into and renames
                        // the file, which would otherwise alter the local original.
                        if (Path.GetExtension(dxffilepath).EndsWith("dxf") && !string.IsNullOrEmpty(alternative.TextInDXF))
                        {
                            string localfilepath = dxffilepath;
                            dxffilepath =
                                ProdLib_Common.FileHelpers.PathCombine(Helpers.GetSolriTiaTempFolder(), System.IO.Path.GetFileName(localfilepath));
                            try
                            {
                                if (System.IO.File.Exists(dxffilepath))
                                {
                                    System.IO.File.Delete(dxffilepath);
                                }
                                System.IO.File.Copy(localfilepath, dxffilepath);
                            }
                            catch
                            {

                            }
                        }
                    }
                    else
                    {
                        // FilePath goes in as the cadfileguid argument; writeDxfFile uses it
                        // directly when such a file exists and otherwise resolves it as a file
                        // GUID.
                        dxffilepath = writeDxfFile(alternative.ItemGUID,
                            propvalues,
                            alternative.FilePath,
                            sw._supplierdataset);
                    }

                    // Ends without raising the event when no file is present, for example when
                    // writeDxfFile returned "" because the target was locked or a copy failed.
                    if (File.Exists(dxffilepath) == false)
                    {
                        return;
                    }
                    
                     Logger.Logger.Log(sw.SelectedItemGUID, CadSoftware.ToString()+ " "+ SoftwareVersion.ToString(), dxffilepath, ProdLib_Common.ConstsAndEnums.StructuralTypes.GENERIC, false);


                     // Name taken from the item row, or from the category row when the GUID names
                     // a category; it stays empty when neither exists.
                     string itemname = "";
                    if (sw._supplierdataset.Items.FindByGUID(alternative.ItemGUID) != null)
                    {
                        itemname = sw._supplierdataset.Items.FindByGUID(alternative.ItemGUID).Name;
                    }
                    else if (sw._supplierdataset.Categories.FindByGUID(alternative.ItemGUID) != null)
                    {
                        itemname = sw._supplierdataset.Categories.FindByGUID(alternative.ItemGUID).Name;
                    }

                    

                    // AddTextToDXF may rename the file and updates dxffilepath through ref, so the
                    // InsertInfo built next carries the final name.
                    if (Path.GetExtension(dxffilepath).EndsWith("dxf"))
                    {
                        AddTextToDXF(ref dxffilepath, sw.SelectedItemGUID, itemname, alternative.TextInDXF,
                            alternative.TextPositionInDXF, propvalues, sw._supplierdataset);
                    }

                    this.InsertInfo = new InsertRequestEventArgs()
                    {
                        FullFilename = dxffilepath,
                        SupplierGUID = sw.SupplierGUID,
                        ItemGUID = sw.SelectedItemGUID,
                        PropertyValueInfos = propvalues,
                        ProdLibID = itemGuid,
                        ProdLibLink = SolriTiaIDurl,
                        ExternalApplicationName = appname,
                        UItab = uitab,
                        ReOpenUIAfterInsert = reopenafterinsert,
                        UpdateModeEnabled = updateEnabled,
                        Lang = _selectedlocalization
                    };
                    // The event is also written to standard output as a JSON tuple of file path,
                    // final property values and the selected item GUID twice; the fixed prefix
                    // separates that line from other console output.
                    this.Hide();

                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    foreach (var v in propvalues)
                    {
                        dic.Add(v.Key, v.Value.FinalValue);
                    }

                    JsonTuple<string, Dictionary<string, string>, string, string> insertEvent =
                        new JsonTuple<string, Dictionary<string, string>, string, string>(dxffilepath, dic, InsertInfo.ItemGUID,
                            itemGuid);
                    Console.WriteLine("external_outputvalue_insertevent=" + JsonHelpers.Serialize(insertEvent));

                    if (this._onInsertRequested != null)
                    {
                        this._onInsertRequested(null, this.InsertInfo);
                    }

                    this.Cursor = Cursors.Wait;
                    // A window running in a modal loop is always closed. Otherwise
                    // reopenafterinsert decides between showing it again and closing it.
                    if (ComponentDispatcher.IsThreadModal)
                    {
                        this.Close();
                    }
                    else if (reopenafterinsert)
                    {
                        this.Show();
                    }
                    else
                    {
                        this.Close();
                    }

                    insertRequested = true;
                }
            }
            else if (CadSoftware == ProdLib_Common.ConstsAndEnums.CADSoftware.SKETCHUP)
            {
                // Empties the SketchUp temp folder, copies the alternative's file into it, and
                // writes a handoff text file. This branch raises no event; it only sets
                // insertRequested.
                if (alternative != null)
                {
                    var temppath = new DirectoryInfo(Helpers.GetSketchupTempFolder());
                    foreach (System.IO.FileInfo file in temppath.GetFiles()) file.Delete();
                    string itemname = "";
                    if (sw._supplierdataset.Items.FindByGUID(alternative.ItemGUID) != null)
                    {
                        itemname = sw._supplierdataset.Items.FindByGUID(alternative.ItemGUID).Name;
                    }
                    else if (sw._supplierdataset.Categories.FindByGUID(alternative.ItemGUID) != null)
                    {
                        itemname = sw._supplierdataset.Categories.FindByGUID(alternative.ItemGUID).Name;
                    }

                    string filepath = alternative.FilePath;
                    string dxffilepath = ProdLib_Common.FileHelpers.PathCombine(temppath.FullName, Path.GetFileName(filepath));
                    try
                    {
                        if (File.Exists(dxffilepath))
                        {
                            File.Delete(dxffilepath);
                        }

                        File.Copy(filepath, dxffilepath);
                    }
                    catch
                    {
                    }

                    this.InsertInfo = new InsertRequestEventArgs()
                    {
                        FullFilename = dxffilepath,
                        SupplierGUID = sw.SupplierGUID,
                        ItemGUID = sw.SelectedItemGUID,
                        PropertyValueInfos = propvalues,
                        ProdLibID = itemGuid,
                        ProdLibLink = SolriTiaIDurl,
                        ExternalApplicationName = appname,
                        UItab = uitab,
                        ReOpenUIAfterInsert = reopenafterinsert,
                        UpdateModeEnabled = updateEnabled,
                        Lang = _selectedlocalization
                    };

                    // The process ID in the name keeps separate running instances from sharing one
                    // handoff file.
                    string tempFilePath = ProdLib_Common.FileHelpers.PathCombine(temppath.FullName, "sketchupinsert_" + Process.GetCurrentProcess().Id + ".txt");
                    List<string> lines = new List<string>();
                    // First line is the copied file path. Each property with a SketchUp name then
                    // adds "name;value;unitGUID", and properties without one are left out.
                    lines.Add(dxffilepath);
                    foreach (var x in propvalues)
                    {
                        string sketchuptextline = "";
                        if (x.Value.SketchUpPropertyName != null && x.Value.SketchUpPropertyName != "")
                        {
                            sketchuptextline += x.Value.SketchUpPropertyName;
                            sketchuptextline += ";";
                            sketchuptextline += x.Value.FinalValue;
                            sketchuptextline += ";";
                            sketchuptextline += x.Value.UnitGUID;
                            lines.Add(sketchuptextline);
                        }
                    }

                    File.WriteAllLines(tempFilePath, lines);

                    // The log records the resolved path of the alternative, not the temp copy.
                    var fullpath = getFilePathFromAlternative(sw._supplierdataset, alternative, false);
                     Logger.Logger.Log(sw.SelectedItemGUID, CadSoftware.ToString()+" "+SoftwareVersion.ToString(), fullpath, ProdLib_Common.ConstsAndEnums.StructuralTypes.GENERIC, false);

                    insertRequested = true;
                }
            }
            else if ((CadSoftware == ProdLib_Common.ConstsAndEnums.CADSoftware.EXTENSIONONLY || 
                     CadSoftware == ProdLib_Common.ConstsAndEnums.CADSoftware.RHINO)
                     && IsAlternativeSupportedForInsertion(alternative, CadSoftware, 0))
            {
                // Native branch for EXTENSIONONLY and RHINO: the alternative's resolved file is
                // passed as-is, and nothing happens when no path resolves.
                string fullpath = getFilePathFromAlternative(sw._supplierdataset, alternative, false);
                if (!string.IsNullOrEmpty(fullpath))
                {
                     Logger.Logger.Log(sw.SelectedItemGUID, CadSoftware.ToString()+" "+SoftwareVersion.ToString(), fullpath, ProdLib_Common.ConstsAndEnums.StructuralTypes.GENERIC, false);

                    this.StructuralType = alternative.StructuralType;

                    this.InsertInfo = new InsertRequestEventArgs()
                    {
                        FullFilename = fullpath,
                        SupplierGUID = sw.SupplierGUID,
                        ItemGUID = sw.SelectedItemGUID,
                        PropertyValueInfos = propvalues,
                        StructuralType = this.StructuralType,
                        ProdLibID = itemGuid,
                        ProdLibLink = SolriTiaIDurl,
                        ExternalApplicationName = appname,
                        UItab = uitab,
                        ReOpenUIAfterInsert = reopenafterinsert,
                        UpdateModeEnabled = updateEnabled,
                        AttachementName = alternative.Text,
                        Lang = _selectedlocalization
                    };
                    // As in the first branch the window is hidden or closed first. After the
                    // handler returns it is shown again or closed per reopenafterinsert, which
                    // happens only when a handler is attached.
                    if (this._reopenUI)
                    {
                        this.Hide();
                    }
                    else
                    {
                        this.Close();
                    }

                    if (this._onInsertRequested != null)
                    {
                        this._onInsertRequested(null, this.InsertInfo);
                        this.Cursor = Cursors.Wait;

                        if (reopenafterinsert)
                        {
                            this.Show();
                        }
                        else
                        {
                            this.Close();
                        }

                        insertRequested = true;
                    }
                }
            }
        }

        private void Border_InsertButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Stamps a label into a DXF and renames the file after it, returning the new path through
        /// dxffilepath. It does nothing when no label text is given. Placeholders for parent
        /// category, properties and item name are filled with localized text.
        /// </summary>
        public static void AddTextToDXF(ref string dxffilepath, string itemguid, string itemname, string textInDXF,
            string textPositionInDXF, Dictionary<string, ElreRia.PropertyValueInfo> propvalues,
            SupplierDataset supplierdataset)
        {
            if (string.IsNullOrEmpty(textInDXF))
            {
                return;
            }

            // Default position is (0,-30). "x;y" is parsed with commas read as decimal points, so
            // "12,5;-40" gives (12.5,-40). A value without ';' throws on the second part, shows a
            // message and keeps the default.
            Point2D TextPosition = new Point2D(0, -30);
            if (!string.IsNullOrEmpty(textPositionInDXF))
            {
                string[] parts = textPositionInDXF.Split(';');
                if (parts.Length > 0)
                {
                    try
                    {
                        TextPosition = new Point2D(
                            double.Parse(parts[0].Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture),
                            double.Parse(parts[1].Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture));
                    }
                    catch (Exception ex)
                    {
                        ProdLib_Common.CommonHelpers.WriteLogLine(ex.Message);
                        MessageBox.Show("Text position in DXF was not in correct format");
                    }
                }
            }

            // The parent-category placeholder is replaced only when the item exists and has a
            // parent category.
            if (textInDXF.Contains("<%parent_category_name%>"))
            {
                var item = supplierdataset.Items.FindByGUID(itemguid);
                if (item != null && !item.IsParentCategoryGUIDNull())
                {
                    var category = supplierdataset.Categories.FindByGUID(item.ParentCategoryGUID);
                    string parentCategoryName = "";
                    if (!category.IsNameNull())
                    {
                        parentCategoryName = category.Name;
                    }

                    parentCategoryName = getLocalizedText(parentCategoryName);

                    textInDXF = textInDXF.Replace("<%parent_category_name%>", getLocalizedText(parentCategoryName));
                }
            }

            foreach (var prop in propvalues.Values)
            {
                // Only the bracketed <%Name%> form is replaced here, with the localized final
                // value; a null final value stays null and removes the placeholder.
                textInDXF = textInDXF.Replace("<%" + prop.PropertyName + "%>", getLocalizedText(prop.FinalValue));
            }


            textInDXF = textInDXF.Replace("<%solritia_itemname%>", getLocalizedText(itemname));



            netDxfHelpers.AddTextToDXFFile(dxffilepath, TextPosition, textInDXF, 16);


            // New name is the old base name with the filled label, in its block-name form,
            // appended. Example: "door.dxf" whose label reduces to "D1" becomes "doorD1.dxf" in
            // the same folder.
            string nameofdxffileonly = Path.GetFileNameWithoutExtension(dxffilepath).Trim();
            string newfilenmae = Path.GetDirectoryName(dxffilepath) + "\\" + nameofdxffileonly +
                                 Helpers.ModifyAutoCADBlockName(textInDXF).Trim() + Path.GetExtension(dxffilepath);
            // An existing file with the target name is removed first because File.Move does not
            // overwrite.
            try
            {
                System.IO.File.Delete(newfilenmae);
                System.IO.File.Move(dxffilepath, newfilenmae);
            }
            catch
            {
                //This is a temp file, we don't rename it
            }

            dxffilepath = newfilenmae;
        }

        /// <summary>
        /// Generates a DXF from a parametric cross-section file and returns its temp path, or ""
        /// when the chosen path stays locked. The final property values, plus the item name under
        /// "__ITEMNAME__", become the size parameters.
        /// </summary>
        public static string writeDxfFile(string itemGuid, Dictionary<string, ElreRia.PropertyValueInfo> propvalues,
            string cadfileguid, SupplierDataset supplierdataset)
        {
            Dictionary<string, object> sizeParameters = new Dictionary<string, object>();
            foreach (var pv in propvalues.Values)
            {
                if (pv.PropertyName != "" && pv.FinalValue != null)
                {
                    sizeParameters.Add(pv.PropertyName, pv.FinalValue);
                }
            }

            var itemrow = supplierdataset.Items.FindByGUID(itemGuid);
            if (itemrow != null)
            {
                sizeParameters.Add("__ITEMNAME__", itemrow.Name);
            }

            string ffn = "";
            // cadfileguid is used directly when it names an existing file, otherwise it is
            // resolved as a file GUID in the dataset.
            if (File.Exists(cadfileguid))
            {
                ffn = cadfileguid;
            }
            else
            {
                ffn = ElreRia.Helpers.GetFullFilePathOnDisk(supplierdataset, cadfileguid);
            }

            FileInfo cadfarch = new FileInfo(ffn);

            string Filename = Path.GetFileNameWithoutExtension(ffn);
            DirectoryInfo di = cadfarch.Directory;

            // Signing is decided from the dataset's first supplier row; the ?. passes null when
            // there is none.
            bool requiresSign = ElreRia.Helpers.SupplierRequiresSigning(supplierdataset.Supplier
                .FirstOrDefault()?.GUID);

            List<Shape2D> shapes = null;
            List<DrawingPrimitiveBase> drawingPrimitives = null;
            string suggestedFileName = "";

            // A reader error is shown but does not stop the export; the shapes and primitives from
            // the reader are still used.
            string errorMessage = ProdLib_Common.CrossSection.ReadShapesAndDrawingPrimitives(Filename, di.FullName,
                sizeParameters, false, false, getLocalizedTranslations(), requiresSign, out shapes, out drawingPrimitives,
                out suggestedFileName);

            if (errorMessage != "")
            {
                MessageBox.Show(errorMessage);
            }

            // A blank suggested name falls back to "_" so the file name is never just ".dxf".
            if (string.IsNullOrWhiteSpace(suggestedFileName))
            {
                suggestedFileName = "_";
            }

            string writePath = ProdLib_Common.FileHelpers.UnescapePath(
                ProdLib_Common.FileHelpers.PathCombine(Helpers.GetSolriTiaTempFolder(), suggestedFileName + ".dxf"));

            {
                // Looks for a free temp name. Names matching one of the item's attachments,
                // compared in lowercase, are skipped, and so are existing files that cannot be
                // deleted. One counter serves both cases, so "profile.dxf" as an attachment gives
                // "profile (1).dxf", and if that is locked, "profile (2).dxf".
                var alldxffilenames = Helpers.GetAllFileNamesOfAttachmentsLowercase(supplierdataset, itemGuid);
                int counter = 0;
                for (;;)
                {
                    if (alldxffilenames.Contains(Path.GetFileName(writePath).ToLower()))
                    {
                        writePath = ProdLib_Common.FileHelpers.UnescapePath(
                            ProdLib_Common.FileHelpers.PathCombine(Helpers.GetSolriTiaTempFolder(), suggestedFileName + " (" + (++counter) + ").dxf"));
                        continue;
                    }

                    try
                    {
                        if (File.Exists(writePath))
                        {
                            File.Delete(writePath);
                        }
                    }
                    catch
                    {
                        writePath = ProdLib_Common.FileHelpers.UnescapePath(
                            ProdLib_Common.FileHelpers.PathCombine(Helpers.GetSolriTiaTempFolder(), suggestedFileName + " (" + (++counter) + ").dxf"));
                        continue;
                    }

                    break;
                }

                // Normally nothing is left to delete after the loop. If deletion still fails, the
                // message lists the locking processes, trimming the last ", ", and the method
                // returns "", which InsertObject treats as no file.
                try
                {
                    if (File.Exists(writePath))
                    {
                        File.Delete(writePath);
                    }
                }
                catch (Exception e)
                {
                    List<Process> processes = FileUtil.WhoIsLocking(writePath);
                    string processes2 = "";
                    foreach (Process process in processes)
                    {
                        processes2 += process.MainModule.FileName + ", ";
                    }

                    if (processes2.Length >0)
                    {
                        processes2 = processes2.Substring(0, processes2.Length - 2);
                    }

                    MessageBox.Show("The file " + writePath + " is locked by another process: " + processes2, "File Access Denied",
                        MessageBoxButton.OK,MessageBoxImage.Stop);
                    return "";
                }

                // Writes only the drawing primitives; the shapes from the reader are not used
                // here.
                netDxfHelpers.ExportDXFFile(writePath, drawingPrimitives);

                return writePath;
            }
        }
    }
}
