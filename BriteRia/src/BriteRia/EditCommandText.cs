/*
 * Decides when the modify command is enabled and registers its ribbon button.
 * EditCommandClass_Available enables it only when every selected element resolves through
 * GetItemAndSupplierGuidsFromElement, is editable, and shares one item GUID and one supplier GUID;
 * any exception disables it. EditUtils.CreateEditCommand builds the button in a temporary tab,
 * either as a plain button or as a split button with an extra online entry, depending on
 * EnableNewRevitFeatures. In both cases it hooks ApplicationInitialized so the items are moved
 * once Revit finishes starting.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using DaldeVo;
using ProdLibExtensibleStorage;
using RevitUtilsUI;
using System.IO;

namespace BriteRia
{
    /// <summary>
    /// Revit calls this to enable or grey out the modify button as the selection changes.
    /// </summary>
    internal class EditCommandClass_Available : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication uiApp, CategorySet catSet)
        {
            try
            {
                // check single item selected
                ICollection<ElementId> selectedElementsIds = uiApp.ActiveUIDocument.Selection.GetElementIds();
                // An empty or missing selection disables the command.
                if (selectedElementsIds == null || selectedElementsIds.Count == 0)
                    return false;

                string editedElementItemGuid = null;
                string editedElementSupplierGuid = null;
                // A single schema object is reused for all elements through ref, so each call
                // loads the next element's data into the same instance.
                SchemaDbObject? dbObject = null;
                foreach (ElementId elemId in selectedElementsIds)
                {
                    Element editedElement = uiApp.ActiveUIDocument.Document.GetElement(elemId);
                    // An id that no longer resolves to an element disables the command.
                    // isSupplierInstalled is not checked here, so an element whose supplier is
                    // missing still enables the button, and Execute then shows the install
                    // message.
                    if (editedElement == null)
                        return false;

                    // check if it is revit object or PL object
                    if (!EditCommandClass.GetItemAndSupplierGuidsFromElement(editedElement, out string itemGUID, out string supplierGUID, out bool isEditable, ref dbObject, out bool isSupplierInstalled))
                        return false;

                    // check if the element is editable
                    if (!isEditable)
                        return false;

                    // check if selected elements have the same itemGUID
                    if (editedElementItemGuid == null)
                        editedElementItemGuid = itemGUID;
                    else if (editedElementItemGuid != itemGUID)
                        return false;

                    // check if selected element have the same supplier's GUID
                    if (editedElementSupplierGuid == null)
                        editedElementSupplierGuid = supplierGUID;
                    else if (editedElementSupplierGuid != supplierGUID)
                        return false;
                }
            }
            catch (Exception)
            {
                // Any exception, such as having no active document, disables the command instead
                // of propagating to Revit.
                return false;
            }

            return true;
        }
    }

    public class EditUtils
    {
        /// <summary>
        /// Static so that InitializeEditCommand, which runs later from an event, can reach the same
        /// creator.
        /// </summary>
        private static MoveItemsToSystemPanel editButtonCreator;

        public static void CreateEditCommand(UIControlledApplication app, ContextualHelp LMcontextHelp)
        {
            // The label is shorter under the new features because the button then sits inside a
            // panel already named "ProdLib".
            PushButtonCreator editButtonInfo = new(ApplicationClass.EnableNewRevitFeatures ? "Modify" : "ProdLib\nModify",
                                                             typeof(EditCommandClass).FullName);
            editButtonInfo.ToolTipDescription = "Modify element.";
            editButtonInfo.LongDescription = "Modify Element created with ProdLib.";
            // Revit finds the availability class by its full type name, so renaming it must keep
            // this reference in step.
            editButtonInfo.CommandAvailabilityClassFullName = typeof(EditCommandClass_Available).FullName;
            editButtonInfo.ImageRes = UIHelpers.BitmapFromFile(Path.Combine(UIHelpers.GenericPicturesDirectory, "edit_command_16.png"));
            editButtonInfo.LargeImageRes = UIHelpers.BitmapFromFile(Path.Combine(UIHelpers.GenericPicturesDirectory, "edit_command_32.png"));

            editButtonCreator = new(app);
            editButtonCreator.CreateTemporaryTab("ProdLib Modify Tools");

            if (!ApplicationClass.EnableNewRevitFeatures)
            {
                editButtonCreator.CreateTemporaryPanel(null);
                PushButtonData editButtonData = editButtonInfo.CreateButtonData();
                editButtonData.LargeImage = UIHelpers.ImageSourceFromFile(Path.Combine(UIHelpers.GenericPicturesDirectory, "prodlib_icon_gears_32.png"));
                editButtonCreator.CreateTemporaryButton(editButtonData);
                // The move is deferred to ApplicationInitialized; both branches subscribe the same
                // handler.
                app.ControlledApplication.ApplicationInitialized += InitializeEditCommand;
            }
            else
            {
                editButtonCreator.CreateTemporaryPanel("ProdLib");
                PushButtonData prodlibButtonData = editButtonInfo.CreateButtonData();
                prodlibButtonData.LargeImage = UIHelpers.ImageSourceFromFile(Path.Combine(UIHelpers.GenericPicturesDirectory, "prodlib_icon_gears_32.png"));

                string assemblyFile = ApplicationClass.AssemblyFile;
                // The online entry runs WebLibCommandClass from this same assembly file.
                PushButtonData onlineButtonData = new("ProdLib_Online_Modify", "Online Modify", assemblyFile, typeof(WebLibCommandClass).FullName)
                {
                    LargeImage = UIHelpers.ImageSourceFromFile(Path.Combine(UIHelpers.GenericPicturesDirectory, "prodlib_online_search.png")),
                    ToolTip = "Modify element online.",
                    LongDescription = "Modify Element with Online Search."
                };

                // create split button
                SplitButtonData splitData = new("ProdLib_Modify_Split", "ProdLib");
                // The online entry is added to the split button before the regular modify entry.
                SplitButton splitButton = editButtonCreator.CreateTemporarySplitButton(splitData);
                splitButton.AddPushButton(onlineButtonData);
                splitButton.AddPushButton(prodlibButtonData);

                app.ControlledApplication.ApplicationInitialized += InitializeEditCommand;
            }
        }

        /// <summary>
        /// Passes true as the last argument only when the new features are disabled, matching the
        /// single-button layout built above.
        /// </summary>
        private static void InitializeEditCommand(object sender, Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs e)
        {
            // move edit button
            editButtonCreator.MoveItems("Modify", "modify_shr", !ApplicationClass.EnableNewRevitFeatures);
        }
    }
}
