// Stand-in for vdk.exe, the command-line tool of a virtual disk device driver (a device, not
// rebuilt here): it appends its command line to vdk.log beside itself and exits 0.
using System;
using System.IO;

namespace Vdk
{
	static class Program
	{
		static int Main(string[] args)
		{
			File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vdk.log"), string.Join(" ", args) + Environment.NewLine);
			return 0;
		}
	}
}
