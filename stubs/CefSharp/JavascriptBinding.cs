// Stand-in for CefSharp's JavaScript binding (JavascriptObjectRepository, BindingOptions): keeps the .NET objects a page may call by name.
using System;
using System.Collections.Generic;

namespace CefSharp
{
    public class BindingOptions
    {
        public static BindingOptions DefaultBinder => new BindingOptions();
    }

    public class JavascriptBindingSettings
    {
        public bool LegacyBindingEnabled { get; set; }
    }

    public interface IJavascriptObjectRepository
    {
        JavascriptBindingSettings Settings { get; }
        void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null);
    }

    public class JavascriptObjectRepository : IJavascriptObjectRepository
    {
        private readonly Dictionary<string, object> _objects = new Dictionary<string, object>();
        public JavascriptBindingSettings Settings { get; } = new JavascriptBindingSettings();

        /// <summary>
        /// isAsync and options are not used, so nothing ever calls into the bound object; in
        /// CefSharp, isAsync chooses promise-based or synchronous binding and options supply the
        /// binder.
        /// </summary>
        public void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null)
        {
            if (objectToBind == null) throw new ArgumentNullException(nameof(objectToBind));
            if (_objects.ContainsKey(name)) throw new ArgumentException("Object already bound: " + name);
            _objects[name] = objectToBind;
        }
    }
}
