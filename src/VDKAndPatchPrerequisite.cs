/*
 * Runs as an installer custom action around vmGalaxy install and uninstall, driven by the Context
 * parameters ConfgFile, VdkPath, XpPatch, 2k3Patch and 2kPatch. On uninstall it asks whether to
 * keep the database and config file, then deletes them or renames them with a trailing underscore,
 * and runs vdk remove. On install it offers to move those underscore copies back, rewrites the vdk
 * path in the config file, and sets the vdk disk limit. It then runs an OS-specific patch unless a
 * registry key shows the patch is present. Every step swallows its exceptions, so a failure skips
 * the rest of that step and never aborts the installer.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Configuration.Install;
using System.Xml;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Prerequisite
{
	/// <summary>
	/// With RunInstaller(true), installer tools that scan the assembly create this class and call
	/// its overrides.
	/// </summary>
	[RunInstaller(true)]
	public class VDKAndPatchPrerequisite : System.Configuration.Install.Installer
	{
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// The method finds a top-level window by its title text, so the prompts below can be owned
		/// by a running vmGalaxy window.
		/// </summary>
		[DllImport("user32", EntryPoint="FindWindow", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern IntPtr FindWindow(string ClassName, string WindowText);

		public VDKAndPatchPrerequisite()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		protected override void OnAfterUninstall(System.Collections.IDictionary savedState)
		{
			base.OnAfterUninstall (savedState);
		}

		protected override void OnBeforeUninstall(System.Collections.IDictionary savedState)
		{
			try
			{
				base.OnBeforeUninstall(savedState);
				// Delete or set aside the VM information database and vmGalaxy configuration file.
				try
				{
					// The database is expected beside the config file, so a ConfgFile value of
					// C:\App\app.config gives C:\App\VMGalaxy.mdb. A missing parameter makes
					// ToString throw, which skips only this file step.
					String strDbName=Path.GetDirectoryName(Context.Parameters["ConfgFile"].ToString())+"\\VMGalaxy.mdb";
					String strCfgName=Context.Parameters["ConfgFile"].ToString();
					IntPtr hwnd = FindWindow(null, "vmGalaxy");
					DialogResult retVal;
					if(hwnd!=IntPtr.Zero)
					{
						retVal = MessageBox.Show(new WindowWrapper(hwnd), 
							"Do you want to retain your VM information database and vmGalaxy configuration settings?", 
							"vmGalaxy Uninstall",
							MessageBoxButtons.YesNo, 
							MessageBoxIcon.Question);
					}
					else
					{
						retVal = MessageBox.Show( 
							"Do you want to retain your VM information database and vmGalaxy configuration settings?", 
							"vmGalaxy Uninstall",
							MessageBoxButtons.YesNo, 
							MessageBoxIcon.Question);
					}
					// Answering No deletes both files. Answering Yes renames each file to its name
					// plus "_", which are the exact names that OnBeforeInstall looks for.
					if(retVal==DialogResult.No)
					{
						if(File.Exists(strDbName))
							File.Delete(strDbName);
						if(File.Exists(strCfgName))
							File.Delete(strCfgName);
					}
					else
					{
						if(File.Exists(strDbName))
							File.Move(strDbName, strDbName+"_");
						if(File.Exists(strCfgName))
							File.Move(strCfgName, strCfgName+"_");
					}
				}
				catch{}

				Process process=new Process();
				try
				{
					String strVdkPath=Context.Parameters["VdkPath"].ToString();

					// Only the bare file name is passed, and under the default shell execute the
					// executable is located in WorkingDirectory.
					process.StartInfo.FileName=Path.GetFileName(strVdkPath);

					process.StartInfo.WorkingDirectory=Path.GetDirectoryName(strVdkPath);
					process.StartInfo.Arguments=" remove";
					process.StartInfo.WindowStyle=ProcessWindowStyle.Hidden;
					process.Start();
					// Waits at most ProcessTimeOut milliseconds, then carries on; a vdk that has
					// not exited by then is killed in finally.
					process.WaitForExit(Prerequisite.Properties.Settings.Default.ProcessTimeOut);
				}
				catch{}
				finally
				{
					try
					{
						// Kill throws when the process has already exited or never started, and
						// the empty catch absorbs this so that Dispose still runs.
						process.Kill();
					}
					catch{}
					process.Dispose();
				}
			}
			catch{}
		}

		protected override void OnBeforeInstall(System.Collections.IDictionary savedState)
		{
			try
			{
				base.OnBeforeInstall (savedState);
				// Restore the old VM information database and vmGalaxy configuration file.
				try
				{
					String strDbName=Path.GetDirectoryName(Context.Parameters["ConfgFile"].ToString())+"\\VMGalaxy.mdb";
					String strCfgName=Context.Parameters["ConfgFile"].ToString();
					// The restore is offered only when both underscore copies exist, so a lone
					// leftover copy is ignored.
					if(File.Exists(strDbName+"_")&&File.Exists(strCfgName+"_"))
					{
						DialogResult retVal;
						IntPtr hwnd = FindWindow(null, "vmGalaxy");
						if(hwnd!=IntPtr.Zero)
						{
							retVal = MessageBox.Show(new WindowWrapper(hwnd), 
								"Do you want to reuse your old VM information database and vmGalaxy configuration settings?", 
								"vmGalaxy Installation",
								MessageBoxButtons.YesNo, 
								MessageBoxIcon.Question);
						}
						else
						{
							retVal = MessageBox.Show( 
								"Do you want to reuse your old VM information database and vmGalaxy configuration settings?", 
								"vmGalaxy Installation",
								MessageBoxButtons.YesNo, 
								MessageBoxIcon.Question);
						}
						if(retVal==DialogResult.No)
						{
							File.Delete(strDbName+"_");
							File.Delete(strCfgName+"_");
						}
						else
						{
							// The fresh files are deleted first because File.Move throws when the
							// destination exists. File.Delete does nothing when the file is
							// absent.
							File.Delete(strDbName);
							File.Delete(strCfgName);
							File.Move(strDbName+"_", strDbName);
							File.Move(strCfgName+"_", strCfgName);
						}
					}
				}
				catch{}

				// Change vmGalaxy configuration file.
				ChangeAppConfigVDKPath("/configuration/userSettings/Scan.Properties.Settings/setting");
				ChangeAppConfigVDKPath("/configuration/userSettings/Patch.Properties.Settings/setting");
				// The bool result is ignored, so a failed or timed-out vdk run does not stop the
				// patch step.
				SetMountLimit(Prerequisite.Properties.Settings.Default.VDKLimit);

				OperatingSystem objectOS=Environment.OSVersion;
				// 2600, 3790 and 2195 are the Windows XP, Server 2003 and 2000 build numbers. Any
				// other build installs no patch.
				if(objectOS.Version.Build==2600)
				{
					// OpenSubKey returns null when the key is absent, and that null is what
					// triggers the patch.
					RegistryKey rk=Registry.LocalMachine.OpenSubKey(Prerequisite.Properties.Settings.Default.HotFixPathXP);
					if(rk==null)
					{
						InstallDataAccessPatch(Context.Parameters["XpPatch"]);
					}
					else
					{
						rk.Close();
					}
				}
				else if(objectOS.Version.Build==3790)
				{
					RegistryKey rk=Registry.LocalMachine.OpenSubKey(Prerequisite.Properties.Settings.Default.HotFixPathWin2k3);
					if(rk==null)
					{
						InstallDataAccessPatch(Context.Parameters["2k3Patch"]);
					}
					else
					{
						rk.Close();
					}
				}
				else if(objectOS.Version.Build==2195)
				{
					// For Windows 2000 OS platform only:
					InstallDataAccessPatch(Context.Parameters["2kPatch"]);
				}
			}
			catch{}
		}
			
		/// <summary>
		/// Runs the given patch installer hidden with " /quiet /o " and waits with no timeout, so a
		/// patch that hangs blocks the install. A null or missing file makes Start throw, and the
		/// empty catch absorbs it.
		/// </summary>
		private void InstallDataAccessPatch(string strPatchName)
		{
			Process process=new Process();
			try
			{
				process.StartInfo.FileName=strPatchName;
				process.StartInfo.WindowStyle=ProcessWindowStyle.Hidden;
				process.StartInfo.CreateNoWindow=true;
				process.StartInfo.ErrorDialog=false;
				process.StartInfo.Arguments=" /quiet /o ";
				if(process.Start())
				{
					process.WaitForExit();
					if(process.ExitCode != 0)
					{
						process.Close();
					}
				}
			}
			catch(Exception)
			{}
			finally
			{
				try
				{
					process.Kill();
				}
				catch{}
				process.Dispose();
			}
		}

		/// <summary>
		/// Limits above 22 return false at once. Otherwise one Process object is started three
		/// times in turn with install, stop, then disk N (for example " disk 22"), and each run
		/// waits up to ProcessTimeOut. The result is true only when the last run exits with code 0.
		/// If that run is still going at timeout, reading ExitCode throws and false is returned.
		/// </summary>
		private bool SetMountLimit(int nLimit)
		{
			if(nLimit>22) return false;
			Process process=new Process();
			try
			{
				String strVdkPath=Context.Parameters["VdkPath"].ToString();
				process.StartInfo.FileName=Path.GetFileName(strVdkPath);
				process.StartInfo.WorkingDirectory=Path.GetDirectoryName(strVdkPath);
				process.StartInfo.Arguments=" install";
				process.StartInfo.WindowStyle=ProcessWindowStyle.Hidden;
				process.Start();
				process.WaitForExit(Prerequisite.Properties.Settings.Default.ProcessTimeOut);
				process.StartInfo.Arguments=" stop";
				process.StartInfo.WindowStyle=ProcessWindowStyle.Hidden;
				process.Start();
				process.WaitForExit(Prerequisite.Properties.Settings.Default.ProcessTimeOut);
				process.StartInfo.Arguments=" disk " + nLimit;
				process.StartInfo.WindowStyle=ProcessWindowStyle.Hidden;
				process.Start();
				process.WaitForExit(Prerequisite.Properties.Settings.Default.ProcessTimeOut);
				if(process.ExitCode!=0)
				{
					process.Close();
					return false;
				}
				process.Close();
				return true;
			}
			catch(Exception)
			{
				return false;
			}
			finally
			{
				try
				{
					process.Kill();
					process.Dispose();
				}
				catch{}
			}
		}

		/// <summary>
		/// Sets the first setting named VDKMountUtilityPath under xpath to the vdk\vdk.exe path
		/// beside the config file, so C:\App\app.config gives C:\App\vdk\vdk.exe. The file is saved
		/// once and the loop stops.
		/// </summary>
		public void ChangeAppConfigVDKPath(string xpath)
		{
			try
			{
				String pathAppConfig=Context.Parameters["ConfgFile"].ToString();
				if(File.Exists(pathAppConfig))
				{
					XmlDocument doc = new XmlDocument();
					// With a null resolver, loading fetches no external DTDs or entities.
					doc.XmlResolver = null;
					doc.Load(pathAppConfig);
					XmlNodeList xmlnodeList =doc.SelectNodes(xpath);
					for(int index=0;index<xmlnodeList.Count;index++)
					{
						// A setting element with no name attribute makes this throw, and the catch
						// then ends the whole rewrite.
						if(xmlnodeList.Item(index).Attributes["name"].Value=="VDKMountUtilityPath")
						{
							// Escape keeps characters such as & in the path from breaking the
							// InnerXml parse.
							xmlnodeList.Item(index).InnerXml="<value>"+System.Security.SecurityElement.Escape(Path.GetDirectoryName(pathAppConfig)+"\\vdk\\vdk.exe")+"</value>";
							doc.Save(pathAppConfig);
							break;
						}
					}
				}
			}
			catch{}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
