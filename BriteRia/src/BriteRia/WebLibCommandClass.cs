using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SolriTia.IPCCommon;
using ElreRia;
using ProdLib_Common;
using MelsaZa;
using ProdLibExtensibleStorage;
using System.Windows;

namespace BriteRia
{
	[Transaction(TransactionMode.Manual)]
	[Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
	public class WebLibCommandClass : AbstractCommandClass
	{
		/// <summary>
		/// Static, so one remote app instance is shared by all runs of the command.
		/// </summary>
		public static WebLibRemoteApp _remoteApp = new WebLibRemoteApp();

		public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			// If the previous instance cannot be closed, the command fails without opening a new
			// one.
			if (!IPCWrapper_WebLib.CloseLastInstance()) return Result.Failed;
			_currentCommandClassInstance = this;
			SetCommandEntryPoint(commandData);
			OpenWebLib();
			return Result.Succeeded;
		}

		public override void OnInsertRequested(InsertRequestEventArgs e)
		{
			InsertEditTools.OnInsertRequested(e, this);
		}

		public override void AfterInsertRequested(List<ElementId> addedElements, InsertRequestEventArgs e)
		{
			// ReOpenUIAfterInsert is set before the shared after-insert handling runs.
			if (_insertInProgress != null)
				_insertInProgress.ReOpenUIAfterInsert = true;
			InsertEditTools.AfterInsertRequested(addedElements, _insertInProgress, this);
		}

		public override void OnCADEXtensionRequested(Object sender, CADRequestEventArgs e)
		{
		}

		private HashSet<ElementId> _previousSelection = new HashSet<ElementId>();

		private void OpenWebLib()
		{
			var invoker = new WebLibInvoker(this);
			_remoteApp.Open(invoker);
			// Reset so the first selection after opening is always sent, even if it equals the one
			// last sent to a previous process.
			_previousSelection = new HashSet<ElementId>();
			if (ApplicationClass.EnableNewRevitFeatures && ApplicationClass._uiapp != null)
			{
				// Removing before adding keeps exactly one subscription when the command runs
				// repeatedly.
				ApplicationClass._uiapp.SelectionChanged -= OnRevitSelectionChanged;
				ApplicationClass._uiapp.SelectionChanged += OnRevitSelectionChanged;
				var uiDoc = ApplicationClass._uiapp.ActiveUIDocument;
				// Sends the current selection right away instead of waiting for the next change.
				if (uiDoc != null)
					SendSelectionChanged(uiDoc.Selection.GetElementIds(), uiDoc.Document);
			}
		}

		private void OnRevitSelectionChanged(object sender, Autodesk.Revit.UI.Events.SelectionChangedEventArgs e)
		{
			SendSelectionChanged(e.GetSelectedElements(), e.GetDocument());
		}

		private void SendSelectionChanged(ICollection<ElementId> currentSelectionIds, Document doc)
		{
			// Once the remote process is gone, the handler detaches itself so later selection
			// changes do no work.
			if (IPCServerProcess.GetProcess(_remoteApp._processId) == null)
			{
				if (ApplicationClass._uiapp != null)
					ApplicationClass._uiapp.SelectionChanged -= OnRevitSelectionChanged;
				return;
			}

			var currentSelection = new HashSet<ElementId>(currentSelectionIds);
			// An unchanged selection is not resent. SetEquals ignores order.
			if (currentSelection.SetEquals(_previousSelection))
				return;

			_previousSelection = currentSelection;

			var selectedElements = new List<SelectedElementInfo>();
			foreach (var elemId in currentSelection)
			{
				var elem = doc.GetElement(elemId);
				// Ids that no longer resolve to an element are skipped.
				if (elem == null) continue;

				var info = new SelectedElementInfo
				{
					RevitCategory = elem.Category?.Name ?? elem.GetType().Name
				};

				var (supplierGuid, itemGuid, classificationGuids) = GetElementClassificationInfo(elem);
				info.SupplierGUID = supplierGuid;
				info.ItemGUID = itemGuid;
				info.ClassificationGUIDs = classificationGuids;

				// Skip unmatched elements (no ProdLib data and no classification mapping)
				if (info.ClassificationGUIDs == null) continue;

				selectedElements.Add(info);
			}

			try
			{
				// The new selection is already stored even when nothing is sent, so deselecting
				// everything sends no message.
				if (selectedElements.Count > 0)
				{
					_remoteApp._server.Send(new IPCCall("", "SelectionChanged", new IPCValue(selectedElements)), false);
				}
			}
			catch (Exception)
			{
				// On a failed send the cache is cleared and the handler detached. ShowWebLib or a
				// new command run reattaches it.
				_previousSelection.Clear();
				if (ApplicationClass._uiapp != null)
					ApplicationClass._uiapp.SelectionChanged -= OnRevitSelectionChanged;
			}
		}

		public void HideWebLib()
		{
			_remoteApp.Hide();
		}

		public void ShowWebLib()
		{
			if (ApplicationClass.EnableNewRevitFeatures && ApplicationClass._uiapp != null)
			{
				ApplicationClass._uiapp.SelectionChanged -= OnRevitSelectionChanged;
				ApplicationClass._uiapp.SelectionChanged += OnRevitSelectionChanged;
			}
			_remoteApp.Show();
		}

		public static void HandleRevitExtensionChange(InsertRequestEventArgs e, Autodesk.Revit.UI.UIApplication uiApp)
		{
			// Update fields are reset so that the no-match path queues a plain insert.
			e.UpdateMode = false;
			e.SelectedObjectIdLong = 0;
			e.SelectedObjectId = 0;

			var uiDoc = uiApp?.ActiveUIDocument;
			var matchedIds = new List<ElementId>();

			// Get the hovered node's classification GUIDs
			var matchClassificationGUIDs = GetMatchClassificationGUIDs(e.ItemGUID);

			if (uiDoc != null && matchClassificationGUIDs != null && matchClassificationGUIDs.Count > 0)
			{
				var doc = uiDoc.Document;
				// Compute once per drag-over: placement type of the hovered family (null for walls/floors/etc.)
				FamilyPlacementType? incomingPlacementType =
					(e.StructuralType == ConstsAndEnums.StructuralTypes.Column ||
					 e.StructuralType == ConstsAndEnums.StructuralTypes.Beam ||
					 e.StructuralType == ConstsAndEnums.StructuralTypes.StructuralFraming)
						? GetFamilyPlacementType(doc, e.FullFilename)
						: (FamilyPlacementType?)null;

				// Only elements selected at drag-over time are swap candidates.
				var selectedIds = uiDoc.Selection.GetElementIds();
				foreach (var elemId in selectedIds)
				{
					var elem = doc.GetElement(elemId);
					if (elem == null) continue;

					var elemMatchClassificationGUIDs = GetElementMatchClassificationGUIDs(elem);
					if (elemMatchClassificationGUIDs == null) continue;

					// Match: element's classifications overlap with hovered node's classifications
					if (!matchClassificationGUIDs.Intersect(elemMatchClassificationGUIDs).Any()) continue;

					// Compatibility: element's structural type and placement type must match the hovered family
					if (!IsSwapCompatible(elem, e.StructuralType, incomingPlacementType)) continue;

					matchedIds.Add(elemId);
				}
			}

			if (matchedIds.Count == 0)
			{
				// No match — queue normal insert action
				ApplicationClass.ProcessActions.Enqueue(new ActionInformation(null,
					ActionInformation.Actions.RedrawInsertPreview, e));
			}
			else
			{
				// One swap per matched element — each gets its own event args
				foreach (var matchedId in matchedIds)
				{
					// Each queued action gets its own args object because actions run later. A
					// shared object would leave every action with the last element's id.
					var clonedArgs = CloneInsertRequestEventArgs(e);
					clonedArgs.UpdateMode = true;
					clonedArgs.SelectedObjectIdLong = matchedId.Value;
					clonedArgs.SelectedObjectId = (int)matchedId.Value;
					ApplicationClass.ProcessActions.Enqueue(new ActionInformation(null,
						ActionInformation.Actions.RedrawInsertPreview, clonedArgs));
				}
			}
		}

		/// <summary>
		/// Returns true if the element's StructuralType and family placement type are compatible
		/// with the hovered class's StructuralType and placement type.
		/// </summary>
		private static bool IsSwapCompatible(Element elem,
			ConstsAndEnums.StructuralTypes structuralType,
			FamilyPlacementType? incomingPlacementType)
		{
			// Only the listed structural types can be swapped; any other value is incompatible.
			switch (structuralType)
			{
				case ConstsAndEnums.StructuralTypes.Column:
				case ConstsAndEnums.StructuralTypes.Beam:
				case ConstsAndEnums.StructuralTypes.StructuralFraming:
					// Framing-type swaps need a family instance and a known incoming placement
					// type, and the two placement types must be equal.
					if (!(elem is FamilyInstance fi) || incomingPlacementType == null) return false;
					return fi.Symbol.Family.FamilyPlacementType == incomingPlacementType.Value;

				case ConstsAndEnums.StructuralTypes.Wall:
					return elem is Wall;

				case ConstsAndEnums.StructuralTypes.Floor:
					return elem is Floor;

				case ConstsAndEnums.StructuralTypes.Roof:
					return elem is RoofBase;

				case ConstsAndEnums.StructuralTypes.Ceiling:
					return elem is Ceiling;

				default:
					return false;
			}
		}

		/// <summary>
		/// Returns the FamilyPlacementType of the hovered class by looking at the family with the same name
		/// already loaded in the Revit document. Falls back to loading the RFA if not yet loaded.
		/// Returns null if the placement type cannot be determined.
		/// </summary>
		private static FamilyPlacementType? GetFamilyPlacementType(Document doc, string fullFilename)
		{
			// Families are matched by name only, taken from the file name without extension, so
			// "Beam 200.rfa" looks for "Beam 200". The first family with that name wins.
			var familyName = Path.GetFileNameWithoutExtension(fullFilename);
			var existingFamily = new FilteredElementCollector(doc)
				.OfClass(typeof(Family))
				.Cast<Family>()
				.FirstOrDefault(f => f.Name == familyName);
			if (existingFamily != null)
				return existingFamily.FamilyPlacementType;

			// Family not loaded yet - load it to determine placement type, then keep it loaded in the project
			// (DU-38155: leaving the family in the project is preferable so the user can re-use it without reloading).
			try
			{
				// LoadFamily modifies the document, so it runs in its own transaction. The
				// transaction is rolled back when loading reports failure.
				using var t = new Transaction(doc, "ProdLib: load family to check placement type");
				t.Start();
				if (doc.LoadFamily(fullFilename, out var loadedFamily) && loadedFamily != null)
				{
					t.Commit();
					return loadedFamily.FamilyPlacementType;
				}
				t.RollBack();
			}
			catch (Exception) { }
			// Any exception while loading also yields null, which makes framing swaps
			// incompatible.
			return null;
		}

		/// <summary>
		/// Returns the GUIDs of a node's leaf classifications (those that are no other classification's parent).
		/// Returns null if there are none.
		/// </summary>
		private static List<string> GetClassificationGUIDsForItem(string itemGUID)
		{
			if (string.IsNullOrEmpty(itemGUID)) return null;
			var classifications = Generator.GetNodeClassifications(itemGUID);
			if (classifications == null || classifications.Count == 0) return null;
			// Keeps only leaf classifications, meaning no other entry in the same list names them
			// as parent. For A (no parent), B (parent A) and C (parent B), only C is kept. The
			// check is quadratic in the list size.
			var guids = classifications
				.Where(c => c.GUID != null && !classifications.Any(other => other.ParentGUID == c.GUID))
				.Select(c => c.GUID).ToList();
			return guids.Count > 0 ? guids : null;
		}

		/// <summary>
		/// Returns the GUIDs of a node's classifications that have a parent classification.
		/// Used for matching selected elements in the Revit extension. Returns null if there are none.
		/// </summary>
		private static List<string> GetMatchClassificationGUIDs(string itemGUID)
		{
			if (string.IsNullOrEmpty(itemGUID)) return null;
			var classifications = Generator.GetNodeClassifications(itemGUID);
			if (classifications == null || classifications.Count == 0) return null;
			// Any classification with a non-empty parent qualifies, so intermediate levels count
			// too. For the same A, B, C list this gives B and C, and only the root A is excluded.
			var guids = classifications
				.Where(c => c.GUID != null && !string.IsNullOrEmpty(c.ParentGUID))
				.Select(c => c.GUID).ToList();
			return guids.Count > 0 ? guids : null;
		}

		private static List<string> GetElementMatchClassificationGUIDs(Element elem)
		{
			var storage = new SchemaDbObject();
			if (storage.HasEntity(elem) && storage.Load(elem))
			{
				// An item element whose item has no parented classifications returns null here. It
				// does not fall back to the category mapping.
				if (storage.Type == SchemaDbObject.TypeItems)
					return GetMatchClassificationGUIDs(storage.ItemGuid);
			}
			var upccGuid = ClassificationLookup.GetGUIDForRevitCategory(elem.Category?.Name ?? elem.GetType().Name);
			return upccGuid != null ? new List<string> { upccGuid } : null;
		}

		/// <summary>
		/// Extracts classification info from a Revit element using a two-tier match strategy:
		/// 1. If the element has ProdLib ExtensibleStorage data, use those GUIDs
		/// 2. Otherwise, map the Revit category name to a classification GUID
		/// </summary>
		private static (string SupplierGUID, string ItemGUID, List<string> ClassificationGUIDs)
			GetElementClassificationInfo(Element elem)
		{
			// Tier 1: Check if element was inserted by ProdLib (has ExtensibleStorage)
			var storage = new SchemaDbObject();
			if (storage.HasEntity(elem) && storage.Load(elem))
			{
				// An item element with no leaf classifications gets a null list, so the selection
				// sender skips it even though it has item data.
				if (storage.Type == SchemaDbObject.TypeItems)
				{
					var classGuids = GetClassificationGUIDsForItem(storage.ItemGuid);
					return (storage.SupplierGuid, storage.ItemGuid, classGuids);
				}
			}

			// Tier 2: Revit native element — map category to classification GUID
			var categoryName = elem.Category?.Name ?? elem.GetType().Name;
			var upccGuid = ClassificationLookup.GetGUIDForRevitCategory(categoryName);
			return upccGuid != null
				? (null, null, new List<string> { upccGuid })
				: (null, null, null);
		}

		private static InsertRequestEventArgs CloneInsertRequestEventArgs(InsertRequestEventArgs e)
		{
			// UpdateMode and the two selected-id fields are not copied; the caller sets them on
			// each clone.
			return new InsertRequestEventArgs
			{
				FullFilename = e.FullFilename,
				AlternativeType = e.AlternativeType,
				TypeName = e.TypeName,
				SupplierGUID = e.SupplierGUID,
				SupplierName = e.SupplierName,
				ItemGUID = e.ItemGUID,
				PropertyValueInfos = e.PropertyValueInfos,
				SetProperties = e.SetProperties,
				StructuralType = e.StructuralType,
				GenerateUniqueTypeName = e.GenerateUniqueTypeName,
				ProdLibID = e.ProdLibID,
				ProdLibLink = e.ProdLibLink,
				UpdateModeEnabled = e.UpdateModeEnabled,
				ExternalApplicationName = e.ExternalApplicationName,
				UItab = e.UItab,
				ReOpenUIAfterInsert = e.ReOpenUIAfterInsert,
				EnableDoNotSetCADParametersForAttachment = e.EnableDoNotSetCADParametersForAttachment,
				AttachementName = e.AttachementName,
				Lang = e.Lang
			};
		}
	}

	public class SelectedElementInfo
	{
		public string SupplierGUID { get; set; }
		public string ItemGUID { get; set; }
		public string RevitCategory { get; set; }
		public List<string> ClassificationGUIDs { get; set; }
	}

	public static class ClassificationLookup
	{
		/// <summary>
		/// Keys are Revit category names and values are classification names. Lookup ignores case.
		/// </summary>
		static readonly Dictionary<string, string> _aliases =
			new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
			{
				["Walls"] = "Wall Build Ups",
				["Furniture"] = "Furniture & Appliances",
				["Structural Framing"] = "Beams & Joists",
				["Structural Columns"] = "Columns",
				["Stairs"] = "Stairs & Ladders",
				["Floors"] = "Floor Build Ups",
			};

		static Dictionary<string, string> _detailedGuidsByName = null;

		static bool EnsureLoaded()
		{
			// The name map is built once and cached. If AllClassifications is null, nothing is
			// cached and the next call tries again.
			if (_detailedGuidsByName != null) return true;

			var all = Generator.AllClassifications;
			if (all == null) return false;

			var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (var c in all)
			{
				// Entries without a name are dropped, and for duplicate names (case-insensitive)
				// the first classification wins.
				if (!string.IsNullOrEmpty(c.Name) && !dict.ContainsKey(c.Name))
					dict[c.Name] = c.GUID;
			}
			_detailedGuidsByName = dict;
			return true;
		}

		/// <summary>
		/// Maps a Revit category name to the GUID of the classification with a matching name
		/// found in the current library data. Returns null if not found.
		/// </summary>
		public static string GetGUIDForRevitCategory(string revitCategory)
		{
			if (string.IsNullOrEmpty(revitCategory)) return null;
			if (!EnsureLoaded()) return null;

			// Try alias first (handles naming differences like "Structural Framing" → "Beams & Joists")
			if (_aliases.TryGetValue(revitCategory, out var detailedName))
			{
				// When an alias's target name is missing, lookup falls through to the exact
				// category name.
				if (_detailedGuidsByName.TryGetValue(detailedName, out var aliasGuid))
					return aliasGuid;
			}

			// Exact name match against the classifications
			if (_detailedGuidsByName.TryGetValue(revitCategory, out var guid))
				return guid;

			return null;
		}
	}

	/// <summary>
	/// Handles incoming calls from the ProdLib Online app inside Revit.
	/// </summary>
	class WebLibInvoker : IPCGenericInvoker
	{
		WebLibCommandClass _commandClass;

		public WebLibInvoker(WebLibCommandClass commandClass)
		{
			_commandClass = commandClass;
		}

		public override IPCResponse Invoke(IPCCall call)
		{
			try
			{
				switch (call.Member)
				{
					case "OnInsertRequested":
						// Every request needs an InsertRequestEventArgs as its first argument.
						// Anything else is reported through the catch below.
						var insertArgs = call.Args.At(0).Value as InsertRequestEventArgs;
						if (insertArgs == null) throw new Exception("OnInsertRequested with null arg.");
						_commandClass.HideWebLib();
						var insertAction = ApplicationClass.EnableNewRevitFeatures
							? ActionInformation.Actions.InsertObjectDWGWithoutLayerMapping
							: ActionInformation.Actions.RedrawInsertPreview;
						ApplicationClass.ProcessActions.Enqueue(new ActionInformation(null, insertAction, insertArgs));
						break;

					case "OnExportRequested":
						var exportArgs = call.Args.At(0).Value as InsertRequestEventArgs;
						if (exportArgs == null) throw new Exception("OnExportRequested with null arg.");
						_commandClass.HideWebLib();
						ApplicationClass.ProcessActions.Enqueue(new ActionInformation(null, ActionInformation.Actions.RedrawInsertPreview, exportArgs));
						break;

					case "OnOpenRequested":
						var openArgs = call.Args.At(0).Value as InsertRequestEventArgs;
						if (openArgs == null) throw new Exception("OnOpenRequested with null arg.");
						var proc = new Process();
						proc.StartInfo = new ProcessStartInfo(openArgs.FullFilename);
						proc.StartInfo.CreateNoWindow = false;
						// Shell execute opens the file with its associated application, so it need
						// not be an executable.
						proc.StartInfo.UseShellExecute = true;
						proc.Start();
						break;

					default:
						throw new Exception("Unsupported call type: " + call.Member);
				}
				return new IPCResponse();
			}
			catch (Exception ex)
			{
				// Errors are shown to the user and an empty response is still returned, so the
				// caller never receives an exception.
				MessageBox.Show("Call from WebLib error: " + ex.Message);
				return new IPCResponse();
			}
		}
	}

	/// <summary>
	/// Manages the ProdLib Online process lifecycle inside Revit.
	/// It communicates with Revit via Named Pipes.
	/// </summary>
	public class WebLibRemoteApp
	{
		public IPCClientServerNamedPipe _server;
		public IPCGenericInvoker _invoker;
		/// <summary>
		/// 0 means no process is tracked.
		/// </summary>
		public int _processId = 0;

		public string _currentSoftware = "Revit";

		public string _processName = "ProdLib Online";
		public IntPtr _webLibHwnd = IntPtr.Zero;

		public void Kill()
		{
			var proc = IPCServerProcess.GetProcess(_processId);
			if (proc != null)
				IPCServerProcess.Kill(proc);
			_processId = 0;
		}

		public void Open(IPCGenericInvoker invoker)
		{
			// Any process from a previous Open is ended first, so each instance tracks at most one
			// process.
			Kill();

			// The pipe name is software plus CAD version, lowercased with spaces removed, then "_"
			// and 32 hex digits. Every Open therefore gets a fresh pipe, and the client pipe adds
			// "-client".
			var hash = (_currentSoftware + ApplicationClass.CADVersion).Replace(" ", "").ToLower() + "_" +
					   Guid.NewGuid().ToString("N");
			var pipeNameClient = hash + "-client";
			_server?.StopServer();
			_invoker = invoker;
			_server = new IPCClientServerNamedPipe(pipeNameClient, hash);
			// The server runs before the process starts, since the process receives the pipe name
			// as an argument.
			_server.RunServer(_invoker, true);

			var finalDirectoryPath = ProdLibOnlineFolderPath;
			var exePath = FileHelpers.PathCombine(finalDirectoryPath, "\\ProdLib Online.exe");
			if (File.Exists(exePath))
			{
				var proc = new Process();
				proc.StartInfo.FileName = exePath;
				proc.StartInfo.WorkingDirectory = finalDirectoryPath;

				// The arguments are software and version joined by "*", then a space and the pipe
				// name.
				var needToCut = _currentSoftware + "*" + ApplicationClass.CADVersion;
				proc.StartInfo.Arguments = needToCut + " " + hash;
				proc.Start();
				_processId = proc.Id;
			}
			else
			{
				MessageBox.Show("Could not find " + exePath, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}

			// Electron's GPU/renderer processes have their own PIDs, so the top-level window is NOT
			// owned by _processId. Wait briefly for the main window to appear, then parent it to
			// Revit's main window handle.
			_webLibHwnd = ProcessTools.GetWindowHandleFromProcessId(_processId, 10000);
			if (_webLibHwnd == IntPtr.Zero)
				_webLibHwnd = ProcessTools.GetWindowHandleFromProcessName(_processName, 5000);
			if (_webLibHwnd == IntPtr.Zero)
				_webLibHwnd = ProcessTools.GetWindowHandleFromWindowTitleContains(_processName);
			// The window is parented only when both handles are known.
			if (_webLibHwnd != IntPtr.Zero && ApplicationClass._mainWndHandle != IntPtr.Zero)
				ProcessTools.SetParentWindow(_webLibHwnd, ApplicationClass._mainWndHandle);
		}

		public void Hide()
		{
			// Hide and Show do nothing until a window handle has been found.
			if (_webLibHwnd != IntPtr.Zero)
				ProcessTools.ShowWindow(_webLibHwnd, ProcessTools.SW_HIDE);
		}

		public void Show()
		{
			if (_webLibHwnd != IntPtr.Zero)
				ProcessTools.ShowWindow(_webLibHwnd, ProcessTools.SW_SHOWNOACTIVATE);
		}
		public string ProdLibOnlineFolderPath
		{
			get
			{
				// Search order is the online library folder next to the assembly, then in its
				// parent, then two local build output folders. The last candidate is returned even
				// if it does not exist.
				var libPath = Path.Combine(Helpers.AssemblyDirectory, "ProdLib.Online");
				if (!Directory.Exists(libPath))
				{
					var parentDir = Directory.GetParent(Helpers.AssemblyDirectory)?.FullName;
					if (parentDir != null)
						libPath = Path.Combine(parentDir, "ProdLib.Online");
				}
				if (!Directory.Exists(libPath)) //Debug version from local development
					libPath = Path.GetFullPath(Path.Combine(Helpers.AssemblyDirectory, @"..\..\..\..\ProdLib.Online\dist\win-unpacked"));
				if (!Directory.Exists(libPath)) //Release build from local development
					libPath = Path.GetFullPath(Path.Combine(Helpers.AssemblyDirectory, @"..\..\..\..\ProdLib.Online\release\win-unpacked"));
				return libPath;
			}
		}
	}
}
