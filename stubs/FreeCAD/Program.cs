// Stand-in for FreeCAD's command-line program FreeCADCmd.exe, which runs a .dmd drawing script (Python) in FreeCAD.
using System;
using System.IO;
using System.Linq;

namespace FreeCADStandIn
{
    static class Program
    {
        /// <summary>
        /// FreeCADCmd "&lt;folder&gt;/&lt;name&gt;.py" "property=value" ... Real FreeCAD runs the
        /// script, which writes its drawings and "&lt;name&gt;.params" beside it. No Python runs
        /// here: only "&lt;name&gt;.params" is written, with the drawing's own parameters, which
        /// the catalogue sends before "prodlib_localization=".
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: FreeCADCmd <script.py> [property=value ...]");
                return 1;
            }
            File.WriteAllLines(Path.ChangeExtension(args[0], ".params"), args.Skip(1).TakeWhile(a => !a.StartsWith("prodlib_localization=")));
            Console.WriteLine("FreeCAD stand-in: " + args[0] + " not run; its parameters are recorded.");
            return 0;
        }
    }
}
