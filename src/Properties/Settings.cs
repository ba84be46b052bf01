/*
 * Holds the user-scoped settings that the installer reads through the single shared Default
 * instance: the vdk executable path, a URL, the disk mount limit, the process wait timeout, and
 * two registry key paths. Each property reads or writes a named entry in the
 * ApplicationSettingsBase indexer, and the value falls back to its DefaultSettingValue when
 * nothing is stored.
 */
namespace Prerequisite.Properties
{
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
	internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
	{
		
		/// <summary>
		/// Synchronized wraps the instance so that concurrent reads and writes through Default are
		/// serialized by the base class lock.
		/// </summary>
		private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
		
		public static Settings Default
		{
			get
			{
				return defaultInstance;
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("c:\\vdk\\vdk.exe")]
		public string VDKPATH
		{
			get
			{
				// The indexer returns object, so the cast relies on the entry having been created
				// from this property's string type.
				return ((string)(this["VDKPATH"]));
			}
			set
			{
				this["VDKPATH"] = value;
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("www.product-site.example")]
		public string VDKURL
		{
			get
			{
				return ((string)(this["VDKURL"]));
			}
			set
			{
				this["VDKURL"] = value;
			}
		}

		/// <summary>
		/// The default of 22 is the largest value SetMountLimit accepts, because any larger limit
		/// makes it return false without running vdk.
		/// </summary>
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("22")]
		public int VDKLimit
		{
			get
			{
				// The default text "22" is converted to int by the settings infrastructure before
				// this cast unboxes it.
				return ((int)(this["VDKLimit"]));
			}
			set
			{
				this["VDKLimit"] = value;
			}
		}

		/// <summary>
		/// This value is in milliseconds because it is passed straight to Process.WaitForExit, so
		/// the default of 10000 bounds each vdk step at 10 seconds.
		/// </summary>
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("10000")]
		public int ProcessTimeOut
		{
			get
			{
				return ((int)(this["ProcessTimeOut"]));
			}
			set
			{
				this["ProcessTimeOut"] = value;
			}
		}

		/// <summary>
		/// This is a subkey path under HKEY_LOCAL_MACHINE, and OnBeforeInstall treats its presence
		/// as a sign that the XP patch is already applied.
		/// </summary>
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("SOFTWARE\\Microsoft\\Updates\\Windows XP\\SP2\\KB811113")]
		public string HotFixPathXP
		{
			get
			{
				return ((string)(this["HotFixPathXP"]));
			}
			set
			{
				this["HotFixPathXP"] = value;
			}
		}

		/// <summary>
		/// This is read the same way as HotFixPathXP, but only on build 3790, to decide whether to
		/// run the 2k3Patch installer.
		/// </summary>
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("SOFTWARE\\Microsoft\\Updates\\Windows Server 2003\\SP1\\KB889101")]
		public string HotFixPathWin2k3
		{
			get
			{
				return ((string)(this["HotFixPathWin2k3"]));
			}
			set
			{
				this["HotFixPathWin2k3"] = value;
			}
		}
	}
}
