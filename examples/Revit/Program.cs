// Example: plays Revit's part on the Revit stand-in (stubs/RevitAPI): it reads the add-in manifest, creates the
// add-in's application class, calls OnStartup, runs each ribbon command's Execute, raises Idling and the
// document events, and calls OnShutdown. Start: mono build/RevitExample.exe [path to ProdLib.addin]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitExample
{
    static class Program
    {
        static int Main(string[] args)
        {
            string manifest = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProdLib.addin"));
            XElement addInXml = XDocument.Load(manifest).Root.Element("AddIn");
            string assemblyPath = Path.Combine(Path.GetDirectoryName(manifest), addInXml.Element("Assembly").Value);
            string className = addInXml.Element("FullClassName").Value;
            Console.WriteLine("Manifest " + manifest + ": " + className + " in " + assemblyPath);

            // WPF does not run under Mono: the add-in's methods that merely name WPF types get the stand-in in stubs/WPF.
            string wpf = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "stubs", "WPF", "bin");
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string file = Path.Combine(wpf, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };

            var app = new Application("2025");
            var controlled = new UIControlledApplication(app, new AddInId(new Guid(addInXml.Element("AddInId").Value)));
            Assembly addInAssembly = Assembly.LoadFrom(assemblyPath);
            IExternalApplication addIn = null;
            Step("Create " + className, () => addIn = (IExternalApplication)Activator.CreateInstance(addInAssembly.GetType(className, true), true));
            if (addIn != null)
                Step("OnStartup", () => addIn.OnStartup(controlled));
            Step("ApplicationInitialized", () => app.RaiseApplicationInitialized());
            Step("Idling, no document open", () => controlled.RaiseIdling());

            Document doc = NewProject(app);
            Step("DocumentOpening, DocumentOpened", () => controlled.UIApplication.ActivateDocument(doc));

            foreach (var command in Commands(controlled, addInAssembly))
                Step("Command " + command.Key, command.Value);

            Step("Idling", () => controlled.RaiseIdling());
            Step("DocumentClosing", () => doc.Close(false));
            Step("DocumentCreated", () => app.NewProjectDocument(""));
            if (addIn != null)
                Step("OnShutdown", () => addIn.OnShutdown(controlled));
            return 0;
        }

        /// <summary>
        /// The ribbon's buttons, as the user sees them on the tabs, when OnStartup made them; otherwise each command class of the add-in, run
        /// as Revit would run it from its button.
        /// </summary>
        static IEnumerable<KeyValuePair<string, Func<object>>> Commands(UIControlledApplication controlled, Assembly addInAssembly)
        {
            UIApplication uiApp = controlled.UIApplication;
            var buttons = Autodesk.Windows.ComponentManager.Ribbon.Tabs.SelectMany(t => t.Panels).SelectMany(p => p.Source.Items)
                .SelectMany(i => i is Autodesk.Windows.RibbonSplitButton s ? s.Items : (IEnumerable<Autodesk.Windows.RibbonItem>)new[] { i })
                .Select(i => i.Tag).OfType<PushButton>().ToList();
            if (buttons.Count > 0)
                return buttons.Select(b => new KeyValuePair<string, Func<object>>(b.ItemText.Replace("\n", " ") + " (" + b.ClassName + ")", () => b.Click(uiApp)));

            Console.WriteLine("No ribbon buttons: running the add-in's command classes directly.");
            Type[] types;
            try { types = addInAssembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
            return types.Where(IsCommand).OrderBy(t => t.FullName)
                .Select(t => new KeyValuePair<string, Func<object>>(t.FullName, () =>
                {
                    string message = "";
                    var command = (IExternalCommand)Activator.CreateInstance(t, true);
                    Result result = command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
                    return message == "" ? (object)result : result + " (" + message + ")";
                }));
        }

        /// <summary>A type that Mono cannot load (it names a WPF type) counts as no command.</summary>
        static bool IsCommand(Type t)
        {
            try { return typeof(IExternalCommand).IsAssignableFrom(t) && !t.IsAbstract; }
            catch (TypeLoadException) { return false; }
        }

        /// <summary>A project as Revit's default template leaves it: levels, basic types, a material, a plan view.</summary>
        static Document NewProject(Application app)
        {
            var doc = new Document(app, "Example project") { PathName = Path.Combine(Path.GetTempPath(), "Example project.rvt"), SetUpMode = true };
            doc.AddElement(new Level("Level 1", 0));
            doc.AddElement(new Level("Level 2", 10));
            foreach (var type in new ElementType[] { new WallType("Basic Wall", WallKind.Basic), new FloorType("Floor"), new RoofType("Basic Roof") })
            {
                type.Name = "Generic - 200mm";
                doc.AddElement((HostObjAttributes)type).SetCompoundStructure(CompoundStructure.CreateSimpleCompoundStructure(
                    new[] { new CompoundStructureLayer(0.656, MaterialFunctionAssignment.Structure, ElementId.InvalidElementId) }));
            }
            doc.AddElement(new Material("Default"));
            FillPatternElement.CreateSolidFill(doc);
            doc.ActiveView = doc.AddElement(new ViewPlan("Level 1"));
            doc.SetUpMode = false;
            return doc;
        }

        static void Step(string name, Action action) => Step(name, () => { action(); return "done"; });

        static void Step(string name, Func<object> action)
        {
            try
            {
                Console.WriteLine(name + ": " + action());
            }
            catch (Exception ex)
            {
                Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                Console.WriteLine(name + ": failed: " + inner.GetType().Name + ": " + inner.Message);
            }
        }
    }
}
