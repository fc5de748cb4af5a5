using ElreRia;
using System;
using System.IO;


namespace BriteRia
{
#if false // the full IFCExportUIOverrideWrapper is built from CommandClass.cs
    class IFCExportUIOverrideWrapper
    {
    }
#endif

	class IFCExportUIWrapper
	{
		/// <summary>
		/// Returns true when the export was started or simply could not be posted; false only when
		/// an exception occurred.
		/// </summary>
		public static bool DoIFCExport(Autodesk.Revit.UI.UIApplication app, string psetsFilePath)
		{
			try
			{
				Autodesk.Revit.DB.Document doc = app.ActiveUIDocument.Document;
				BIM.IFC.Export.UI.IFCExportConfiguration configuration = BIM.IFC.Export.UI.IFCExportConfiguration.GetInSession();

				// User-defined property sets are enabled only when the file exists; otherwise the
				// session configuration is left unchanged.
				if (File.Exists(psetsFilePath))
				{
					configuration.ExportUserDefinedPsets = true;
					configuration.ExportUserDefinedPsetsFileName = psetsFilePath;
				}

				Autodesk.Revit.UI.RevitCommandId ifcCommand = Autodesk.Revit.UI.RevitCommandId.LookupCommandId("ID_EXPORT_IFC");
				if (ifcCommand != null && app.CanPostCommand(ifcCommand))
				{
					// PostCommand runs the export after the current API call returns, not inside
					// it.
					app.PostCommand(ifcCommand);
				}
			}
			catch (Exception)
			{
                return false;
			}

			return true;
		}
	} 
}
