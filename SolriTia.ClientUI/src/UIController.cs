/*
 * Holds the chosen CAD software and the supplier name for the client UI. ShowUI has an empty body,
 * so calling it has no effect.
 */
using CefSharp;
using MyLibrary;
using SolriTia.ClientUI;
using SolriTia.UserManager;
using SolriTia.UserManager.View;
using ElreRia;
using ProdLib_Common;
using System.IO.Compression;
using CefSharp.WinForms;
using log4net;
using SolriTia.CADTools;

namespace SolriTia.ClientUI
{
    public class UIController
    {

        /// <summary>
        /// Stays AutoCAD unless a caller assigns CadSoftware.
        /// </summary>
        private ConstsAndEnums.CADSoftware _cadsoftware = ConstsAndEnums.CADSoftware.AutoCAD;
        /// <summary>
        /// Starts as an empty string until Supplier is assigned.
        /// </summary>
        private string _supplier = "";

        public ConstsAndEnums.CADSoftware CadSoftware { get => _cadsoftware; set => _cadsoftware = value; }
        public string Supplier { get => _supplier; set => _supplier = value; }

        public void ShowUI()
        {

        }

        

    }
}
