using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ProdLib_Common
{
    /// <summary>
    /// DataSet.ReadXml: SafeReadXml returns true when the file was read, false when it is missing
    /// or, in every mode but RespectEnvironment (the default), cannot be read.
    /// </summary>
    public static class ReadXmlExtension
    {
        [Flags]
        public enum Mode
        {
            /// <summary>Plain read; an error is logged.</summary>
            Standard = 0,
            Open = Standard,
            Safe = Standard,
            Custom = Standard,
            Enterprise = Standard,
            SuppliersDataset = Standard,
            LowerRisk = Standard,
            /// <summary>An error is not logged.</summary>
            Silent = 1,
            CATCH_SILENT = Silent,
            /// <summary>A missing file is created from the (empty) DataSet.</summary>
            CreateIfNotExist = 2,
            CREATE_CATCH_SILENT = CreateIfNotExist | Silent,
            IgnoreSchema = 4,
            InferSchema = 8,
            InferTypedSchema = 16,
            /// <summary>The file text is kept and reused while the file is unchanged.</summary>
            UseCache = 32,
            /// <summary>The DataSet is cleared before reading.</summary>
            Empty = 64,
            Overwrite = Empty,
            /// <summary>Elements are read into the DataSet's namespace whatever namespace the file uses.</summary>
            IgnoreNamespace = 128,
            ForceSolriTiaCmn = IgnoreNamespace,
            /// <summary>Constraints are not enforced, so rows that break them still load.</summary>
            BestEffort = 256,
            IgnoreSchemaAndData = IgnoreSchema | BestEffort,
            IgnoreSchemaAndDataAndNamespace = IgnoreSchemaAndData | IgnoreNamespace,
            /// <summary>A read error is thrown to the caller.</summary>
            RespectEnvironment = 512,
        }

        private static readonly Dictionary<string, Tuple<DateTime, string>> _cache = new Dictionary<string, Tuple<DateTime, string>>();

        public static bool SafeReadXml(this DataSet dataSet, string path, Mode mode = Mode.RespectEnvironment)
        {
            try
            {
                if (!File.Exists(path))
                {
                    if (mode.HasFlag(Mode.CreateIfNotExist))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                        dataSet.WriteXml(path);
                    }
                    return false;
                }
                if (mode.HasFlag(Mode.Empty))
                {
                    dataSet.Clear();
                }
                XmlReadMode readMode = mode.HasFlag(Mode.IgnoreSchema) ? XmlReadMode.IgnoreSchema
                    : mode.HasFlag(Mode.InferTypedSchema) ? XmlReadMode.InferTypedSchema
                    : mode.HasFlag(Mode.InferSchema) ? XmlReadMode.InferSchema
                    : XmlReadMode.Auto;
                string text = ReadText(path, mode.HasFlag(Mode.UseCache));
                if (mode.HasFlag(Mode.IgnoreNamespace))
                {
                    XDocument document = XDocument.Parse(text);
                    // an inline schema describes the other namespace, so it goes with it
                    document.Descendants(XName.Get("schema", "http://www.w3.org/2001/XMLSchema")).Remove();
                    foreach (XElement element in document.Descendants())
                    {
                        element.Attributes().Where(a => a.IsNamespaceDeclaration).Remove();
                        element.Name = XName.Get(element.Name.LocalName, dataSet.Namespace);
                    }
                    text = document.ToString();
                }
                if (mode.HasFlag(Mode.BestEffort))
                {
                    dataSet.EnforceConstraints = false;
                }
                using (StringReader reader = new StringReader(text))
                {
                    dataSet.ReadXml(reader, readMode);
                }
                if (mode.HasFlag(Mode.BestEffort))
                {
                    try { dataSet.EnforceConstraints = true; } catch (ConstraintException) { }
                }
                return true;
            }
            catch (Exception ex)
            {
                if (!mode.HasFlag(Mode.Silent))
                {
                    CommonHelpers.WriteLogLine("SafeReadXml: " + path + ": " + ex.Message);
                }
                if (mode.HasFlag(Mode.RespectEnvironment))
                {
                    throw;
                }
                return false;
            }
        }

        private static string ReadText(string path, bool useCache)
        {
            string fullPath = Path.GetFullPath(path);
            DateTime lastWrite = File.GetLastWriteTimeUtc(fullPath);
            lock (_cache)
            {
                if (useCache && _cache.TryGetValue(fullPath, out var cached) && cached.Item1 == lastWrite)
                {
                    return cached.Item2;
                }
                string text = File.ReadAllText(fullPath);
                if (useCache)
                {
                    _cache[fullPath] = Tuple.Create(lastWrite, text);
                }
                return text;
            }
        }
    }
}
