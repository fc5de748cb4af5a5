// Stand-in for the online search program ("ProdLib Online.exe", started by the plug-ins with "<software>*<version> <pipe name>"), which is not in the repo.
using System;

namespace ProdLibOnlineStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("ProdLib Online stand-in started with arguments [" + string.Join(" ", args) + "]");
        }
    }
}
