// Stand-in for the maker's web server (datasets, files, update manifests, version files, log uploads): an HttpListener on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace WebServer
{
    /// <summary>
    /// Serves one folder: suppliers/&lt;guid&gt;/SupplierData.xml with the supplier's files under
    /// suppliers/&lt;guid&gt;/files (in the folder tree of the dataset's Folders table), the main
    /// dataset SolriTiaData.xml, the update folders (standalone_*), any other file by its path,
    /// and stores the uploaded logs under logs/.
    /// Usage: WebServer.exe [port (5080)] [folder (the current one)]
    /// </summary>
    public static class Program
    {
        static string _root;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            _root = Path.GetFullPath(args.Length > 1 ? args[1] : ".").TrimEnd(Path.DirectorySeparatorChar);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Serving " + _root + " on http://127.0.0.1:" + port + "/");
            while (listener.IsListening)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error: " + ex.Message);
                    TryReply(context, 500, "text/plain", ex.Message);
                }
            }
        }

        static void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath).Trim('/');
            string query(string name) => request.QueryString[name] ?? "";
            Console.WriteLine(request.HttpMethod + " " + request.Url.PathAndQuery);

            if (request.HttpMethod == "POST")
            {
                if (path.Equals("api/Logs_v2", StringComparison.OrdinalIgnoreCase) || path.Equals("api/logs_material_v2", StringComparison.OrdinalIgnoreCase))
                {
                    StoreLogs(context, Path.GetFileName(path).ToLowerInvariant());
                }
                else
                {
                    Reply(context, 404, "text/plain", "Not found");
                }
                return;
            }

            string lastSegment = Path.GetFileName(path).ToLowerInvariant();
            string dir = Path.GetDirectoryName(path.Replace('/', Path.DirectorySeparatorChar)) ?? "";
            switch (lastSegment)
            {
                case "getdatabase":
                    ReplyFile(context, DatasetPath(query("supplierguid")));
                    return;
                case "getfile":
                    ReplyFile(context, SupplierFilePath(query("supplierguid"), query("fileguid")));
                    return;
                case "getdatasethash":
                    string dataset = DatasetPath(query("supplierguid") == "" ? "SolriTia" : query("supplierguid"));
                    if (dataset == null || !File.Exists(dataset))
                        Reply(context, 404, "text/plain", "Not found");
                    else
                        Reply(context, 200, "text/plain", Hash(MD5.Create(), dataset));
                    return;
                case "getfile.php":
                    // The path as the manifest gives it: from the served folder, starting with the
                    // updater's folder, whose files alone are served here.
                    string updaterFile = InsideRoot(query("filepath").Replace('\\', Path.DirectorySeparatorChar));
                    ReplyFile(context, updaterFile != null && updaterFile.StartsWith(InsideRoot(dir) + Path.DirectorySeparatorChar) ? updaterFile : null);
                    return;
                case "getclassificationhash.php":
                    string classifications = InsideRoot(Path.Combine(dir, "ClassificationData.xml"));
                    if (classifications == null || !File.Exists(classifications))
                        Reply(context, 404, "text/plain", "Not found");
                    else
                        Reply(context, 200, "application/json", new JavaScriptSerializer().Serialize(new { path = "ClassificationData.xml", hash = Hash(SHA256.Create(), classifications) }));
                    return;
                case "getclassifications.php":
                    ReplyFile(context, InsideRoot(Path.Combine(dir, "ClassificationData.xml")));
                    return;
            }
            if (lastSegment.StartsWith("get") && lastSegment.EndsWith("info.php"))
            {
                // The update manifest: every file below the updater's folder, with its SHA-256 and its
                // path from the served folder (the client drops the first part, the updater's folder).
                string folder = InsideRoot(dir);
                if (folder == null || !Directory.Exists(folder))
                {
                    Reply(context, 404, "text/plain", "Not found");
                    return;
                }
                var files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                    .Select(f => new { path = f.Substring(_root.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '\\'), hash = Hash(SHA256.Create(), f) }).ToList();
                string masterHash = Hash(SHA256.Create(), Encoding.UTF8.GetBytes(string.Join("\n", files.Select(f => f.path + ":" + f.hash))));
                Reply(context, 200, "application/json", new JavaScriptSerializer().Serialize(new { masterHash, files }));
                return;
            }
            ReplyFile(context, InsideRoot(path.Replace('/', Path.DirectorySeparatorChar)));
        }

        /// <summary>
        /// "SolriTia" (and "ProdLib") name the main dataset; any other GUID a supplier's dataset.
        /// </summary>
        static string DatasetPath(string supplierGuid)
        {
            if (supplierGuid == "")
                return null;
            if (supplierGuid == "SolriTia" || supplierGuid == "ProdLib")
                return Path.Combine(_root, "SolriTiaData.xml");
            return InsideRoot(Path.Combine("suppliers", supplierGuid, "SupplierData.xml"));
        }

        /// <summary>
        /// Looks the file up in the supplier's dataset: its Filename under the names of its folder
        /// and the folder's parents.
        /// </summary>
        static string SupplierFilePath(string supplierGuid, string fileGuid)
        {
            string dataset = DatasetPath(supplierGuid);
            if (dataset == null || fileGuid == "" || !File.Exists(dataset))
                return null;
            XElement root = XDocument.Load(dataset).Root;
            string value(XElement row, string column) => row.Element(column)?.Value ?? "";
            XElement file = root.Elements("Files").FirstOrDefault(row => value(row, "GUID") == fileGuid);
            if (file == null)
                return null;
            var folders = root.Elements("Folders").ToDictionary(row => value(row, "GUID"));
            var parts = new List<string> { value(file, "Filename") };
            string folderGuid = value(file, "FolderGUID");
            while (folderGuid != "" && folders.TryGetValue(folderGuid, out XElement folder) && parts.Count < 100)
            {
                parts.Insert(0, value(folder, "Name"));
                folderGuid = value(folder, "ParentFolderGUID");
            }
            return InsideRoot(Path.Combine(Path.GetDirectoryName(dataset), "files", Path.Combine(parts.ToArray())));
        }

        static void StoreLogs(HttpListenerContext context, string kind)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            object[] logs = null;
            try
            {
                var container = new JavaScriptSerializer().DeserializeObject(body) as Dictionary<string, object>;
                if (container != null && container.TryGetValue("Logs", out object value))
                    logs = value as object[];
            }
            catch (ArgumentException)
            {
            }
            if (logs == null)
            {
                Reply(context, 400, "text/plain", "Expected a JSON object with Logs");
                return;
            }
            string folder = Path.Combine(_root, "logs", kind);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "_" + Guid.NewGuid().ToString("N") + ".json"), body);
            Reply(context, 200, "application/json", new JavaScriptSerializer().Serialize(new { stored = logs.Length }));
        }

        // A path outside the served folder gives null.
        static string InsideRoot(string relativePath)
        {
            string full = Path.GetFullPath(Path.Combine(_root, relativePath));
            return full.StartsWith(_root + Path.DirectorySeparatorChar) ? full : null;
        }

        static string Hash(HashAlgorithm algorithm, string file)
        {
            using (algorithm)
            using (FileStream stream = File.OpenRead(file))
                return ToHex(algorithm.ComputeHash(stream));
        }

        static string Hash(HashAlgorithm algorithm, byte[] data)
        {
            using (algorithm)
                return ToHex(algorithm.ComputeHash(data));
        }

        static string ToHex(byte[] hash)
        {
            return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
        }

        static void ReplyFile(HttpListenerContext context, string file)
        {
            if (file == null || !File.Exists(file))
            {
                Reply(context, 404, "text/plain", "Not found");
                return;
            }
            context.Response.StatusCode = 200;
            context.Response.ContentType = file.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) ? "text/xml" : "application/octet-stream";
            byte[] data = File.ReadAllBytes(file);
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        static void Reply(HttpListenerContext context, int status, string contentType, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType + "; charset=utf-8";
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        static void TryReply(HttpListenerContext context, int status, string contentType, string text)
        {
            try
            {
                Reply(context, status, contentType, text);
            }
            catch (Exception)
            {
            }
        }
    }
}
