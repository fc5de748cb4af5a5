using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;

using ProdLibExtensibleStorage;
using ProdLib_Common;
using DaldeVo;
using ElreRia;

#region Namespace

namespace BriteRia
{
  /// 
  /// Main command class of whole Revit extension application. All commands are stared from here.
  ///
  public abstract class AbstractCommandClass : IExternalCommand
  {
    #region Fields and Properties

    public static AbstractCommandClass _currentCommandClassInstance;
    private UIDocument _uiDoc;
    public InsertRequestEventArgs _insertInProgress = null;

    ///
    /// External command data as retrieved from Revit at the begining of execution.
    ///
    public ExternalCommandData CommandData { get; private set; }

    ///
    /// Revit application instance that is the target of the command.
    ///
    public UIApplication UIApp { get; private set; }

    ///
    /// Document where does the command operates.
    ///
    public UIDocument UIDoc
    {
      get
      {
        try {
          // A stored document that was closed may throw on access; either case falls back to the
          // currently active document.
          if (_uiDoc.Document == null) {
            _uiDoc = UIApp.ActiveUIDocument;
          }
        }
        catch (Exception) {
          _uiDoc = UIApp.ActiveUIDocument;
        }
        return _uiDoc;
      }
    }

    #endregion

    #region Methods

    public abstract Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);

    public abstract void OnInsertRequested(InsertRequestEventArgs e);

    public abstract void AfterInsertRequested(List<ElementId> addedElements, InsertRequestEventArgs e);

    public abstract void OnCADEXtensionRequested(object sender, CADRequestEventArgs e);

    ///
    /// Sets the command's Revit entry point.
    ///
    /// The external command data.
    public bool SetCommandEntryPoint(ExternalCommandData cd = null)
    {
      // Without new command data the previous application is reused, refreshing only the active
      // document.
      if (cd != null)
      {
        CommandData = cd;
        UIApp = cd.Application;
      }
      if (UIApp != null)
      {
        _uiDoc = UIApp.ActiveUIDocument;
      }
      // Returns false when there is no active document, for example when no project is open.
      return _uiDoc != null;
    }


    #endregion
  }
}

#endregion
