// Stand-in for InstallUtil, the host that creates an installer class and runs its hooks. Mono's
// installutil leaves the installer's Context without parameters, Mono's Installer.Install and
// Installer.Uninstall call no hook, and ManagedInstallerClass.InstallHelper is not implemented,
// so this does the host's part: [/u] /Name=Value ... path/to/assembly.dll
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;

namespace InstallUtil
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			bool uninstall = false;
			string assemblyPath = null;
			InstallContext context = new InstallContext();
			foreach (string arg in args)
			{
				int equals = arg.IndexOf('=');
				if (arg.Equals("/u", StringComparison.OrdinalIgnoreCase))
					uninstall = true;
				else if (arg.StartsWith("/") && equals > 0)
					context.Parameters[arg.Substring(1, equals - 1)] = arg.Substring(equals + 1);
				else
					assemblyPath = arg;
			}
			// The order in which the framework's Installer.Install and Installer.Uninstall call them.
			string[] hooks = uninstall
				? new[] { "OnBeforeUninstall", "Uninstall", "OnAfterUninstall" }
				: new[] { "OnBeforeInstall", "Install", "OnAfterInstall" };
			foreach (Type type in Assembly.LoadFrom(assemblyPath).GetTypes())
			{
				RunInstallerAttribute run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
				if (!typeof(Installer).IsAssignableFrom(type) || run == null || !run.RunInstaller)
					continue;
				Installer installer = (Installer)Activator.CreateInstance(type);
				installer.Context = context;
				IDictionary state = new Hashtable();
				foreach (string hook in hooks)
					typeof(Installer).GetMethod(hook, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
						.Invoke(installer, new object[] { state });
			}
		}
	}
}
