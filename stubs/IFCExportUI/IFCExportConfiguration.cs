// Stand-in for the Revit IFC exporter's UI (IFCExportUI.dll, BIM.IFC.Export.UI): the export configuration of the running session.
namespace BIM.IFC.Export.UI
{
    public class IFCExportConfiguration
    {
        static IFCExportConfiguration _inSession;

        /// <summary>The configuration that the export dialog opens with; one for the session.</summary>
        public static IFCExportConfiguration GetInSession()
        {
            if (_inSession == null)
                _inSession = new IFCExportConfiguration();
            return _inSession;
        }

        public bool ExportUserDefinedPsets { get; set; }
        public string ExportUserDefinedPsetsFileName { get; set; } = "";
    }
}
