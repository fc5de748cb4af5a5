/*
 * A Revit external command with manual transaction and regeneration modes. Execute passes its
 * arguments, including the by-ref message, unchanged to the inherited ExecuteImpl, so the
 * command's behaviour comes from AbstractCommandClassForSupplier.
 */
using System.Collections.Concurrent;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using ElreRia;
using DaldeVo;


#region Namespace

namespace BriteRia
{
  ///
  /// Generic Revit Command Class
  ///
  [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
  [Autodesk.Revit.Attributes.Regeneration(RegenerationOption.Manual)]
  public class CommandClass : AbstractCommandClassForSupplier
  {
    #region Methods

    ///
    /// Executes the invokes actions based on user interaction with ProdLib
    ///
    public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
      return ExecuteImpl(commandData, ref message, elements);
    }

    #endregion
  }
}

#endregion
