/*
 * Copies the built program into a fresh temp folder, points its config at the test server's port,
 * seeds site.txt and runs it under mono. The test passes once the server log shows a version check
 * with the assembly's version while the program is still running, and site.txt then holds the
 * trimmed site.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace eBayDesktopAuction.Tests
{
	public class StartTests
	{
		/// <summary>
		/// Starts the built program as its users do, from a copy whose App.config points at the
		/// test's stand-in server.
		/// </summary>
		[Fact]
		public void ProgramStartsRestoresTheSavedSiteAndChecksForUpdates()
		{
			string built = AppDomain.CurrentDomain.BaseDirectory;
			string dir = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			foreach (string file in Directory.GetFiles(built))
				File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
			string config = Path.Combine(dir, "eBayDesktopAuction.exe.config");
			// Only ":8642/" is rewritten; with Helpers.Port 9000, "host:8642/" becomes
			// "host:9000/".
			File.WriteAllText(config, File.ReadAllText(config).Replace(":8642/", ":" + Helpers.Port + "/"));
			// The padding checks that the program trims the value, since the assertion below
			// strips only line breaks.
			File.WriteAllText(Path.Combine(dir, "site.txt"), " 77 \n");
			string version = AssemblyName.GetAssemblyName(Path.Combine(dir, "eBayDesktopAuction.exe")).Version.ToString();

			ProcessStartInfo start = new ProcessStartInfo("mono", "eBayDesktopAuction.exe");
			start.WorkingDirectory = dir;
			start.UseShellExecute = false;
			start.RedirectStandardError = true;
			start.EnvironmentVariables["MONO_IOMAP"] = "all";
			Process program = Process.Start(start);
			try
			{
				// An early exit also ends the wait, so the next assertion can fail with the
				// program's error output.
				Assert.True(Helpers.WaitFor(() => Helpers.ServerLog.ToString().Contains("CheckVersion " + version) || program.HasExited, 60000));
				Assert.False(program.HasExited, program.HasExited ? program.StandardError.ReadToEnd() : "");
				// The chooser selects the restored site and saves it again as chosen.
				Assert.Equal("77", File.ReadAllText(Path.Combine(dir, "site.txt")).Trim('\r', '\n'));
			}
			finally
			{
				if (!program.HasExited)
					program.Kill();
				// The process must have exited before its folder is deleted.
				program.WaitForExit();
				Directory.Delete(dir, true);
			}
		}
	}
}
