using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ProdLib_Common
{
    /// <summary>
    /// Runs a .dmd drawing script (Python) in the FreeCAD that ships beside the program
    /// ("FreeCAD 0.16\bin\FreeCADCmd.exe") and finds what it wrote into the public DMD folder:
    /// for a script "name", the drawings "name_&lt;label&gt;.dxf" (with an optional
    /// "name_&lt;label&gt;_THUMBNAIL.dxf" preview), the other exports "name_&lt;label&gt;.&lt;ext&gt;",
    /// "name.params" (the "property=value" lines the drawings were made from) and "name.outputs"
    /// (the "property=value" values the script computed). Paths use "/".
    /// </summary>
    public static class FreeCADHelper
    {
        /// <summary>
        /// The last FreeCAD run, null before the first one.
        /// </summary>
        public static Process process;

        public static string DxfFolder
        {
            get { return fixPath(CommonHelpers.GetDataFolderPath(CommonHelpers.EDataFolder.PublicDMDFolder)).TrimEnd('/'); }
        }

        public static string FreeCADFolder
        {
            get { return fixPath(FileHelpers.PathCombine(CommonHelpers.GetExecutingAssemblyFolder(), "FreeCAD 0.16")); }
        }

        /// <summary>
        /// Turns every "\" into "/", which FreeCAD, the browser and Windows all take.
        /// </summary>
        public static string fixPath(string path)
        {
            return path.Replace("\\", "/");
        }

        public static string getParamFilePath(string filepath)
        {
            return DxfFolder + "/" + Path.GetFileNameWithoutExtension(filepath) + ".params";
        }

        /// <summary>
        /// The "property=value" lines of the drawings made last, or null when none were made.
        /// </summary>
        public static List<string> getCurrentDxfProperties(string filepath)
        {
            string paramfile = getParamFilePath(filepath);
            return File.Exists(paramfile) ? File.ReadAllLines(paramfile).Where(l => l != "").ToList() : null;
        }

        /// <summary>
        /// The "property=value" values the last run computed; empty when there are none.
        /// </summary>
        public static List<string> getCurrentDxfOutputs(string filepath)
        {
            string outputfile = DxfFolder + "/" + Path.GetFileNameWithoutExtension(filepath) + ".outputs";
            return File.Exists(outputfile) ? File.ReadAllLines(outputfile).Where(l => l != "").ToList() : new List<string>();
        }

        public static List<string> getDxfFilePaths(string filepath)
        {
            return getOutputFiles(filepath).Where(f => f.ToLowerInvariant().EndsWith(".dxf") && !f.ToLowerInvariant().EndsWith("_thumbnail.dxf")).ToList();
        }

        public static List<string> getExportFilePaths(string filepath)
        {
            return getOutputFiles(filepath).Where(f => !f.ToLowerInvariant().EndsWith(".dxf")).ToList();
        }

        private static List<string> getOutputFiles(string filepath)
        {
            if (!Directory.Exists(DxfFolder))
            {
                return new List<string>();
            }
            return Directory.GetFiles(DxfFolder, Path.GetFileNameWithoutExtension(filepath) + "_*").Select(fixPath).OrderBy(f => f).ToList();
        }

        /// <summary>
        /// FreeCAD runs only .py files: the .dmd is copied as "name.py" into the DMD folder, where
        /// the script writes its files.
        /// </summary>
        public static string getPythonFileName(string filepath)
        {
            Directory.CreateDirectory(DxfFolder);
            string pyfile = DxfFolder + "/" + Path.GetFileNameWithoutExtension(filepath) + ".py";
            File.Copy(filepath, pyfile, true);
            return pyfile;
        }

        /// <summary>
        /// One quoted command-line argument per "property=value" entry.
        /// </summary>
        public static string getPythonParamsFromStringList(List<string> parameters)
        {
            return string.Join(" ", parameters.Select(p => "\"" + p.Replace("\"", "'") + "\""));
        }

        /// <summary>
        /// Starts FreeCAD on the script with the parameters, in workingFolder ("" for the DMD
        /// folder), without waiting; process tells when it has finished.
        /// </summary>
        public static void runPY(string pyfile, string parameters, string workingFolder)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(FileHelpers.PathCombine(FreeCADFolder, "bin/FreeCADCmd.exe"), "\"" + pyfile + "\" " + parameters);
            startInfo.WorkingDirectory = workingFolder == "" ? DxfFolder : workingFolder;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            process = Process.Start(startInfo);
        }

        /// <summary>
        /// The page that shows an .obj model in the browser; "NAMENAMENAME" stands for the
        /// model's name.
        /// </summary>
        public static string getWebGLGeneratorFile()
        {
            return FreeCADFolder + "/WebGLGenerator.html";
        }
    }
}
