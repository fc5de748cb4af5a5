/*
 * A read-only command that shows the dockable pane with a fixed GUID if it is hidden and hides it
 * if it is shown.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

#region Namespace

namespace BriteRia
{
  /// <summary>
  /// The class is used to show or to hide the dockable window
  /// </summary>
  [Transaction(TransactionMode.ReadOnly)]
  public class ShowHideDockableWindow : IExternalCommand
  {
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      DockablePaneId dockableWindowId = new DockablePaneId(new Guid("{D67C470F-57A2-464F-9EE6-2317EE1DD814}"));
      DockablePane pane = commandData.Application.GetDockablePane(dockableWindowId);
      if (pane != null)
      {
        if (pane.IsShown())
        {
          pane.Hide();
        }
        else
        {
          pane.Show();
        }
      }
      // The command reports success even when no pane was returned.
      return Autodesk.Revit.UI.Result.Succeeded;
    }
  }
}

#endregion
