using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace AlsaNex.Setup.Shared.Properties
{
	[CompilerGenerated]
	[GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.3.0")]
	internal sealed class Settings : ApplicationSettingsBase
	{
		private static Settings defaultInstance = (Settings)SettingsBase.Synchronized(new Settings());

		public static Settings Default => defaultInstance;

		[ApplicationScopedSetting]
		[DebuggerNonUserCode]
		[DefaultSettingValue("https://apps.portal.example/api")]
		public string WEBAPIURL
		{
			get
			{
				return (string)this["WEBAPIURL"];
            }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("Fennotra Communication Service")]
        public string ALSANEXServiceName
        {
            get
            {
                return (string)this["ALSANEXServiceName"];
            }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("<NOTIFY_TOKEN>")]
        public string NotifyToken
        {
            get
            {
                return (string)this["NotifyToken"];
            }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("<WINCRED_TOKEN>")]
        public string TokenWinCred
        {
            get
            {
                return (string)this["TokenWinCred"];
            }
        }
    }
}
