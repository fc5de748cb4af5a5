using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.Runtime;

namespace BcadExample
{
    /// <summary>
    /// BricsCAD's part, on the stand-in: loads the plug-in, finds its ExtensionApplication, calls
    /// Initialize, runs each [CommandMethod] command (and the command lines they send), calls Terminate.
    /// Usage: mono BcadExample.exe [plug-in.dll] [supplier GUID]
    /// </summary>
    static class Program
    {
        static readonly Dictionary<string, MethodInfo> _commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        static int Main(string[] args)
        {
            string dll = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProdLib_BcadExtension.dll");
            string supplierGuid = args.Length > 1 ? args[1] : "";
            // WPF does not run under Mono: the plug-in's methods that merely name WPF types get the stand-in in stubs/WPF.
            string wpf = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "stubs", "WPF", "bin");
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string file = Path.Combine(wpf, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };

            Console.WriteLine("NETLOAD " + dll);
            Assembly plugin = Assembly.LoadFrom(Path.GetFullPath(dll));

            var attr = plugin.GetCustomAttribute<ExtensionApplicationAttribute>();
            if (attr == null) { Console.WriteLine("no ExtensionApplication attribute"); return 1; }
            Console.WriteLine("ExtensionApplication: " + attr.Type.FullName);
            var app = (IExtensionApplication)Activator.CreateInstance(attr.Type);
            _instances[attr.Type] = app;

            Type[] types;
            try { types = plugin.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
            foreach (var type in types)
                foreach (var m in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
                {
                    CommandMethodAttribute cm = null;
                    // A method whose signature names a type that cannot load here is no command.
                    try { cm = m.GetCustomAttribute<CommandMethodAttribute>(); } catch (System.Exception) { }
                    if (cm != null) _commands[cm.GlobalName] = m;
                }
            Console.WriteLine("Commands: " + string.Join(", ", _commands.Keys));

            Run("Initialize", () => app.Initialize());
            Application.RaiseIdle();

            Document doc = Application.DocumentManager.MdiActiveDocument;
            foreach (var name in _commands.Keys.ToList())
            {
                // Answers to the command's prompts: the supplier for PRODLIB_SHOWUI.
                doc.Editor.Input.Enqueue(name + " " + (name == "PRODLIB_SHOWUI" ? supplierGuid + " " : ""));
                RunCommandLine(doc);
                Application.RaiseIdle();
            }

            Run("Terminate", () => app.Terminate());
            Report(doc);
            // Pipe threads of a catalogue that never answered must not keep the host alive.
            Environment.Exit(0);
            return 0;
        }

        /// <summary>What the plug-in left in the host: ribbon, menu, palette, the drawing's blocks.</summary>
        static void Report(Document doc)
        {
            var tab = Bricscad.Windows.ComponentManager.Ribbon?.FindTab("ProdLib");
            Console.WriteLine("Ribbon tab ProdLib: " + (tab == null ? "none" : string.Join(" | ", tab.Panels.Select(p =>
                p.Source.Title + ": " + string.Join(", ", p.Source.Items.OfType<Bricscad.Windows.RibbonButton>().Select(b => b.Text.Replace("\n", " ")))))));
            foreach (BricscadApp.AcadMenuGroup g in ((BricscadApp.AcadApplication)Application.AcadApplication).MenuGroups)
                foreach (BricscadApp.AcadPopupMenu m in g.Menus)
                    Console.WriteLine("Menu " + g.Name + ": " + string.Join(", ", m.Cast<BricscadApp.AcadPopupMenuItem>().Select(i => i.Label == "" ? "--" : i.Label.Replace("\n", " ") + " -> " + i.Macro.Trim())));
            var bt = (Teigha.DatabaseServices.BlockTable)doc.Database.BlockTableId.GetObject(Teigha.DatabaseServices.OpenMode.ForRead);
            Console.WriteLine("Blocks in " + doc.Name + ": " + bt.Count());
            Console.WriteLine("Alerts: " + string.Join(" / ", Application.Alerts));
        }

        /// <summary>Reads command names from the command line and runs them while input is left.</summary>
        static void RunCommandLine(Document doc)
        {
            while (doc.Editor.Input.Count > 0)
            {
                string name = doc.Editor.GetString(new PromptStringOptions("\nCommand: ")).StringResult;
                if (!_commands.TryGetValue(name.TrimStart('.', '_'), out var method))
                {
                    Console.WriteLine("  (" + name + " is not a plug-in command: the host's own, not run here)");
                    doc.Editor.Input.Clear();
                    continue;
                }
                object target = null;
                if (!method.IsStatic && !_instances.TryGetValue(method.DeclaringType, out target))
                    _instances[method.DeclaringType] = target = Activator.CreateInstance(method.DeclaringType);
                doc.CommandInProgress = name;
                Run(name, () => method.Invoke(target, null));
                doc.CommandInProgress = "";
            }
        }

        /// <summary>Runs one step; a step that waits on the catalogue (a WPF program, which Mono cannot show) is left after 30 s.</summary>
        static void Run(string what, Action action)
        {
            string result = null;
            var worker = new System.Threading.Thread(() =>
            {
                try
                {
                    action();
                    result = "done";
                }
                catch (System.Exception ex)
                {
                    var inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                    result = "stopped, " + inner.GetType().Name + ": " + inner.Message.Split('\n')[0];
                }
            }) { IsBackground = true };
            worker.Start();
            if (!worker.Join(TimeSpan.FromSeconds(30)))
                result = "still waiting for the catalogue window after 30 s, left running";
            Console.WriteLine("  " + what + ": " + result);
        }
    }
}
