using System.CodeDom.Compiler;

namespace SolriTia.UserManager
{
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.5.0.0")]
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)System.Configuration.ApplicationSettingsBase.Synchronized((System.Configuration.ApplicationSettingsBase)new Settings());

        public static Settings Default => defaultInstance;
    }
}
