/*
 * Declares testi, a WPF Button subclass whose constructor only calls the base constructor.
 */
using System.IO.Compression;

using System.Windows.Controls;

using ElreRia;
using ProdLib_Common;
using CefSharp;
using System.Windows;
using SolriTia.ClientUI;
using System.Net.Sockets;
using MyLibrary;

namespace SolriTia.ClientUI
{
    public class testi : Button
    {
        public testi() : base()
        {
           

        }
    }


}
