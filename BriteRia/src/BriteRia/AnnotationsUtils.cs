using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;

using ElreRia;
using DaldeVo;

using Autodesk.Revit.UI;

using RevitUtilsUI;
using System.IO;

#region Namespace

namespace BriteRia
{
  ///
  /// Handling annotateable supplier ribbon items
  ///
  public class AnnotationsUtils
  {
    /// <summary>
    /// Caches null too, so suppliers without an extension are not looked up again during the
    /// session.
    /// </summary>
    private static Dictionary<string, string> _supplierAnnotateExtensionPaths = new Dictionary<string, string>(); // Cache results of GetAnnotationExtensionPath

    ///
    /// Gets the annotations extension path for a supplier
    ///
    /// The supplier unique identifier.
    ///    Path to annotations extension or null
    public static string GetAnnotationsExtensionPath(string supplierGuid)
    {
      if (string.IsNullOrEmpty(supplierGuid)) return null;

      string supplierPath = null;
      if (_supplierAnnotateExtensionPaths.TryGetValue(supplierGuid, out supplierPath))
      {
        return supplierPath; // Allow to return null, null means that it supplier has not annotate extensions
      }
      // The CAD version string is parsed with the invariant culture so a decimal separator like
      // "." works under any locale.
      var applicationVersion = Convert.ToDecimal(ApplicationClass.CADVersion, CultureInfo.InvariantCulture);

      // Use a CAD extension only in CAD versions equal to or lower than the one its been compiled for.
      var supplierDataSet = InsertEditTools.GetSupplierDataset(supplierGuid);

      // Select only rows with extensions for current CAD software
      var sortedSupplierCADFileGUIDListOfItems = supplierDataSet.CADExtensions.Cast<SupplierDataset.CADExtensionsRow>().Where(row => row.Name == "AnnotateExtensionForRevit").OrderBy(row => row.IsSoftwareVersionNull() ? 0 : row.SoftwareVersion);
      if (sortedSupplierCADFileGUIDListOfItems.Count() > 0)
      {
        decimal currentRowSoftwareVersion = -1;
        string candidateFileGuid = null;

        foreach (var row in sortedSupplierCADFileGUIDListOfItems)
        {
          var softwareVersion = row.IsSoftwareVersionNull() ? 0 : row.SoftwareVersion;
          // Keeps the highest version not above the running one, e.g. rows 2022 and 2024 under
          // 2023 pick 2022; a row without a version is always accepted and, being sorted first, is
          // replaced by any matching versioned row.
          if (softwareVersion == 0 || (softwareVersion <= applicationVersion && softwareVersion > currentRowSoftwareVersion))
          {
            candidateFileGuid = row.FileGUID;
            currentRowSoftwareVersion = softwareVersion;
          }
        }

        // When no row qualifies, the candidate GUID is still null and is passed on as such.
        supplierPath = Helpers.GetFullFilePathOnDisk(supplierDataSet, candidateFileGuid);
      }
      _supplierAnnotateExtensionPaths[supplierGuid] = supplierPath;
      return supplierPath;
    }

    ///
    /// Determines whether element is annotate ready.
    ///
    /// The supplier unique identifier.
    /// The item unique identifier.
    ///    True, if element is annotate ready, false otherwise.
    public static bool IsElementAnnotateReady(string supplierGuid, string itemGuid)
    {
      // The item GUID plays no part; readiness depends only on the supplier having an extension
      // path.
      return !string.IsNullOrEmpty(GetAnnotationsExtensionPath(supplierGuid));
    }

    ///
    /// Creates the annotate button.
    ///
    public static PushButtonCreator CreateAnnotateButton()
    {
      PushButtonCreator annotateButton = new PushButtonCreator("Update\nHatches", typeof(AnnotateCommandClass).FullName)
      {
        LongDescription = "Update hatch patterns of ProdLib elements.",
        CommandAvailabilityClassFullName = typeof(BuildUpCommandClass_Available).FullName,

        ImageRes = UIHelpers.BitmapFromFile(System.IO.Path.Combine(UIHelpers.GenericPicturesDirectory, "annotate_command_16.png")),
        LargeImageRes = UIHelpers.BitmapFromFile(System.IO.Path.Combine(UIHelpers.GenericPicturesDirectory, "annotate_command_32.png"))
      };
      return annotateButton;
    }

    private static MoveItemsToSystemPanel annotateButtonCreator = null;

    ///
    /// Creates annotate command.
    ///
    /// The application.
    /// The annotate button.
    public static void CreateAnnotateCommand(UIControlledApplication app, PushButtonCreator annotateButton)
    {
      // The button is first placed in a temporary tab and panel, since the target built-in panel
      // can only be used after Revit finishes starting.
      annotateButtonCreator = new MoveItemsToSystemPanel(app);
      annotateButtonCreator.CreateTemporaryTab("ProdLib Annotate Tools");
      annotateButtonCreator.CreateTemporaryPanel("Detail");
      annotateButtonCreator.CreateTemporaryButton(annotateButton.CreateButtonData());

      // The move into the built-in panel is deferred until application initialization completes.
      app.ControlledApplication.ApplicationInitialized += InitializeAnnotateCommand;
    }

    ///
    /// Try to load button from Revit UI in runtime
    ///
    /// The sender.
    /// Arguments.
    private static void InitializeAnnotateCommand(object sender, Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs e)
    {
      annotateButtonCreator.MoveItems("Annotate", "detail_shr", true);
    }
  }
}

#endregion
