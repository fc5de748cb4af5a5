/*
 * Checks which files FreeCADHelper ties to a .dmd script. The test points the DMD data folder at a
 * fresh temp folder and places the script in a supplier subfolder. Before a run, the stored
 * properties are null and every output list is empty. It then writes the files a run leaves in the
 * data folder's root and checks that the .params and .outputs lines come back. It also checks that
 * same-named .dxf drawings are kept apart from their THUMBNAIL previews and from other exports.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProdLib_Common;
using Xunit;

// What the catalogue lists for a .dmd attachment (MainWindow.Attachments DetermineDMDAlternatives):
// before FreeCAD has run there are no stored properties, so it regenerates; after, the drawings,
// their previews and the other exports are told apart.
public class FreeCADHelperTests
{
    [Fact]
    public void DmdOutputs_BeforeAndAfterARun()
    {
        // A new GUID per run keeps the files of concurrent or leftover runs apart.
        string dmdFolder = Path.Combine(Path.GetTempPath(), "ProdLibDmdTest_" + System.Guid.NewGuid().ToString("N"));
        string supplierFolder = Directory.CreateDirectory(Path.Combine(dmdFolder, "supplier")).FullName;
        // The .py, .params, .outputs and exports are all expected in this folder's root, not in
        // the supplier subfolder that holds the .dmd.
        CommonHelpers.ForceDataFolderPath(dmdFolder, CommonHelpers.EDataFolder.DF_DMD);
        string dmd = Path.Combine(supplierFolder, "door.dmd");
        File.WriteAllText(dmd, "# drawing script");

        Assert.Null(FreeCADHelper.getCurrentDxfProperties(dmd));
        Assert.Empty(FreeCADHelper.getCurrentDxfOutputs(dmd));
        Assert.Empty(FreeCADHelper.getDxfFilePaths(dmd));

        // The expected path goes through fixPath as well, so both sides are compared in the same
        // form. The File.Exists check shows that the call also creates the script file.
        string py = FreeCADHelper.getPythonFileName(dmd);
        Assert.Equal(FreeCADHelper.fixPath(Path.Combine(dmdFolder, "door.py")), py);
        Assert.True(File.Exists(py));
        // Each parameter is wrapped in double quotes and the parameters are joined by single
        // spaces.
        Assert.Equal("\"Width=900\" \"prodlib_localization=de\"", FreeCADHelper.getPythonParamsFromStringList(new List<string> { "Width=900", "prodlib_localization=de" }));

        // What the script leaves behind.
        foreach (string f in new[] { "door_front.dxf", "door_front_THUMBNAIL.dxf", "door_side.dxf", "door_3d.step", "window_front.dxf" })
        {
            // Only the names matter. window_front.dxf belongs to another script and the THUMBNAIL
            // file is a preview, so neither may turn up as a drawing of door.
            File.WriteAllText(Path.Combine(dmdFolder, f), "");
        }
        File.WriteAllLines(Path.Combine(dmdFolder, "door.params"), new[] { "Width=900", "Height=2100" });
        File.WriteAllLines(Path.Combine(dmdFolder, "door.outputs"), new[] { "Weight=41" });

        Assert.Equal(new[] { "Width=900", "Height=2100" }, FreeCADHelper.getCurrentDxfProperties(dmd));
        Assert.Equal(new[] { "Weight=41" }, FreeCADHelper.getCurrentDxfOutputs(dmd));
        // The returned paths use '/' separators, so splitting on '/' yields the bare names.
        Assert.Equal(new[] { "door_front.dxf", "door_side.dxf" }, FreeCADHelper.getDxfFilePaths(dmd).Select(p => p.Split('/').Last()));
        Assert.Equal(new[] { "door_3d.step" }, FreeCADHelper.getExportFilePaths(dmd).Select(p => p.Split('/').Last()));
        Directory.Delete(dmdFolder, true);
    }
}
