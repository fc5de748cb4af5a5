// Stand-in for the Revit API (RevitAPI.dll, Autodesk.Revit.DB): the in-memory document, its transactions, collectors and parameter bindings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        readonly Dictionary<long, Element> _elements = new Dictionary<long, Element>();
        long _nextId = 100000;
        internal Transaction _openTransaction;
        internal readonly List<ElementId> _added = new List<ElementId>(), _modified = new List<ElementId>(), _deleted = new List<ElementId>();

        /// <summary>Stand-in: a new, empty project or family document of the given application.</summary>
        public Document(Application application, string title, bool isFamilyDocument = false)
        {
            Application = application;
            Title = title;
            IsFamilyDocument = isFamilyDocument;
            FamilyManager = isFamilyDocument ? new FamilyManager(this) : null;
            ParameterBindings = new BindingMap(this);
        }

        public Application Application { get; }
        public string Title { get; }
        public string PathName { get; set; } = "";
        public bool IsFamilyDocument { get; }
        public Family OwnerFamily { get; internal set; }
        public FamilyManager FamilyManager { get; }
        public Settings Settings { get; } = new Settings();
        public View ActiveView { get; set; }
        public BindingMap ParameterBindings { get; }
        public bool IsModifiable => _openTransaction != null;
        public bool IsClosed { get; private set; }
        internal Family SourceFamily { get; set; }

        public Element GetElement(ElementId id) => id != null && _elements.TryGetValue(id.Value, out Element e) ? e : null;
        public Element GetElement(Reference reference) => reference == null ? null : GetElement(reference.ElementId);
        internal bool Contains(ElementId id) => id != null && _elements.ContainsKey(id.Value);
        internal IEnumerable<Element> AllElements => _elements.Values;

        /// <summary>Stand-in: adds an element that the add-in, Revit or the user creates; needs an open transaction once the document is set up.</summary>
        public T AddElement<T>(T element) where T : Element
        {
            CheckModifiable();
            element.Id = new ElementId(_nextId++);
            element.Document = this;
            _elements[element.Id.Value] = element;
            ParameterBindings.ApplyTo(element);
            _added.Add(element.Id);
            return element;
        }

        /// <summary>Stand-in: while true (document set-up, as a template would), elements can be added without a transaction.</summary>
        public bool SetUpMode { get; set; }

        public ICollection<ElementId> Delete(ElementId elementId)
        {
            CheckModifiable();
            var removed = new List<ElementId>();
            if (elementId != null && _elements.Remove(elementId.Value))
            {
                removed.Add(elementId);
                // Only elements whose type is the deleted one go with it; Revit also deletes other
                // dependents, such as elements hosted by the deleted one.
                foreach (Element dependent in _elements.Values.Where(e => e.TypeId == elementId).ToList())
                {
                    _elements.Remove(dependent.Id.Value);
                    removed.Add(dependent.Id);
                }
                _deleted.AddRange(removed);
            }
            return removed;
        }

        internal void CheckModifiable()
        {
            if (!IsModifiable && !SetUpMode)
                throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
        }

        internal void MarkModified(Element element)
        {
            if (element?.Id != null && Contains(element.Id) && !_added.Contains(element.Id) && !_modified.Contains(element.Id))
                _modified.Add(element.Id);
        }

        /// <summary>
        /// Reads a family file. The stand-in reads its own plain text form, one entry a line:
        /// "category;OST_...", "placement;OneLevelBased", "symbol;Name", "type|instance;Double|Integer|String;Name;Value".
        /// A file with no such lines gives a family with one type named after the file.
        /// </summary>
        public bool LoadFamily(string filename, out Family family)
        {
            family = null;
            if (!File.Exists(filename)) return false;
            CheckModifiable();
            string name = Path.GetFileNameWithoutExtension(filename);
            if (new FilteredElementCollector(this).OfClass(typeof(Family)).Any(f => f.Name == name)) return false;
            family = new Family { PathName = filename };
            family.SetName(name);
            family.Category = Settings.Categories.get_Item(BuiltInCategory.OST_GenericModel);
            var symbols = new List<string>();
            foreach (string line in File.ReadAllLines(filename))
            {
                string[] parts = line.Split(';');
                switch (parts[0].Trim().ToLowerInvariant())
                {
                    case "category":
                        if (Enum.TryParse(parts[1].Trim(), out BuiltInCategory bic)) family.Category = Settings.Categories.get_Item(bic);
                        break;
                    case "placement":
                        if (Enum.TryParse(parts[1].Trim(), out FamilyPlacementType fpt)) family.FamilyPlacementType = fpt;
                        break;
                    case "symbol":
                        symbols.Add(parts[1].Trim());
                        break;
                    case "type":
                    case "instance":
                        if (parts.Length >= 4 && Enum.TryParse(parts[1].Trim(), out StorageType st))
                            family.ParameterSpecs.Add(new FamilyParameterSpec(parts[2].Trim(), st, parts[0].Trim().ToLowerInvariant() == "instance", FamilyParameterSpec.Parse(st, parts[3])));
                        break;
                }
            }
            if (symbols.Count == 0) symbols.Add(name);
            AddElement(family);
            foreach (string symbolName in symbols)
                family.AddSymbol(symbolName);
            return true;
        }

        /// <summary>Loads this family document back into a project; the project's family is updated in place.</summary>
        public Family LoadFamily(Document targetDocument, IFamilyLoadOptions familyLoadOptions)
        {
            if (!IsFamilyDocument || OwnerFamily == null) throw new InvalidOperationException("This is not a family document.");
            Family target = SourceFamily != null && targetDocument.Contains(SourceFamily.Id) ? SourceFamily : null;
            // Gives null unless this family document came from EditFamily on targetDocument; Revit
            // loads a family document into any project and adds the family when the project lacks
            // it.
            if (target == null) return null;
            bool overwrite = true;
            // familyInUse is always passed as true, whereas Revit tells the handler whether the
            // project has instances of the family.
            if (familyLoadOptions != null && !familyLoadOptions.OnFamilyFound(true, out overwrite)) return target;
            // Loading runs in a transaction of its own unless the caller has one open.
            Transaction own = targetDocument.IsModifiable ? null : new Transaction(targetDocument, "Load family");
            own?.Start();
            target.ParameterSpecs.Clear();
            foreach (FamilyParameter fp in FamilyManager.Parameters)
                target.ParameterSpecs.Add(new FamilyParameterSpec(fp.Definition.Name, fp.StorageType, fp.IsInstance, FamilyManager.GetValue(fp)));
            if (overwrite)
            {
                foreach (FamilySymbol symbol in target.GetFamilySymbolIds().Select(targetDocument.GetElement).OfType<FamilySymbol>())
                    foreach (FamilyParameterSpec spec in target.ParameterSpecs.Where(s => !s.IsInstance))
                    {
                        Parameter p = symbol.LookupParameter(spec.Name);
                        if (p != null) p.RawValue = spec.Value;
                    }
            }
            targetDocument.MarkModified(target);
            own?.Commit();
            return target;
        }

        /// <summary>Opens a family of this project for editing, as a separate family document.</summary>
        public Document EditFamily(Family loadedFamily)
        {
            if (IsModifiable) throw new InvalidOperationException("The document is in a transaction.");
            if (loadedFamily == null || !loadedFamily.IsEditable) throw new ArgumentException("The family is not editable.");
            var familyDoc = new Document(Application, loadedFamily.Name, true) { SourceFamily = loadedFamily, PathName = loadedFamily.PathName };
            familyDoc.SetUpMode = true;
            var owner = new Family { FamilyPlacementType = loadedFamily.FamilyPlacementType };
            owner.SetName(loadedFamily.Name);
            owner.Category = loadedFamily.Category;
            familyDoc.AddElement(owner);
            familyDoc.OwnerFamily = owner;
            foreach (FamilyParameterSpec spec in loadedFamily.ParameterSpecs)
                familyDoc.FamilyManager.AddExisting(spec);
            familyDoc.SetUpMode = false;
            familyDoc._added.Clear();
            return familyDoc;
        }

        public bool Close() => Close(true);
        /// <summary>
        /// saveModified is not read and nothing is saved; Revit's Close(true) saves a modified
        /// document before closing it.
        /// </summary>
        public bool Close(bool saveModified)
        {
            if (IsModifiable) throw new InvalidOperationException("The document has an open transaction.");
            IsClosed = true;
            Application.CloseDocument(this);
            return true;
        }

        /// <summary>Writes the stand-in's IFC file: one line a model element (id, class, name).</summary>
        public bool Export(string folder, string name, IFCExportOptions options)
        {
            string path = Path.Combine(folder, name);
            var lines = new List<string> { "ISO-10303-21;", "FILE_NAME('" + name + "');" };
            if (options != null)
                lines.AddRange(options.Options.Select(kv => "OPTION('" + kv.Key + "','" + kv.Value + "');"));
            lines.AddRange(_elements.Values.Where(e => e is FamilyInstance || e is HostObject)
                .Select(e => "#" + e.Id + "=" + e.GetType().Name.ToUpperInvariant() + "('" + e.Name + "');"));
            lines.Add("END-ISO-10303-21;");
            File.WriteAllLines(path, lines);
            return true;
        }

        internal void CommitChanges()
        {
            var added = _added.Where(Contains).ToList();
            var modified = _modified.Where(Contains).ToList();
            var deleted = _deleted.ToList();
            _added.Clear(); _modified.Clear(); _deleted.Clear();
            if (added.Count + modified.Count + deleted.Count == 0) return;
            UpdaterRegistry.Run(this, added, modified, deleted);
            // Handlers see only the added ids; Revit's DocumentChangedEventArgs also lists the
            // modified and deleted ones.
            Application.RaiseDocumentChanged(new DocumentChangedEventArgs(added));
        }

        internal void RollBackChanges()
        {
            // Only additions are undone: deleted elements stay removed and changed values stay
            // changed, whereas Revit's rollback restores the document as it was when the
            // transaction started.
            foreach (ElementId id in _added) _elements.Remove(id.Value);
            _added.Clear(); _modified.Clear(); _deleted.Clear();
        }
    }

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }

    public class Transaction : IDisposable
    {
        readonly Document _doc;
        FailureHandlingOptions _options = new FailureHandlingOptions();
        TransactionStatus _status = TransactionStatus.Uninitialized;
        public Transaction(Document document, string name) { _doc = document; Name = name; }
        public string Name { get; }
        public TransactionStatus Start()
        {
            if (_doc._openTransaction != null || _status == TransactionStatus.Started)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("Starting a new transaction is not permitted while another one is open.");
            if (_doc.IsClosed) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document is closed.");
            _doc._openTransaction = this;
            return _status = TransactionStatus.Started;
        }
        public TransactionStatus Commit() => Commit(_options);
        /// <summary>
        /// options is never read, so failure handling set through it has no effect; Revit uses it
        /// to process warnings and errors at commit.
        /// </summary>
        public TransactionStatus Commit(FailureHandlingOptions options)
        {
            if (_status != TransactionStatus.Started) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
            _doc._openTransaction = null;
            _doc.Application.RaiseFailuresProcessing(new FailuresAccessor());
            _doc.CommitChanges();
            return _status = TransactionStatus.Committed;
        }
        public TransactionStatus RollBack()
        {
            if (_status != TransactionStatus.Started) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
            _doc._openTransaction = null;
            _doc.RollBackChanges();
            return _status = TransactionStatus.RolledBack;
        }
        public bool HasStarted() => _status == TransactionStatus.Started;
        public FailureHandlingOptions GetFailureHandlingOptions() => _options;
        public void SetFailureHandlingOptions(FailureHandlingOptions options) { _options = options; }
        public void Dispose()
        {
            if (_status == TransactionStatus.Started) RollBack();
        }
    }

    public abstract class ElementFilter
    {
        public abstract bool PassesFilter(Element element);
    }

    public class ElementClassFilter : ElementFilter
    {
        readonly Type _type;
        public ElementClassFilter(Type type) { _type = type; }
        public override bool PassesFilter(Element element) => _type.IsInstanceOfType(element);
    }

    public class ElementMulticlassFilter : ElementFilter
    {
        readonly List<Type> _types;
        public ElementMulticlassFilter(IList<Type> typeList) { _types = typeList.ToList(); }
        public override bool PassesFilter(Element element) => _types.Any(t => t.IsInstanceOfType(element));
    }

    public class FamilyInstanceFilter : ElementFilter
    {
        readonly ElementId _symbolId;
        public FamilyInstanceFilter(Document document, ElementId familySymbolId) { _symbolId = familySymbolId; }
        public override bool PassesFilter(Element element) => element is FamilyInstance fi && fi.GetTypeId() == _symbolId;
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        readonly Document _doc;
        readonly List<Func<Element, bool>> _conditions = new List<Func<Element, bool>>();
        public FilteredElementCollector(Document document) { _doc = document; }
        /// <summary>The stand-in shows every model element in every view.</summary>
        public FilteredElementCollector(Document document, ElementId viewId) : this(document)
        {
            _conditions.Add(e => !(e is ElementType) && !(e is View) && e.Category != null);
        }
        FilteredElementCollector Where(Func<Element, bool> condition) { _conditions.Add(condition); return this; }
        public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);
        public FilteredElementCollector OfCategoryId(ElementId categoryId) => Where(e => e.Category != null && e.Category.Id == categoryId);
        public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.PassesFilter);
        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));
        /// <summary>
        /// No condition is added, so view-specific elements pass as well, whereas Revit's filter
        /// drops them.
        /// </summary>
        public FilteredElementCollector WhereElementIsViewIndependent() => this;
        public IList<Element> ToElements() => this.ToList();
        public ICollection<ElementId> ToElementIds() => this.Select(e => e.Id).ToList();
        /// <summary>
        /// With no condition, every element in the document is returned, sorted by id; a Revit
        /// collector throws when it is read without any filter applied.
        /// </summary>
        public IEnumerator<Element> GetEnumerator() =>
            _doc.AllElements.Where(e => _conditions.All(c => c(e))).OrderBy(e => e.Id.Value).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class Binding { }

    public abstract class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories) { Categories = categories ?? new CategorySet(); }
        public CategorySet Categories { get; set; }
    }

    public class TypeBinding : ElementBinding
    {
        public TypeBinding(CategorySet categories) : base(categories) { }
    }

    public class InstanceBinding : ElementBinding
    {
        public InstanceBinding(CategorySet categories) : base(categories) { }
    }

    /// <summary>Project parameters: each definition bound to categories, for types or for instances.</summary>
    public class BindingMap : IEnumerable<Definition>
    {
        readonly Document _doc;
        readonly List<KeyValuePair<Definition, ElementBinding>> _bindings = new List<KeyValuePair<Definition, ElementBinding>>();
        internal BindingMap(Document doc) { _doc = doc; }
        public bool Contains(Definition key) => Find(key) != null;
        public Binding this[Definition key] => Find(key)?.Value;
        KeyValuePair<Definition, ElementBinding>? Find(Definition key)
        {
            foreach (var kv in _bindings)
                if (kv.Key == key || (key != null && kv.Key.Name == key.Name && kv.Key.GetDataType() == key.GetDataType())) return kv;
            return null;
        }
        /// <summary>
        /// groupTypeId is ignored, while Revit files the parameter under that group.
        /// </summary>
        public bool Insert(Definition key, Binding item, ForgeTypeId groupTypeId)
        {
            _doc.CheckModifiable();
            if (key == null || !(item is ElementBinding eb) || Contains(key)) return false;
            _bindings.Add(new KeyValuePair<Definition, ElementBinding>(key, eb));
            ParameterElement pe = key is ExternalDefinition ed ? new SharedParameterElement(ed) : new ParameterElement(key as InternalDefinition);
            pe.Name = key.Name;
            _doc.AddElement(pe);
            foreach (Element e in _doc.AllElements.ToList()) ApplyTo(e);
            return true;
        }
        public bool ReInsert(Definition key, Binding item)
        {
            _doc.CheckModifiable();
            var found = Find(key);
            if (found == null || !(item is ElementBinding eb)) return false;
            _bindings[_bindings.IndexOf(found.Value)] = new KeyValuePair<Definition, ElementBinding>(found.Value.Key, eb);
            foreach (Element e in _doc.AllElements.ToList()) ApplyTo(e);
            return true;
        }
        internal void ApplyTo(Element element)
        {
            if (element.Category == null) return;
            foreach (var kv in _bindings)
            {
                bool forTypes = kv.Value is TypeBinding;
                if (forTypes != (element is ElementType) || !kv.Value.Categories.Contains(element.Category)) continue;
                if (element.get_Parameter(kv.Key) == null) element.AddParameter(kv.Key);
            }
        }
        public IEnumerator<Definition> GetEnumerator() => _bindings.Select(kv => kv.Key).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ParameterElement : Element
    {
        readonly InternalDefinition _definition;
        internal ParameterElement(InternalDefinition definition) { _definition = definition; }
        public InternalDefinition GetDefinition() => _definition;
    }

    public class SharedParameterElement : ParameterElement
    {
        internal SharedParameterElement(ExternalDefinition definition)
            : base(new InternalDefinition(definition.Name, definition.GetDataType(), definition.GetGroupTypeId())) { }
    }

    public class IFCExportOptions
    {
        internal readonly Dictionary<string, string> Options = new Dictionary<string, string>();
        public void AddOption(string name, string value) { Options[name] = value; }
    }
}
