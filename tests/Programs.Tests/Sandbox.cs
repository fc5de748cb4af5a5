using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using ProdLib_Common;
using Xunit;

namespace Programs.Tests
{
    /// <summary>
    /// The programs share Mono's machine registry folder and the web stand-in of this run, so the tests
    /// run one at a time, in this collection, which ends both afterwards.
    /// </summary>
    [CollectionDefinition("Programs")]
    public sealed class ProgramsRun : ICollectionFixture<ProgramsRun>, IDisposable
    {
        public void Dispose() => Sandbox.EndRun();
    }

    /// <summary>
    /// A user's machine for one test: a home folder (Mono keeps LocalApplicationData, ApplicationData,
    /// Desktop and the user registry under it) whose LocalSettings.json points the data folder at
    /// DataRoot, with an Addresses.xml that sends every web call to the web stand-in. The programs
    /// run from build/ under mono, as a user starts them.
    /// </summary>
    public sealed class Sandbox : IDisposable
    {
        public static readonly string Build = Path.Combine(FindRepo(), "build");
        static readonly string MachineRegistry = Path.Combine(Path.GetTempPath(), "ProgramsTests_registry_" + Process.GetCurrentProcess().Id);
        static readonly Lazy<int> WebPort = new Lazy<int>(StartWebServer);
        /// <summary>The folder the web stand-in serves.</summary>
        public static readonly string Www = Path.Combine(Path.GetTempPath(), "ProgramsTests_www_" + Process.GetCurrentProcess().Id);

        public readonly string Root = Path.Combine(Path.GetTempPath(), "ProgramsTests_" + Guid.NewGuid().ToString("N"));
        public string Home => Path.Combine(Root, "home");
        public string DataRoot => Path.Combine(Root, "data");
        /// <summary>The ProdLib data folder (GetDataFolderPath).</summary>
        public string Data => Path.Combine(DataRoot, "ProdLib");

        static Sandbox()
        {
            // Mono's registry emulation keeps the machine hives here, for this process and the programs.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", MachineRegistry);
        }

        static Process _server;

        public static void EndRun()
        {
            try { _server?.Kill(); } catch { }
            foreach (string folder in new[] { MachineRegistry, Www })
                try { Directory.Delete(folder, true); } catch { }
        }

        /// <summary>Whether the program shows a WinForms window.</summary>
        public bool Display;

        public Sandbox(bool web = false)
        {
            Write(Path.Combine(Home, ".local", "share", "ProdLib", "LocalSettings.json"), JsonHelpers.Serialize(new CommonHelpers.LocalSettings { DataFolderPath = DataRoot }));
            Directory.CreateDirectory(Path.Combine(Home, ".local", "share", "SolriTia"));
            Directory.CreateDirectory(Path.Combine(Home, "Desktop"));
            string server = "http://127.0.0.1:" + (web ? WebPort.Value : 9);
            Write(Path.Combine(Data, "Addresses.xml"), "<addresses><GetDatabase>" + server + "/GetDatabase</GetDatabase><GetFile>" + server + "/GetFile</GetFile>"
                + "<DownloadWebPage>" + server + "/GetFile</DownloadWebPage><GetLatestProdLibDatasetHash>" + server + "/GetDatasetHash</GetLatestProdLibDatasetHash>"
                + "<GetLatestSoftwareVersions>" + server + "/software</GetLatestSoftwareVersions><StandaloneFileUpdaterWebPath>" + server + "</StandaloneFileUpdaterWebPath></addresses>");
        }

        public void Dispose()
        {
            try { Directory.Delete(Root, true); } catch { }
        }

        public static string Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Runs build/exe (or an exe copied elsewhere, finding its libraries in build/) under mono with
        /// this sandbox's home and registry; returns the exit code and what it printed.
        /// </summary>
        public (int Code, string Output) Run(string exe, params string[] args)
        {
            string arguments = string.Join(" ", new[] { Path.Combine(Build, exe) }.Concat(args).Select(a => "'" + a.Replace("'", "'\\''") + "'"));
            // A WinForms window needs a display: CI gives one, else xvfb-run starts one for the program.
            bool xvfb = Display && string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"));
            var info = new ProcessStartInfo(xvfb ? "xvfb-run" : "mono", (xvfb ? "-a mono " : "") + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Root,
            };
            foreach (string name in info.EnvironmentVariables.Keys.Cast<string>().Where(n => n.StartsWith("XDG_")).ToList())
                info.EnvironmentVariables.Remove(name);
            info.EnvironmentVariables["HOME"] = Home;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = MachineRegistry;
            // The libraries from build/, and the WPF runtime stand-in for the jobs whose methods name WPF types.
            info.EnvironmentVariables["MONO_PATH"] = Build + Path.PathSeparator + Path.GetFullPath(Path.Combine(Build, "..", "stubs", "WPF", "bin"));
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(120000), exe + " did not end");
                return (process.ExitCode, output);
            }
        }

        /// <summary>
        /// Replaces a machine registry key (and its tree) by one with these values.
        /// </summary>
        public static void SetKey(RegistryKey hive, string key, params (string Name, object Value)[] values)
        {
            hive.DeleteSubKeyTree(key, false);
            using (RegistryKey created = hive.CreateSubKey(key))
                foreach (var value in values)
                    created.SetValue(value.Name, value.Value);
        }

        static string FindRepo()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "ProdLib.sln")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }

        /// <summary>
        /// The web stand-in (stubs/WebServer) on a free port, serving Www, for the whole run.
        /// </summary>
        static int StartWebServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string www = Www;
            Directory.CreateDirectory(www);
            var info = new ProcessStartInfo("mono", "'" + Path.Combine(Build, "WebServer.exe") + "' " + port + " '" + www + "'") { UseShellExecute = false, RedirectStandardOutput = true };
            _server = Process.Start(info);
            Assert.StartsWith("Serving", _server.StandardOutput.ReadLine());
            _server.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
            return port;
        }
    }
}
