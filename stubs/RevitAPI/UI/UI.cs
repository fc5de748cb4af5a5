// Stand-in for the Revit UI API (RevitAPIUI.dll, Autodesk.Revit.UI): the add-in entry points, the UI application and document, ribbon, dockable panes and posted commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public class ExternalCommandData
    {
        /// <summary>Stand-in: what Revit hands a command it runs.</summary>
        public ExternalCommandData(UIApplication application)
        {
            Application = application;
            JournalData = new Dictionary<string, string>();
        }
        public UIApplication Application { get; set; }
        public IDictionary<string, string> JournalData { get; set; }
    }

    /// <summary>Session state of the stand-in's UI, shared by every UIApplication made on one Application.</summary>
    internal class UISession
    {
        static readonly Dictionary<Application, UISession> _sessions = new Dictionary<Application, UISession>();
        public static UISession Of(Application app)
        {
            lock (_sessions)
            {
                if (!_sessions.TryGetValue(app, out UISession s)) _sessions[app] = s = new UISession();
                return s;
            }
        }
        public UIDocument Active;
        public readonly Dictionary<Document, UIDocument> UIDocuments = new Dictionary<Document, UIDocument>();
        public readonly Dictionary<Guid, DockablePane> Panes = new Dictionary<Guid, DockablePane>();
        public readonly List<RevitCommandId> Posted = new List<RevitCommandId>();
        public readonly List<AddInCommandBinding> Bindings = new List<AddInCommandBinding>();
        public readonly List<RibbonPanel> Panels = new List<RibbonPanel>();
        /// <summary>
        /// A fixed handle that belongs to no window, whereas Revit returns the handle of its real
        /// main window.
        /// </summary>
        public IntPtr MainWindowHandle = new IntPtr(0x10010);
    }

    public class UIApplication
    {
        readonly UISession _session;
        public UIApplication(Application application)
        {
            Application = application;
            _session = UISession.Of(application);
        }
        public Application Application { get; }
        public UIDocument ActiveUIDocument => _session.Active;
        public IntPtr MainWindowHandle => _session.MainWindowHandle;
        /// <summary>
        /// Nothing in this stub raises this event, whereas Revit raises it when the selection
        /// changes.
        /// </summary>
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        /// <summary>Stand-in: opens (registers) a document and makes it the active one, as the user would.</summary>
        public UIDocument ActivateDocument(Document document)
        {
            Application.AddDocument(document);
            if (!_session.UIDocuments.TryGetValue(document, out UIDocument uiDoc))
                _session.UIDocuments[document] = uiDoc = new UIDocument(this, document);
            _session.Active = uiDoc;
            return uiDoc;
        }

        public bool CanPostCommand(RevitCommandId commandId) => commandId != null && !_session.Posted.Contains(commandId);
        public void PostCommand(RevitCommandId commandId)
        {
            if (!CanPostCommand(commandId)) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The command cannot be posted.");
            _session.Posted.Add(commandId);
        }

        /// <summary>Stand-in: Revit runs the posted commands once the current API call has returned.</summary>
        public IList<KeyValuePair<RevitCommandId, Result>> RunPostedCommands()
        {
            var results = new List<KeyValuePair<RevitCommandId, Result>>();
            List<RevitCommandId> posted = _session.Posted.ToList();
            _session.Posted.Clear();
            foreach (RevitCommandId id in posted)
            {
                foreach (AddInCommandBinding b in _session.Bindings.Where(x => x.CommandId.Equals(id)).ToList())
                    b.RaiseBeforeExecuted();
                PushButton button = _session.Panels.SelectMany(p => p.AllButtons).FirstOrDefault(x => x.CommandId.Equals(id));
                results.Add(new KeyValuePair<RevitCommandId, Result>(id, button != null ? button.Click(this) : Result.Succeeded));
            }
            return results;
        }

        public DockablePane GetDockablePane(DockablePaneId id)
        {
            return id != null && _session.Panes.TryGetValue(id.Guid, out DockablePane pane) ? pane : null;
        }

        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            if (ActiveUIDocument != null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("Dockable panes can be registered only while no document is open.");
            if (_session.Panes.ContainsKey(id.Guid)) throw new Autodesk.Revit.Exceptions.ArgumentException("A pane with this id is registered already.");
            var data = new DockablePaneProviderData();
            // The data the provider fills is thrown away here, so the pane's element and initial
            // state go nowhere, whereas Revit builds the pane from them.
            provider.SetupDockablePane(data);
            _session.Panes[id.Guid] = new DockablePane();
        }

        internal UISession Session => _session;
    }

    public class UIControlledApplication
    {
        readonly UIApplication _uiApp;
        /// <summary>Stand-in: what Revit hands an add-in's OnStartup and OnShutdown.</summary>
        public UIControlledApplication(Application application, AddInId activeAddInId)
        {
            _uiApp = new UIApplication(application);
            ControlledApplication = new ControlledApplication(application);
            ActiveAddInId = activeAddInId;
            RibbonHost.EnsureSystemTabs();
        }
        public ControlledApplication ControlledApplication { get; }
        public AddInId ActiveAddInId { get; }
        public IntPtr MainWindowHandle => _uiApp.MainWindowHandle;
        public event EventHandler<IdlingEventArgs> Idling;

        public void CreateRibbonTab(string tabName)
        {
            if (Autodesk.Windows.ComponentManager.Ribbon.FindTab(tabName) != null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The tab " + tabName + " exists already.");
            Autodesk.Windows.ComponentManager.Ribbon.Tabs.Add(new Autodesk.Windows.RibbonTab { Id = tabName });
        }
        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            Autodesk.Windows.RibbonTab tab = Autodesk.Windows.ComponentManager.Ribbon.FindTab(tabName)
                ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The tab " + tabName + " does not exist.");
            if (_uiApp.Session.Panels.Any(p => p.TabName == tabName && p.Name == panelName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The panel " + panelName + " exists already.");
            var panel = new RibbonPanel(tab, panelName ?? "");
            _uiApp.Session.Panels.Add(panel);
            return panel;
        }
        public AddInCommandBinding CreateAddInCommandBinding(RevitCommandId revitCommandId)
        {
            if (revitCommandId == null) throw new Autodesk.Revit.Exceptions.ArgumentException("The command id is null.");
            var b = new AddInCommandBinding(revitCommandId);
            _uiApp.Session.Bindings.Add(b);
            return b;
        }

        /// <summary>Stand-in: Revit is idle. Commands posted earlier run first, then the Idling handlers, with the UIApplication as sender.</summary>
        public void RaiseIdling()
        {
            _uiApp.RunPostedCommands();
            Idling?.Invoke(_uiApp, new IdlingEventArgs());
        }
        /// <summary>Stand-in: the UIApplication of this session.</summary>
        public UIApplication UIApplication => _uiApp;
    }

    public class UIDocument
    {
        readonly List<ElementType> _posted = new List<ElementType>();
        internal UIDocument(UIApplication app, Document doc) { Application = app; Document = doc; Selection = new Selection.Selection(doc); }
        public UIApplication Application { get; }
        public Document Document { get; }
        public Selection.Selection Selection { get; }
        public View ActiveGraphicalView => Document.ActiveView;
        public void PostRequestForElementTypePlacement(ElementType elementType)
        {
            if (elementType == null || elementType.Document != Document) throw new Autodesk.Revit.Exceptions.ArgumentException("The type is not in this document.");
            _posted.Add(elementType);
        }
        public IList<ElementType> PostedPlacements => _posted.ToList();

        /// <summary>
        /// Stand-in: the user clicks once in the view for each type posted for placement. Revit then creates the
        /// element (instance, wall, floor or roof of that type) in its own transaction; returns the new ids.
        /// </summary>
        public IList<ElementId> PlacePostedElementTypes(XYZ point)
        {
            var ids = new List<ElementId>();
            List<ElementType> posted = _posted.ToList();
            _posted.Clear();
            foreach (ElementType type in posted)
            {
                using (var t = new Transaction(Document, "Place " + type.Name))
                {
                    t.Start();
                    Element placed;
                    switch (type)
                    {
                        case FamilySymbol fs: placed = new FamilyInstance(fs, point); break;
                        case WallType wt: placed = new Wall(); break;
                        case FloorType ft: placed = new Floor(); break;
                        case RoofType rt: placed = new RoofBase(); break;
                        default: placed = new Ceiling(); break;
                    }
                    if (!(placed is FamilyInstance))
                    {
                        placed.TypeId = type.Id;
                        placed.Category = type.Category;
                    }
                    ids.Add(Document.AddElement(placed).Id);
                    t.Commit();
                }
            }
            return ids;
        }
    }

    public class RevitCommandId : IEquatable<RevitCommandId>
    {
        static readonly HashSet<string> BuiltIn = new HashSet<string> { "ID_EDIT_CREATE_SIMILAR", "ID_EXPORT_IFC" };
        internal RevitCommandId(string name) { Name = name; }
        public string Name { get; }
        public static RevitCommandId LookupCommandId(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // Only these two built-in names and this stub's own ribbon button ids resolve here,
            // whereas Revit knows every built-in command name. Unknown names give null in both.
            if (BuiltIn.Contains(name) || RibbonHost.ButtonExists(name)) return new RevitCommandId(name);
            return null;
        }
        public bool Equals(RevitCommandId other) => other != null && other.Name == Name;
        public override bool Equals(object obj) => Equals(obj as RevitCommandId);
        public override int GetHashCode() => Name.GetHashCode();
    }

    public class AddInCommandBinding
    {
        internal AddInCommandBinding(RevitCommandId id) { CommandId = id; }
        public RevitCommandId CommandId { get; }
        public event EventHandler<BeforeExecutedEventArgs> BeforeExecuted;
        internal void RaiseBeforeExecuted() => BeforeExecuted?.Invoke(this, new BeforeExecutedEventArgs());
    }

    /// <summary>
    /// Only Url exists here, whereas Revit's ContextualHelpType also has ChmFile and ContextId.
    /// </summary>
    public enum ContextualHelpType { Url }

    public class ContextualHelp
    {
        /// <summary>
        /// Both arguments are ignored in this stub, whereas Revit keeps the help type and path.
        /// </summary>
        public ContextualHelp(ContextualHelpType helpType, string helpPath) { }
    }

    public enum UITheme { Light, Dark }

    public static class UIThemeManager
    {
        /// <summary>
        /// Always Light in this stub, whereas Revit reports the theme the user has picked.
        /// </summary>
        public static UITheme CurrentTheme { get; } = UITheme.Light;
    }

    /// <summary>
    /// Only Close exists here, whereas Revit's TaskDialogResult also has values such as Ok, Cancel,
    /// Yes and No.
    /// </summary>
    public enum TaskDialogResult { Close }

    public class TaskDialog
    {
        /// <summary>The stand-in writes the dialog to standard output and closes it.</summary>
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            Console.WriteLine("[TaskDialog] " + title + ": " + mainInstruction);
            return TaskDialogResult.Close;
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class RevitAPIEventArgs : EventArgs { }

    public class IdlingEventArgs : RevitAPIEventArgs { }

    public class BeforeExecutedEventArgs : RevitAPIEventArgs { }

    public class SelectionChangedEventArgs : RevitAPIEventArgs
    {
        readonly Document _doc;
        readonly ICollection<ElementId> _ids;
        internal SelectionChangedEventArgs(Document doc, ICollection<ElementId> ids) { _doc = doc; _ids = ids; }
        public ISet<ElementId> GetSelectedElements() => new HashSet<ElementId>(_ids ?? new List<ElementId>());
        public Document GetDocument() => _doc;
    }
}

namespace Autodesk.Revit.UI.Selection
{
    /// <summary>
    /// Only Element exists here, whereas Revit's ObjectType also has Nothing, PointOnElement, Edge,
    /// Face, LinkedElement and Subelement.
    /// </summary>
    public enum ObjectType { Element }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    public class Selection
    {
        readonly Document _doc;
        List<ElementId> _ids = new List<ElementId>();
        internal Selection(Document doc) { _doc = doc; }
        public ICollection<ElementId> GetElementIds() => _ids.Where(id => _doc.GetElement(id) != null).ToList();
        public void SetElementIds(ICollection<ElementId> elementIds) { _ids = elementIds?.ToList() ?? new List<ElementId>(); }

        /// <summary>Stand-in: the references the user will pick next; none means the user presses Esc.</summary>
        public List<Reference> PendingPicks { get; } = new List<Reference>();

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            if (PendingPicks.Count == 0) throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user cancelled the pick.");
            // objectType and statusPrompt are ignored and only AllowElement is asked, whereas
            // Revit shows the prompt in its status bar and also consults AllowReference.
            List<Reference> picked = PendingPicks.Where(r => selectionFilter == null || selectionFilter.AllowElement(_doc.GetElement(r.ElementId))).ToList();
            PendingPicks.Clear();
            return picked;
        }
    }
}
