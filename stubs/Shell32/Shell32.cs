// Stand-in for the Windows Shell32 COM library (Shell, Folder, FolderItems, FolderItem, ShellLinkObject),
// with only the members ProdLib_PostInstaller calls. There is no shell here: a shortcut (.lnk) is taken
// as a text file whose first line is the target path.
using System;
using System.IO;

namespace Shell32
{
    public class Shell
    {
        public Folder NameSpace(object dir)
        {
            return Directory.Exists(dir as string) ? new Folder((string)dir) : null;
        }
    }

    public class Folder
    {
        readonly string _path;

        public Folder(string path)
        {
            _path = path;
        }

        public FolderItems Items()
        {
            return new FolderItems(_path);
        }
    }

    public class FolderItems
    {
        readonly string _path;

        public FolderItems(string path)
        {
            _path = path;
        }

        public FolderItem Item(object index)
        {
            var path = Path.Combine(_path, index as string ?? "");
            return File.Exists(path) || Directory.Exists(path) ? new FolderItem(path) : null;
        }
    }

    public class FolderItem
    {
        public FolderItem(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public object GetLink
        {
            get
            {
                if (!string.Equals(System.IO.Path.GetExtension(Path), ".lnk", StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException(Path + " is not a shortcut");
                return new ShellLinkObject(Path);
            }
        }
    }

    public class ShellLinkObject
    {
        readonly string _file;

        public ShellLinkObject(string file)
        {
            _file = file;
            var lines = File.ReadAllLines(file);
            Path = lines.Length > 0 ? lines[0] : "";
        }

        public string Path { get; set; }

        public FolderItem Target => new FolderItem(Path);

        public void Save(object file)
        {
            File.WriteAllText(file as string ?? _file, Path + Environment.NewLine);
        }
    }
}
