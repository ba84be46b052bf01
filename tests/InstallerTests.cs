using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace Prerequisite.Tests
{
	/// <summary>
	/// Runs the installer through the InstallUtil stand-in, as the README's commands do, on files in
	/// a folder of its own, with its own copy of the vdk stand-in first on PATH.
	/// </summary>
	public class InstallerTests : IDisposable
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so each test gets a fresh random folder.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		/// <summary>
		/// PATH is captured before the constructor changes it, so Dispose can put it back.
		/// </summary>
		private readonly string path = Environment.GetEnvironmentVariable("PATH");
		private string Cfg { get { return Path.Combine(dir, "app.config"); } }
		private string Db { get { return Path.Combine(dir, "VMGalaxy.mdb"); } }
		private string Vdk { get { return Path.Combine(dir, "vdk", "vdk.exe"); } }

		public InstallerTests()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Vdk));
			File.Copy(Path.Combine(AppContext.BaseDirectory, "vdk", "vdk.exe"), Vdk);
			// The stub is prepended so it is found before any other vdk.exe, and because it logs
			// beside itself, its calls land in dir/vdk/vdk.log.
			Environment.SetEnvironmentVariable("PATH", Path.GetDirectoryName(Vdk) + Path.PathSeparator + path);
			// Both sections start at 'old' so a rewrite is visible, and 'Other' lets a test check
			// that unrelated settings survive.
			File.WriteAllText(Cfg, "<configuration><userSettings>"
				+ "<Scan.Properties.Settings><setting name='Other'><value>kept</value></setting>"
				+ "<setting name='VDKMountUtilityPath'><value>old</value></setting></Scan.Properties.Settings>"
				+ "<Patch.Properties.Settings><setting name='VDKMountUtilityPath'><value>old</value></setting></Patch.Properties.Settings>"
				+ "</userSettings></configuration>");
			// 'fresh' tells the new database apart from set-aside copies, which the tests write as
			// 'old'.
			File.WriteAllText(Db, "fresh");
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("PATH", path);
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// Runs the host with InstallUtil's arguments and clicks the button named answer in any
		/// question shown; tells whether one was shown.
		/// </summary>
		private bool Run(string answer, params string[] options)
		{
			bool asked = false;
			// A Windows Forms timer ticks only while a message loop runs, such as a message box's
			// modal loop during Main.
			using (Timer timer = new Timer { Interval = 200 })
			{
				timer.Tick += delegate
				{
					// Both collections are copied first because clicking a button closes its form,
					// which changes OpenForms.
					foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
						foreach (Button button in form.Controls.OfType<Button>().ToArray())
							if (button.Text == answer)
							{
								asked = true;
								button.PerformClick();
							}
				};
				timer.Start();
				InstallUtil.Program.Main(options.Concat(new[] { "/ConfgFile=" + Cfg, "/VdkPath=" + Vdk,
					typeof(VDKAndPatchPrerequisite).Assembly.Location }).ToArray());
			}
			return asked;
		}

		private string VdkLog()
		{
			string log = Path.Combine(dir, "vdk", "vdk.log");
			// A missing log means vdk was never run, which is reported as "".
			return File.Exists(log) ? File.ReadAllText(log).Trim() : "";
		}

		private string Setting(string section, string name)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Cfg);
			// SelectSingleNode returns null when the setting is absent, so InnerText then throws.
			return doc.SelectSingleNode("/configuration/userSettings/" + section + "/setting[@name='" + name + "']/value").InnerText;
		}

		[Fact]
		public void UninstallAnsweredYesSetsBothFilesAsideAndRemovesVdk()
		{
			Assert.True(Run("Yes", "/u"));
			Assert.Equal("fresh", File.ReadAllText(Db + "_"));
			Assert.True(File.Exists(Cfg + "_"));
			Assert.False(File.Exists(Db) || File.Exists(Cfg));
			Assert.Equal("remove", VdkLog());
		}

		[Fact]
		public void UninstallAnsweredNoDeletesBothFilesAndRemovesVdk()
		{
			Assert.True(Run("No", "/u"));
			Assert.Empty(Directory.GetFiles(dir));
			Assert.Equal("remove", VdkLog());
		}

		[Theory]
		[InlineData("Yes", "old")]
		[InlineData("No", "fresh")]
		public void InstallAsksToReuseSetAsideFiles(string answer, string database)
		{
			File.WriteAllText(Db + "_", "old");
			File.Copy(Cfg, Cfg + "_");
			Assert.True(Run(answer));
			Assert.Equal(database, File.ReadAllText(Db));
			Assert.True(File.Exists(Cfg));
			Assert.False(File.Exists(Db + "_") || File.Exists(Cfg + "_"));
		}

		[Fact]
		public void InstallPointsBothSectionsAtVdkBesideTheConfigFile()
		{
			Run("No");
			// The expected path is built with backslashes, as on Windows.
			Assert.Equal(dir + "\\vdk\\vdk.exe", Setting("Scan.Properties.Settings", "VDKMountUtilityPath"));
			Assert.Equal(dir + "\\vdk\\vdk.exe", Setting("Patch.Properties.Settings", "VDKMountUtilityPath"));
			Assert.Equal("kept", Setting("Scan.Properties.Settings", "Other"));
		}

		[Fact]
		public void InstallSetsTheMountLimit()
		{
			Run("No");
			// Each vdk call is one log line: install, stop, then disk 22.
			Assert.Equal("install" + Environment.NewLine + "stop" + Environment.NewLine + "disk 22", VdkLog());
		}

		[Theory]
		[InlineData("VMGalaxy.mdb_")]
		[InlineData("app.config_")]
		public void InstallWithOneSetAsideFileAsksNothingAndTouchesNothing(string setAside)
		{
			File.WriteAllText(Path.Combine(dir, setAside), "old");
			Assert.False(Run("No"));
			Assert.Equal("old", File.ReadAllText(Path.Combine(dir, setAside)));
			Assert.Equal("fresh", File.ReadAllText(Db));
		}

		[Fact]
		public void InstallRunsNoVdkAboveTheLimit()
		{
			ApplicationSettingsBase settings = (ApplicationSettingsBase)typeof(VDKAndPatchPrerequisite).Assembly
				.GetType("Prerequisite.Properties.Settings").GetProperty("Default").GetValue(null);
			// This changes the shared Default settings object, so the finally block restores 22
			// for the other tests.
			settings["VDKLimit"] = 23;
			try
			{
				Run("No");
			}
			finally
			{
				settings["VDKLimit"] = 22;
			}
			Assert.Equal("", VdkLog());
		}

		[Fact]
		public void InstallDoesNotCreateAMissingConfigFile()
		{
			File.Delete(Cfg);
			Run("No");
			Assert.False(File.Exists(Cfg));
		}
	}
}
