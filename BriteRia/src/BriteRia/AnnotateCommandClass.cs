/*
 * A Revit command that groups the elements in the active view by supplier and runs each supplier's
 * annotate extension DLL on its group. Suppliers come from schemas stored on family instances or
 * on element types. The extension path for each supplier comes from AnnotationsUtils, and its file
 * certificate is checked before the DLL is loaded. The first exported type implementing
 * IAnnotateExtension is created by reflection and its Execute method is invoked with the command
 * data and the element ids. The first certificate error, missing extension type or non-empty
 * result string stops the loop and fails the command with that text as the message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using ElreRia;
using ProdLib_Common;
using ProdLibExtensibleStorage;
#region Namespace

namespace BriteRia
{
  ///
  /// Shared annotate command
  ///
  [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
  [Autodesk.Revit.Attributes.Regeneration(RegenerationOption.Manual)]
  class AnnotateCommandClass : IExternalCommand
  {
    #region Methods

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet selElements)
    {
      Document doc = commandData.Application.ActiveUIDocument.Document;
      View activeView = doc.ActiveView;

      // check if element is ProdLib
      var schemaDbObject = new SchemaDbObject();
      var schemaAnnotateElement_Old = new SchemaAnnotateElement_Old();
      var schemaAnnotateElement = new SchemaAnnotateElement();

      // Get all Elements from the Active view
      IList<Element> viewElements =
        new FilteredElementCollector(doc, activeView.Id)
        .WhereElementIsNotElementType()
        .ToElements();

      // Key: SupplierGuid
      Dictionary<string, List<ElementId>> supplierItems = new Dictionary<string, List<ElementId>>();

      foreach (Element el in viewElements)
      {
        #region Handle supplier user instance schemas

        // Instance schemas only register the supplier key and add no element ids. A supplier found
        // only this way still gets its extension run, with an empty id list.
        if (el is FamilyInstance) // Allow instance annotation only for FamilyInstances - we never need those for Detail Components
        {
          // Get supplier data and collect objects for each supplier
          string supplierGuid = string.Empty;
          if (schemaAnnotateElement.Load(el) == true)
          {
            supplierGuid = schemaAnnotateElement.SupplierGuid;
          }
          else
          if (schemaAnnotateElement_Old.Load(el) == true) // Support for old objects
          {
            supplierGuid = schemaAnnotateElement_Old.SupplierGuid;
          }
          if (!string.IsNullOrEmpty(supplierGuid))
          {
            if (!supplierItems.ContainsKey(supplierGuid)) // Create a list of elements for each supplier
            {
              supplierItems.Add(supplierGuid, new List<ElementId>());
            }
          }
        }

        #endregion

        #region Handle type schemas

        // Elements whose type carries the DB object schema are collected only when their supplier
        // has an annotate extension path. The same element can also have registered a supplier
        // above.
        Element elType = SchemaBase.GetTypeElement(el);
        if (elType != null && schemaDbObject.Load(elType) && AnnotationsUtils.IsElementAnnotateReady(schemaDbObject.SupplierGuid, schemaDbObject.ItemGuid))
        {
          string supplierGuid = schemaDbObject.SupplierGuid;
          if (supplierItems.ContainsKey(supplierGuid))
          {
            supplierItems[supplierGuid].Add(el.Id);
          }
          else
          {
            supplierItems.Add(supplierGuid, new List<ElementId>() { el.Id });
          }
        }

        #endregion
      }

      #region Run Annotate extension for each supplier

      foreach (var item in supplierItems)
      {
        string supplierGuid = item.Key;
        List<ElementId> elementsIds = item.Value;
        string annotateExtDllPath = AnnotationsUtils.GetAnnotationsExtensionPath(supplierGuid);

        // Suppliers with no extension path are skipped silently rather than failing the command.
        if (!string.IsNullOrEmpty(annotateExtDllPath))
        {
          #region Verify signature

          try
          {
            // A certificate error ends the whole command at once, so suppliers later in the
            // dictionary are not processed.
            Helpers.VerifyFileCertificate(annotateExtDllPath, supplierGuid);
          }
          catch (Exception ex)
          {
            message = ex.Message;
            return Autodesk.Revit.UI.Result.Failed;
          }

          #endregion

          var asm = FileHelpers.LoadAssemblyOrUseLoaded(annotateExtDllPath);

          var allTypes = asm.GetExportedTypes();
          Type interfaceType = null;

          // The check needs the type to implement IAnnotateExtension exactly as an interface. Both
          // loops stop at the first matching type, so only one extension class per DLL is used.
          foreach (var type in allTypes)
          {
            foreach (var interfaceT in type.GetInterfaces())
            {
              if (interfaceT == typeof(IAnnotateExtension))
              {
                interfaceType = type;
                break;
              }
            }

            if (interfaceType != null)
            {
              // We found the interface.
              break;
            }
          }

          // We have now loaded the addon.
          string resultString = "";
          MethodInfo mInfo = null;
          if (interfaceType != null)
          {
            mInfo = interfaceType.GetMethod(nameof(IAnnotateExtension.Execute));
          }
          // END ADDON loading

          if (mInfo != null)
          {
            // Element ids are passed as their long values, one entry per collected id and in
            // collection order.
            var arg = new AnnotateEventArgsLong()
            {
              ElementsIdsLong = new List<long>(),
              View = activeView
            };
            foreach (ElementId elId in elementsIds)
            {
              arg.ElementsIdsLong.Add(elId.Value);
            }

            // The order must match the extension's Execute parameters: command data first, then
            // the event arguments.
            object[] mParam = { commandData, arg };

            try
            {
              // The extension type needs a public parameterless constructor. Otherwise
              // CreateInstance throws and the error is reported through the catch below.
              object obj = Activator.CreateInstance(interfaceType);
              resultString = (string)mInfo.Invoke(obj, mParam);
            }
            catch (Exception ex)
            {
              // Reflection wraps exceptions thrown inside Execute in a TargetInvocationException.
              // Walking InnerException collects every message in the chain, one per line, so the
              // extension's own error text is not lost.
              string errMessages = "";
              var currentEx = ex;
              while (currentEx != null)
              {
                errMessages += currentEx.Message + "\n";
                currentEx = currentEx.InnerException;
              }
              resultString = $"Error in {nameof(IAnnotateExtension.Execute)}()-method. File: {annotateExtDllPath}, Message: \n{errMessages}";
            }
          }
          else
          {
            resultString = $"Could not found Annotations extension for elements of supplier {supplierGuid}";
          }
          // A null or empty return counts as success. Any other text is treated as an error and
          // returned as the command message.
          if (!string.IsNullOrEmpty(resultString))
          {
            message = resultString;
            return Autodesk.Revit.UI.Result.Failed;
          }
        }
      }
      #endregion

      return Autodesk.Revit.UI.Result.Succeeded;
    }

    #endregion
  }

}

#endregion
