// Stand-in for the Revit API (RevitAPI.dll): the application, its events, updaters, failure handling, shared parameter files, copying, exceptions and attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>
    /// Imitates the Revit application services in memory: documents live in a list on the
    /// Application, its methods raise its events, a static registry runs updaters, and shared
    /// parameter files are read and appended as tab-separated text.
    /// </summary>
    public class Application
    {
        readonly List<Document> _documents = new List<Document>();
        string _sharedParametersFilename = "";

        /// <summary>Stand-in: the running Revit session of the given version.</summary>
        public Application(string versionNumber) { VersionNumber = versionNumber; }

        public string VersionNumber { get; }
        public Autodesk.Revit.Creation.Application Create { get; } = new Autodesk.Revit.Creation.Application();
        public string SharedParametersFilename
        {
            get => _sharedParametersFilename;
            set => _sharedParametersFilename = value ?? "";
        }

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        public event EventHandler<FailuresProcessingEventArgs> FailuresProcessing;
        public event EventHandler<DocumentOpeningEventArgs> DocumentOpening;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentCreatedEventArgs> DocumentCreated;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        public event EventHandler<ApplicationInitializedEventArgs> ApplicationInitialized;

        /// <summary>Reads the shared parameter file named by SharedParametersFilename; null when it does not exist.</summary>
        public DefinitionFile OpenSharedParameterFile()
        {
            if (string.IsNullOrEmpty(_sharedParametersFilename) || !File.Exists(_sharedParametersFilename)) return null;
            return new DefinitionFile(_sharedParametersFilename);
        }

        /// <summary>
        /// The template path is ignored and the new document starts empty, unlike Revit, which
        /// builds the project from the template file.
        /// </summary>
        public Document NewProjectDocument(string templateFileName)
        {
            var doc = new Document(this, "Project" + (_documents.Count + 1));
            _documents.Add(doc);
            DocumentCreated?.Invoke(this, new DocumentCreatedEventArgs());
            return doc;
        }

        /// <summary>The stand-in keeps documents in memory: a path opens the document saved under it this session.</summary>
        public Document OpenDocumentFile(string modelPath)
        {
            DocumentOpening?.Invoke(this, new DocumentOpeningEventArgs());
            Document doc = _documents.FirstOrDefault(d => string.Equals(d.PathName, modelPath, StringComparison.OrdinalIgnoreCase));
            if (doc == null)
            {
                if (!File.Exists(modelPath)) throw new Autodesk.Revit.Exceptions.FileNotFoundException("The file does not exist: " + modelPath);
                doc = new Document(this, Path.GetFileNameWithoutExtension(modelPath)) { PathName = modelPath };
                _documents.Add(doc);
            }
            DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs());
            return doc;
        }

        /// <summary>Stand-in: registers a document that the host set up (a model opened from its path).</summary>
        public Document AddDocument(Document document)
        {
            DocumentOpening?.Invoke(this, new DocumentOpeningEventArgs());
            if (!_documents.Contains(document)) _documents.Add(document);
            DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs());
            return document;
        }

        internal void CloseDocument(Document document)
        {
            DocumentClosing?.Invoke(this, new DocumentClosingEventArgs());
            _documents.Remove(document);
        }

        /// <summary>Stand-in: raised by the host once Revit has finished starting.</summary>
        public void RaiseApplicationInitialized() => ApplicationInitialized?.Invoke(this, new ApplicationInitializedEventArgs());
        internal void RaiseDocumentChanged(DocumentChangedEventArgs e) => DocumentChanged?.Invoke(this, e);
        internal void RaiseFailuresProcessing(FailuresAccessor accessor) => FailuresProcessing?.Invoke(this, new FailuresProcessingEventArgs(accessor));
    }

    /// <summary>The application as an add-in sees it during start-up; its events are the application's.</summary>
    public class ControlledApplication
    {
        readonly Application _app;
        internal ControlledApplication(Application app) { _app = app; }
        public string VersionNumber => _app.VersionNumber;
        public event EventHandler<DocumentOpeningEventArgs> DocumentOpening { add => _app.DocumentOpening += value; remove => _app.DocumentOpening -= value; }
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened { add => _app.DocumentOpened += value; remove => _app.DocumentOpened -= value; }
        public event EventHandler<DocumentCreatedEventArgs> DocumentCreated { add => _app.DocumentCreated += value; remove => _app.DocumentCreated -= value; }
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing { add => _app.DocumentClosing += value; remove => _app.DocumentClosing -= value; }
        public event EventHandler<ApplicationInitializedEventArgs> ApplicationInitialized { add => _app.ApplicationInitialized += value; remove => _app.ApplicationInitialized -= value; }
    }
}

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        public CategorySet NewCategorySet() => new CategorySet();
        public TypeBinding NewTypeBinding(CategorySet categorySet) => new TypeBinding(categorySet);
        public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new InstanceBinding(categorySet);
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class RevitAPIEventArgs : EventArgs { }

    /// <summary>
    /// Only added element ids are carried here, while Revit's DocumentChangedEventArgs also reports
    /// modified and deleted ids and the changed document.
    /// </summary>
    public class DocumentChangedEventArgs : RevitAPIEventArgs
    {
        readonly ICollection<ElementId> _added;
        internal DocumentChangedEventArgs(ICollection<ElementId> added) { _added = added; }
        public ICollection<ElementId> GetAddedElementIds() => _added.ToList();
    }

    /// <summary>
    /// These event arguments carry nothing in this stub, unlike Revit, whose document opening and
    /// opened arguments expose the path or the document.
    /// </summary>
    public class DocumentOpeningEventArgs : RevitAPIEventArgs { }

    public class DocumentOpenedEventArgs : RevitAPIEventArgs { }

    public class DocumentCreatedEventArgs : RevitAPIEventArgs { }

    public class DocumentClosingEventArgs : RevitAPIEventArgs { }

    public class ApplicationInitializedEventArgs : RevitAPIEventArgs { }

    public class FailuresProcessingEventArgs : RevitAPIEventArgs
    {
        readonly FailuresAccessor _accessor;
        internal FailuresProcessingEventArgs(FailuresAccessor accessor) { _accessor = accessor; }
        public FailuresAccessor GetFailuresAccessor() => _accessor;
    }
}

namespace Autodesk.Revit.DB
{
    public enum ChangeType { ElementAddition, ElementDeletion, Geometry }
    public enum ChangePriority { DoorsOpeningsWindows }

    public class AddInId
    {
        public AddInId(Guid val) { Guid = val; }
        public Guid Guid { get; }
    }

    public class UpdaterId : IEquatable<UpdaterId>
    {
        public UpdaterId(AddInId addInId, Guid guid) { AddInId = addInId; Guid = guid; }
        public AddInId AddInId { get; }
        public Guid Guid { get; }
        public bool Equals(UpdaterId other) => other != null && other.Guid == Guid && other.AddInId?.Guid == AddInId?.Guid;
        public override bool Equals(object obj) => Equals(obj as UpdaterId);
        public override int GetHashCode() => Guid.GetHashCode();
    }

    public interface IUpdater
    {
        void Execute(UpdaterData data);
        string GetAdditionalInformation();
        ChangePriority GetChangePriority();
        UpdaterId GetUpdaterId();
        string GetUpdaterName();
    }

    /// <summary>
    /// Only added and modified ids are offered here, while Revit's UpdaterData also gives the
    /// deleted ids.
    /// </summary>
    public class UpdaterData
    {
        readonly Document _doc;
        readonly ICollection<ElementId> _added, _modified;
        internal UpdaterData(Document doc, ICollection<ElementId> added, ICollection<ElementId> modified)
        {
            _doc = doc; _added = added; _modified = modified;
        }
        public Document GetDocument() => _doc;
        public ICollection<ElementId> GetAddedElementIds() => _added.ToList();
        public ICollection<ElementId> GetModifiedElementIds() => _modified.ToList();
    }

    /// <summary>Runs each registered updater, inside the committing transaction, on the changes its triggers match.</summary>
    public static class UpdaterRegistry
    {
        class Registration
        {
            public IUpdater Updater;
            public readonly List<KeyValuePair<ElementFilter, ChangeType>> Triggers = new List<KeyValuePair<ElementFilter, ChangeType>>();
        }
        static readonly List<Registration> _registrations = new List<Registration>();

        public static void RegisterUpdater(IUpdater updater)
        {
            if (IsUpdaterRegistered(updater.GetUpdaterId()))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The updater is already registered.");
            _registrations.Add(new Registration { Updater = updater });
        }
        public static bool IsUpdaterRegistered(UpdaterId id) => _registrations.Any(r => r.Updater.GetUpdaterId().Equals(id));
        public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change)
        {
            Registration r = _registrations.FirstOrDefault(x => x.Updater.GetUpdaterId().Equals(id))
                ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The updater is not registered.");
            r.Triggers.Add(new KeyValuePair<ElementFilter, ChangeType>(filter, change));
        }
        public static void UnregisterUpdater(UpdaterId id) => _registrations.RemoveAll(r => r.Updater.GetUpdaterId().Equals(id));

        internal static void Run(Document doc, List<ElementId> added, List<ElementId> modified, List<ElementId> deleted)
        {
            foreach (Registration r in _registrations.ToList())
            {
                List<ElementId> Matching(List<ElementId> ids, ChangeType change) =>
                    ids.Where(id => r.Triggers.Any(t => t.Value == change && (change == ChangeType.ElementDeletion || t.Key.PassesFilter(doc.GetElement(id))))).ToList();
                var a = Matching(added, ChangeType.ElementAddition);
                var m = Matching(modified, ChangeType.Geometry);
                var d = Matching(deleted, ChangeType.ElementDeletion);
                if (a.Count + m.Count + d.Count > 0)
                    r.Updater.Execute(new UpdaterData(doc, a, m));
            }
        }
    }

    public enum FailureSeverity { None, Warning, Error, DocumentCorruption }
    public enum FailureProcessingResult { Continue, ProceedWithRollBack }

    public class FailureDefinitionId : IEquatable<FailureDefinitionId>
    {
        public FailureDefinitionId(Guid guid) { Guid = guid; }
        public Guid Guid { get; }
        public bool Equals(FailureDefinitionId other) => !(other is null) && other.Guid == Guid;
        public override bool Equals(object obj) => Equals(obj as FailureDefinitionId);
        public override int GetHashCode() => Guid.GetHashCode();
        public static bool operator ==(FailureDefinitionId a, FailureDefinitionId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(FailureDefinitionId a, FailureDefinitionId b) => !(a == b);
    }

    public static class BuiltInFailures
    {
        public static class CopyPasteFailures
        {
            public static FailureDefinitionId CannotCopyDuplicates { get; } = new FailureDefinitionId(new Guid("6c1e3a2e-0d3b-4f7e-9c55-000000000001"));
        }
    }

    public class FailureMessageAccessor
    {
        readonly FailureDefinitionId _id;
        readonly string _text;
        readonly FailureSeverity _severity;
        internal FailureMessageAccessor(FailureDefinitionId id, string text, FailureSeverity severity) { _id = id; _text = text; _severity = severity; }
        public FailureDefinitionId GetFailureDefinitionId() => _id;
        public string GetDescriptionText() => _text;
        public FailureSeverity GetSeverity() => _severity;
    }

    /// <summary>The stand-in's model raises no failures: the list stays empty.</summary>
    public class FailuresAccessor
    {
        readonly List<FailureMessageAccessor> _messages = new List<FailureMessageAccessor>();
        public IList<FailureMessageAccessor> GetFailureMessages() => _messages.ToList();
        public void DeleteWarning(FailureMessageAccessor failure) { _messages.Remove(failure); }
    }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public class FailureHandlingOptions
    {
        /// <summary>
        /// In this stub the preprocessor and the clear flag are ignored and nothing is stored,
        /// unlike Revit, which calls the preprocessor on the failures of the transaction these
        /// options are set on.
        /// </summary>
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) => this;
        public FailureHandlingOptions SetClearAfterRollback(bool clearAfterRollback) => this;
    }

    public enum DuplicateTypeAction { Abort, UseDestinationTypes }
    public class DuplicateTypeNamesHandlerArgs { }
    public interface IDuplicateTypeNamesHandler
    {
        DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args);
    }

    public class CopyPasteOptions
    {
        internal IDuplicateTypeNamesHandler Handler { get; private set; }
        public void SetDuplicateTypeNamesHandler(IDuplicateTypeNamesHandler handler) { Handler = handler; }
    }

    public static class ElementTransformUtils
    {
        /// <summary>Copies elements between documents; a type whose name the target holds already is used from the target when the handler says so.</summary>
        public static ICollection<ElementId> CopyElements(Document sourceDocument, ICollection<ElementId> elementsToCopy, Document destinationDocument, Transform transform, CopyPasteOptions options)
        {
            // The transform argument is never applied in this stub, unlike Revit, which applies it
            // to the copied elements.
            var result = new List<ElementId>();
            foreach (ElementId id in elementsToCopy)
            {
                Element source = sourceDocument.GetElement(id);
                if (source == null) continue;
                Element existing = new FilteredElementCollector(destinationDocument).OfClass(source.GetType()).FirstOrDefault(e => e.Name == source.Name);
                if (existing != null && source is ElementType &&
                    options?.Handler?.OnDuplicateTypeNamesFound(new DuplicateTypeNamesHandlerArgs()) == DuplicateTypeAction.UseDestinationTypes)
                {
                    result.Add(existing.Id);
                    continue;
                }
                var copy = (Element)Activator.CreateInstance(source.GetType(), true);
                source.CopyTo(copy);
                result.Add(destinationDocument.AddElement(copy).Id);
            }
            return result;
        }
    }

    /// <summary>A shared parameter file: text, one "GROUP" or "PARAM" line a record.</summary>
    public class DefinitionFile
    {
        internal DefinitionFile(string path)
        {
            Filename = path;
            Groups = new DefinitionGroups(this);
            foreach (string line in File.ReadAllLines(path))
            {
                string[] f = line.Split('\t');
                if (f.Length >= 3 && f[0] == "GROUP") Groups.Load(f[2]);
                else if (f.Length >= 5 && f[0] == "PARAM" && Guid.TryParse(f[1], out Guid g))
                    Groups.LoadedDefinition(f[4], new ExternalDefinitionCreationOptions(f[2], new ForgeTypeId(f[3])) { GUID = g });
            }
        }
        public string Filename { get; }
        public DefinitionGroups Groups { get; }
        internal void Append(string line) => File.AppendAllText(Filename, line + Environment.NewLine);
    }

    public class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        readonly DefinitionFile _file;
        readonly List<DefinitionGroup> _groups = new List<DefinitionGroup>();
        internal DefinitionGroups(DefinitionFile file) { _file = file; }
        internal DefinitionGroup Load(string name)
        {
            var g = new DefinitionGroup(_file, name);
            _groups.Add(g);
            return g;
        }
        internal void LoadedDefinition(string groupName, ExternalDefinitionCreationOptions options) =>
            (get_Item(groupName) ?? Load(groupName)).Definitions.Add(new ExternalDefinition(options));
        public DefinitionGroup get_Item(string name) => _groups.FirstOrDefault(g => g.Name == name);
        public DefinitionGroup Create(string name)
        {
            if (get_Item(name) != null) throw new Autodesk.Revit.Exceptions.ArgumentException("The group already exists.");
            _file.Append("GROUP\t" + (_groups.Count + 1) + "\t" + name);
            return Load(name);
        }
        public System.Collections.Generic.IEnumerator<DefinitionGroup> GetEnumerator() => _groups.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(DefinitionFile file, string name) { Name = name; Definitions = new Definitions(file, this); }
        public string Name { get; }
        public Definitions Definitions { get; }
    }

    public class Definitions : IEnumerable<Definition>
    {
        readonly DefinitionFile _file;
        readonly DefinitionGroup _group;
        readonly List<Definition> _items = new List<Definition>();
        internal Definitions(DefinitionFile file, DefinitionGroup group) { _file = file; _group = group; }
        internal void Add(Definition d) => _items.Add(d);
        public Definition get_Item(string name) => _items.FirstOrDefault(d => d.Name == name);
        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            if (get_Item(options.Name) != null) throw new Autodesk.Revit.Exceptions.ArgumentException("The definition already exists.");
            var d = new ExternalDefinition(options);
            // The written line gives the group by name, while Revit's shared parameter format
            // gives the group's number and further columns such as data category, visibility and
            // description. The Visible option is not written here.
            _file.Append("PARAM\t" + d.GUID + "\t" + d.Name + "\t" + d.GetDataType().TypeId + "\t" + _group.Name);
            _items.Add(d);
            return d;
        }
        public System.Collections.Generic.IEnumerator<Definition> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType) { Name = name; Type = dataType; }
        public string Name { get; }
        public ForgeTypeId Type { get; }
        public bool Visible { get; set; } = true;
        public Guid? GUID { get; set; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.ApplicationException
    {
        public ApplicationException(string message) : base(message) { }
    }
    public class InvalidOperationException : ApplicationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }
    public class ModificationOutsideTransactionException : InvalidOperationException
    {
        public ModificationOutsideTransactionException(string message) : base(message) { }
    }
    public class ArgumentException : ApplicationException
    {
        public ArgumentException(string message) : base(message) { }
    }
    public class FileNotFoundException : ApplicationException
    {
        public FileNotFoundException(string message) : base(message) { }
    }
    public class InternalException : ApplicationException
    {
        public InternalException(string message) : base(message) { }
    }
    public class OperationCanceledException : ApplicationException
    {
        public OperationCanceledException(string message) : base(message) { }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }
    public enum RegenerationOption { Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        /// <summary>
        /// The mode is discarded in this stub, unlike Revit, which keeps it in the attribute's Mode
        /// property.
        /// </summary>
        public TransactionAttribute(TransactionMode mode) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { }
    }
}
