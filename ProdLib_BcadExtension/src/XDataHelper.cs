using Teigha.DatabaseServices;

namespace ProdLib_BcadExtension
{
    /// <summary>
    /// The ProdLib XData on an inserted block reference: supplier GUID, item GUID and the item's file,
    /// under the registered application name PRODLIB.
    /// </summary>
    public static class XDataHelper
    {
        public const string AppName = "PRODLIB";

        public static void SetXData(ObjectId id, string supplierGuid, string itemGuid, string filePath)
        {
            Database db = id.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // XData can only be set for an application registered in the drawing.
                RegAppTable regAppTable = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForRead);
                if (!regAppTable.Has(AppName))
                {
                    regAppTable.UpgradeOpen();
                    RegAppTableRecord regApp = new RegAppTableRecord { Name = AppName };
                    regAppTable.Add(regApp);
                    tr.AddNewlyCreatedDBObject(regApp, true);
                }

                DBObject obj = tr.GetObject(id, OpenMode.ForWrite);
                obj.XData = new ResultBuffer(
                    new TypedValue((int)DxfCode.ExtendedDataRegAppName, AppName),
                    new TypedValue((int)DxfCode.ExtendedDataAsciiString, supplierGuid ?? ""),
                    new TypedValue((int)DxfCode.ExtendedDataAsciiString, itemGuid ?? ""),
                    new TypedValue((int)DxfCode.ExtendedDataAsciiString, filePath ?? ""));
                tr.Commit();
            }
        }

        /// <summary>False when the object carries no ProdLib XData.</summary>
        public static bool GetXData(DBObject obj, out string supplierGuid, out string itemGuid, out string filePath)
        {
            supplierGuid = null;
            itemGuid = null;
            filePath = null;

            ResultBuffer rb = obj.GetXDataForApplication(AppName);
            if (rb == null)
                return false;

            TypedValue[] values = rb.AsArray();
            if (values.Length < 4)
                return false;

            supplierGuid = values[1].Value as string;
            itemGuid = values[2].Value as string;
            filePath = values[3].Value as string;
            return true;
        }
    }
}
