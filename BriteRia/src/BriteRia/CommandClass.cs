/*
 * Sets up Revit's in-session IFC export settings, optionally pointing them at a user-defined
 * property set file, then queues Revit's built-in IFC export command. A separate external command
 * class hands its execution to an inherited implementation.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.IO;
using ElreRia;
using SolriTia.IPCCommon;
using System;
using BIM.IFC.Export.UI;


namespace BriteRia
{
    internal class IFCExportUIOverrideWrapper
    {
        public static bool DoIFCExport(UIApplication app, string psetsFilePath)
        {
            try
            {
                Document doc = app.ActiveUIDocument.Document;

               IFCExportConfiguration ifconfig = IFCExportConfiguration.GetInSession();
                // If the file is missing, the session configuration is not changed here.
                if (File.Exists(psetsFilePath))
                {
                    ifconfig.ExportUserDefinedPsets = true;
                    ifconfig.ExportUserDefinedPsetsFileName =  psetsFilePath;
                }
               
                RevitCommandId placeMleaderTag1 = RevitCommandId.LookupCommandId("ID_EXPORT_IFC");
                // PostCommand only queues the command to run after the current API call returns.
                // If it cannot be posted, nothing runs, but the method still returns true.
                if (placeMleaderTag1 != null && app.CanPostCommand(placeMleaderTag1))
                {
                    app.PostCommand(placeMleaderTag1);
                }
            }
            catch (Exception)
            {
                // Any exception, such as one from a null active document, yields false.
                return false;
            }
            return true;
        }
    }


    [TransactionAttribute(TransactionMode.Manual)]
    [RegenerationAttribute(RegenerationOption.Manual)]
    public class CommandClass : AbstractCommandClassForSupplier
    {

        /// <summary>
        /// Passes message by reference, so a value set by ExecuteImpl reaches Revit.
        /// </summary>
        public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return ExecuteImpl(commandData, ref message, elements);
        }
    }
}
