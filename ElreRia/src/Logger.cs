/*
 * Turns catalogue usage events into semicolon-separated text lines and appends them to a log file
 * for each kind and day. Logger.Log and MaterialInsertsLogger both build their lines through
 * FormatLine, which passes every field through Clean. They then hand the lines to WriteLines,
 * which picks the file, creates the folder and appends under one lock. Plain inserts and
 * placements go to the non-material file, and material inserts with their property values go to
 * the material file. A failure while writing is caught and only recorded through
 * CommonHelpers.WriteLogLine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElreRia;
using SolriTia.LogRequestModels;
using static ProdLib_Common.ConstsAndEnums;

namespace SolriTia.Logger
{
    /// <summary>
    /// Appends usage lines (GUID;Extension;StructType;CadPlatform;LogType[;Extra]) to the log files
    /// in Helpers.GetLogFolder(), which SolriTia.Statistics uploads and then deletes.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Serialises appends from threads of this process, so lines from concurrent calls are not
        /// written to a file at the same time.
        /// </summary>
        private static readonly object _fileLock = new object();

        /// <summary>
        /// placedInModel is true when the CAD program reports the item placed in its document (copy,
        /// paste, added elements), false when the catalogue opens, drags or inserts it.
        /// </summary>
        public static void Log(string itemGUID, string cadInfo, string filePath, StructuralTypes structuralType, bool placedInModel = false)
        {
            Log(new List<string> { itemGUID }, cadInfo, filePath, structuralType, placedInModel);
        }

        public static void Log(List<string> itemGUIDs, string cadInfo, string filePath, StructuralTypes structuralType, bool placedInModel = false)
        {
            LogData.LogTypes type = placedInModel ? LogData.LogTypes.Placed : LogData.LogTypes.Insert;
            // A null or empty path gives an empty extension; otherwise the dot is kept, so
            // "door.dwg" gives ".dwg".
            string extension = string.IsNullOrEmpty(filePath) ? "" : Path.GetExtension(filePath);
            // Null or empty GUIDs are dropped. The lines are built lazily and only enumerated
            // inside WriteLines' try block, and an empty result writes nothing.
            WriteLines(false, itemGUIDs.Where(guid => !string.IsNullOrEmpty(guid)).Select(guid => FormatLine(guid, extension, structuralType.ToString(), cadInfo, type, null)));
        }

        internal static string FormatLine(string guid, string extension, string structType, string cadPlatform, LogData.LogTypes type, string extra)
        {
            // Fields are joined in a fixed order, so a line reads like "g1;.dwg;S;C;Insert".
            string line = string.Join(";", new[] { guid, extension, structType, cadPlatform, type.ToString() }.Select(Clean));
            // A null extra adds no field, while an empty one still adds a trailing separator
            // ("...;Insert;").
            if (extra != null)
            {
                line += ";" + Clean(extra);
            }
            return line;
        }

        // A field may hold neither the separator nor a line break.
        private static string Clean(string field)
        {
            // Null becomes empty, a semicolon becomes a comma and CR or LF becomes a space, so
            // "a;b\r\nc" becomes "a,b  c".
            return (field ?? "").Replace(";", ",").Replace("\r", " ").Replace("\n", " ");
        }

        internal static void WriteLines(bool materials, IEnumerable<string> lines)
        {
            try
            {
                // Materialised once so that the count check and the write see the same lines.
                List<string> lineList = lines.ToList();
                if (lineList.Count == 0)
                {
                    return;
                }
                string folder = Helpers.GetLogFolder();
                Directory.CreateDirectory(folder);
                // The base name from GetLogFileNameBase(materials) is followed by the local date
                // as eight digits (yyyyMMdd), so lines logged after midnight start a new file.
                string file = Path.Combine(folder, Helpers.GetLogFileNameBase(materials) + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
                lock (_fileLock)
                {
                    // AppendAllLines creates the file when it is missing and ends each line with a
                    // newline.
                    File.AppendAllLines(file, lineList);
                }
            }
            catch (Exception ex)
            {
                ProdLib_Common.CommonHelpers.WriteLogLine("Logger: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Logs the inserts of a catalogue item with the property values chosen for it.
    /// </summary>
    public static class MaterialInsertsLogger
    {
        /// <summary>
        /// Writes at most one material line per call, and only for the three insert or drag actions
        /// on alternatives. A null action, another action or an empty item GUID writes nothing.
        /// </summary>
        public static void LogMaterialInserts(string cadInfo, string supplierGUID, string itemGUID, ActionInformation actionInformation, List<List<PropertyValueInfo>> propertyValuesWithInfos)
        {
            if (actionInformation == null || string.IsNullOrEmpty(itemGUID))
            {
                return;
            }
            if (actionInformation.Action != ActionInformation.Actions.InsertAlternative
                && actionInformation.Action != ActionInformation.Actions.InsertAlternativePropertyValues
                && actionInformation.Action != ActionInformation.Actions.dragAlternative)
            {
                return;
            }
            Alternative alternative = actionInformation.Alternative;
            // A null alternative leaves both the extension and the structural type empty.
            string extension = alternative == null || string.IsNullOrEmpty(alternative.FilePath) ? "" : Path.GetExtension(alternative.FilePath);
            string structType = alternative == null ? "" : alternative.StructuralType.ToString();
            // Null lists, null entries and hidden properties are skipped; the rest become
            // PropertyGUID=FinalValue pairs across all lists.
            IEnumerable<string> values = propertyValuesWithInfos == null
                ? Enumerable.Empty<string>()
                : propertyValuesWithInfos.Where(list => list != null).SelectMany(list => list).Where(pv => pv != null && !pv.HideProperty).Select(pv => pv.PropertyGUID + "=" + pv.FinalValue);
            // Gives "s1|p1=10,p2=20" for supplier s1 with two properties. Clean later turns any
            // semicolon in it into a comma.
            string extra = supplierGUID + "|" + string.Join(",", values);
            Logger.WriteLines(true, new[] { Logger.FormatLine(itemGUID, extension, structType, cadInfo, LogData.LogTypes.Material, extra) });
        }
    }
}
