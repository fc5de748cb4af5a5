/*
 * Collects the settings for a Revit ribbon push button and turns them into PushButtonData bound to
 * a command class in the assembly that contains this code. It also defines an availability class
 * that enables a command only while a particular supplier dataset file exists on disk.
 */
using System;
using System.Drawing;
using System.Reflection;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using DaldeVo;

#region Namespace

namespace BriteRia
{
  ///
  /// Command for creating a Revit UI button for ProdLib
  ///
  public class PushButtonCreator
  {
    #region Constructors

    public PushButtonCreator(string name, string commandClassFullName)
    {
      // The long description defaults to the button name until a caller overrides it.
      Name = LongDescription = name;
      this.CommandClassFullName = commandClassFullName;
    }

    #endregion

    #region Properties

    public string Name { get; set; }
    public string LongDescription { get; set; }
    public string ToolTipDescription { get; set; }

    public Bitmap ImageRes { get; set; }
    public Bitmap LargeImageRes { get; set; }
    public Bitmap ToolTipImageRes { get; set; }
    public string CommandClassFullName { get; set; }
    public string CommandAvailabilityClassFullName { get; set; }

    public ContextualHelp ContextualHelp { get; set; }

    #endregion

    #region Methods

    public PushButtonData CreateButtonData()
    {
      // The button's command class is resolved in the assembly containing this code, so
      // CommandClassFullName must name a type in it.
      var dllPath = Assembly.GetExecutingAssembly().Location;

      var pbd = new PushButtonData(Name, Name, dllPath, CommandClassFullName);
      if (ContextualHelp != null)
      {
        pbd.SetContextualHelp(ContextualHelp);
      }

      // The tooltip is set only when one was given, leaving Revit's default otherwise.
      if (ToolTipDescription != null)
        pbd.ToolTip = ToolTipDescription;
      pbd.LongDescription = LongDescription;
      pbd.LargeImage = UIHelpers.ImageToImageSource(LargeImageRes);
      pbd.Image = UIHelpers.ImageToImageSource(ImageRes);
      pbd.ToolTipImage = UIHelpers.ImageToImageSource(ToolTipImageRes);
      pbd.AvailabilityClassName = CommandAvailabilityClassFullName;

      return pbd;
    }

    #endregion
  }

  public class BuildUpCommandClass_Available : IExternalCommandAvailability
  {
    public bool IsCommandAvailable(
  UIApplication uiApp,
  CategorySet catSet)
    {
      try
      {
        // Any exception while building the path or checking the file makes the command unavailable
        // instead of propagating.
        return System.IO.File.Exists(ElreRia.Helpers.GetSupplierDatasetPath("Supplier_BuildUp"));
      }
      catch (Exception)
      {
      }

      return false;
    }
  }
}

#endregion
