// Stand-in for the stand-alone catalogue program ("ProdLib.StandAlone.exe"), which is not in the repo.
using System;

namespace ProdLibStandAloneStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("ProdLib.StandAlone stand-in started with arguments [" + string.Join(" ", args) + "]");
        }
    }
}
