/*
 * Revit command that focuses the ProdLib Manager window when a process of that name is already
 * running, and otherwise starts its executable from a ProdLib.Application folder beside this
 * assembly or one directory above it. Execute reports success either way; a missing executable
 * only shows an error box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ElreRia;
using ProdLib_Common;

namespace BriteRia
{
	[Transaction(TransactionMode.Manual)]
	[Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
	public class LibraryManagerCommandClass : IExternalCommand
	{
		[DllImport("user32.dll")]
		private static extern bool SetForegroundWindow(IntPtr hWnd);

		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			OpenLibraryManager();
			return Result.Succeeded;
		}

		private void OpenLibraryManager()
		{
			// If several processes match, only the first one's main window is brought forward.
			var provisionWzds = Process.GetProcessesByName("ProdLib Manager");
			if (provisionWzds.Length > 0)
			{
				SetForegroundWindow(provisionWzds[0].MainWindowHandle);
			}
			else
			{
				var dir = AssemblyDirectory;
				var pathPlManager = FileHelpers.PathCombine(dir, "ProdLib.Application\\ProdLib Manager.exe");
				if (!File.Exists(pathPlManager))
				{
					// Second try one level up: an assembly in ...\Addin\Bin leads to
					// ...\Addin\ProdLib.Application\ProdLib Manager.exe.
					dir = Directory.GetParent(dir)?.FullName;
					if (dir != null) pathPlManager = FileHelpers.PathCombine(dir, "ProdLib.Application\\ProdLib Manager.exe");
				}
				if (File.Exists(pathPlManager))
				{
					var procPlManager = new Process { StartInfo = { FileName = pathPlManager, 
                        WorkingDirectory = FileHelpers.PathCombine(dir, "ProdLib.Application") } };
					procPlManager.Start();
				}
				else
					MessageBox.Show("Could not find " + pathPlManager, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Gets the directory of the assembly that contains this class.
		/// </summary>
		public static string AssemblyDirectory
		{
			get
			{
				// CodeBase is a file URI, so LocalPath turns it into a filesystem path first.
				return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
			}
		}
	}
}
