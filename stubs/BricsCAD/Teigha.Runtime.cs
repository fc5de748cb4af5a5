// Stand-in for BricsCAD's Teigha.Runtime (TD_Mgd): the plug-in attributes, IExtensionApplication and the host's exception.
using System;

namespace Teigha.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExtensionApplicationAttribute : Attribute
    {
        public ExtensionApplicationAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    [Flags]
    public enum CommandFlags
    {
        Transparent = 1,
        Interruptible = 0x100000,
        Session = 0x200000
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute : Attribute
    {
        /// <summary>
        /// groupName and flags are dropped here; the host's attribute keeps them as GroupName and
        /// Flags, which set the command's group and behaviour.
        /// </summary>
        public CommandMethodAttribute(string groupName, string globalName, CommandFlags flags) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    public enum ErrorStatus
    {
        OK = 0,
        KeyNotFound,
        InvalidInput,
        RegAppIdNotFound,
        NotOpenForWrite,
        WasErased,
        BadDwgHeader,
        DxfReadError,
        FileNotFound
    }

    public class Exception : System.Exception
    {
        public Exception(ErrorStatus status, string message) : base("e" + status + ": " + message) { ErrorStatus = status; }
        public ErrorStatus ErrorStatus { get; }
    }
}
