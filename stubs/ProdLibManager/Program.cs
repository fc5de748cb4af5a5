// Stand-in for the library manager desktop program ("ProdLib Manager.exe", also started as "SolriTia Manager.exe"), which is not in the repo.
using System;
using System.IO;

namespace ProdLibManagerStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("Library manager stand-in started: " + Path.GetFileName(Environment.GetCommandLineArgs()[0])
                + " in " + Environment.CurrentDirectory + " with arguments [" + string.Join(" ", args) + "]");
        }
    }
}
