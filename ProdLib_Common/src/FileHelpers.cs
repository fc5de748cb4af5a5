using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

namespace ProdLib_Common
{
    public static class FileHelpers
    {
        /// <summary>
        /// Joins two path parts. Either part may use "\" or "/" as separator, and the second may
        /// start with one (e.g. "\workingfolder"): it is still put under the first part.
        /// </summary>
        public static string PathCombine(string path1, string path2)
        {
            return Path.Combine(ToLocalSeparators(path1), ToLocalSeparators(path2).TrimStart(Path.DirectorySeparatorChar));
        }

        private static string ToLocalSeparators(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Returns the assembly already loaded under the same full name, else loads the file.
        /// </summary>
        public static Assembly LoadAssemblyOrUseLoaded(string path)
        {
            string fullName = AssemblyName.GetAssemblyName(path).FullName;
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == fullName);
            return loaded ?? Assembly.LoadFrom(path);
        }

        /// <summary>
        /// Turns URI escapes back into characters, e.g. "My%20File.dxf" into "My File.dxf".
        /// </summary>
        public static string UnescapePath(string path)
        {
            return Uri.UnescapeDataString(path);
        }

        /// <summary>
        /// The MD5 of the file's bytes as 32 lower-case hex digits.
        /// </summary>
        public static string GetMD5HashFromFile(string path)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// Returns path, or, when its file name is one of the reserved lower-case names or an
        /// existing file there cannot be deleted, the first free "name (n).ext" with n from 1.
        /// </summary>
        public static string AddSuffixIfCanNotWrite(string path, HashSet<string> reservedFileNamesLowercase)
        {
            string folder = Path.GetDirectoryName(path);
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);
            string result = path;
            for (int counter = 1; ; counter++)
            {
                if (reservedFileNamesLowercase == null || !reservedFileNamesLowercase.Contains(Path.GetFileName(result).ToLower()))
                {
                    try
                    {
                        if (File.Exists(result))
                        {
                            File.Delete(result);
                        }
                        return result;
                    }
                    catch (Exception)
                    {
                    }
                }
                result = Path.Combine(folder, name + " (" + counter + ")" + extension);
            }
        }
    }
}
