/*
 * Runs Patch under Mono against a fake installation built by Installation. Services are registry
 * keys read by the ServiceController stub, and shell scripts take the place of the backup,
 * database update and restore tools. Each test runs Patch in the pkg folder and checks its console
 * lines, service statuses, file contents and logs.
 */
namespace Tests;

// One class, so that its runs never overlap: a process named AIC_MAIN would stop the others.
public class PatchTests
{
	private static readonly string Patch = Sandbox.Program("002_Patch", "Patch");
	// The installed files that the package's a.dll and AIC_Sequence\s.dll overwrite.
	private static readonly string[] Targets = { "Prog/Inst/AIC_Nesting/a.dll", "Prog/Inst/AIC_Main/Stack/a.dll", "Common/Fenvilin/AI-CAM/a.dll", "Prog/Inst/AIC_Sequence/s.dll" };

	/// <summary>
	/// An installation at Prog\Inst\AIC_Main with an update package at pkg\Dlls. The backup, database
	/// update and restore tools write to the file "order" what Stack\a.dll held when they ran.
	/// </summary>
	private static Sandbox Installation(bool aicam = true)
	{
		var s = new Sandbox();
		// AIC_Sequence and AIC_Autoexecute sit beside the registered AIC_Main folder, under its
		// parent.
		s.Registry(@"Software\Fenvilin\AICAM", "installpath", s.Root + @"/Prog\Inst\AIC_Main");
		// Points the common files folder into the sandbox, where Common/Fenvilin/AI-CAM/a.dll is
		// one of the targets.
		s.Registry(@"Software\Microsoft\Windows\CurrentVersion", "CommonFilesDir", s.Root + "/Common");
		// Without AIC_MAIN.exe, Patch still copies the files but runs no tool and writes no log.
		if (aicam)
			s.Write("Prog/Inst/AIC_Main/AIC_MAIN.exe", "");
		Directory.CreateDirectory(s.Path("Prog/Inst/AIC_Main/temp"));
		foreach (var file in Targets)
			s.Write(file, "old");
		foreach (var file in new[] { "pkg/Dlls/a.dll", "pkg/Dlls/AIC_Sequence/s.dll", "pkg/Dlls/AIC_Main/AICDataLayer.xml" })
			s.Write(file, "new");
		// Each script appends its own name and what Stack/a.dll held at that moment to order;
		// "backup old", for example, shows that the backup ran before the copy.
		string record = $"$(cat '{s.Path("Prog/Inst/AIC_Main/Stack/a.dll")}') >> '{s.Path("order")}'";
		s.Script("Prog/Inst/AIC_Main/BackupRestore/AIC_Backup.exe", "echo backup " + record);
		s.Script("Prog/Inst/AIC_Autoexecute/UpdateAutoDB.exe", "echo updatedb " + record);
		s.Script("Prog/Inst/AIC_Main/BackupRestore/AIC_Restore.exe", "echo restore " + record);
		return s;
	}

	private static string Service(string name) => @"SYSTEM\CurrentControlSet\Services\" + name;

	[Fact]
	public void UpdatesAnInstallation()
	{
		using var s = Installation();
		// The first three services are Running and the fourth is Stopped. The fifth has no key, so
		// it counts as not installed. Patch stops only the Running services but restarts all four.
		string[] services = { "AIC_AutoExecuteService", "AIC_NestingService", "AIC_ScheduleService", "AIC_SequenceService", "AIC_ToolAssignmentService" };
		for (int i = 0; i < 4; i++)
			s.Registry(Service(services[i]), "Status", i < 3 ? "Running" : "Stopped");
		var run = s.Start(Patch, "pkg");

		Assert.Equal(0, run.Exit());
		Assert.Equal(new[]
		{
			"Stopping the AIC_AutoExecuteService...", "Stopping the AIC_NestingService...", "Stopping the AIC_ScheduleService...",
			"AIC_SequenceService  Stoped.", "Updating files ...",
			"Starting the AIC_AutoExecuteService...", "Starting the AIC_NestingService...", "Starting the AIC_ScheduleService...",
			"Starting the AIC_SequenceService...", "Patch has finished successfully!", "Press ENTER key to continue...",
		}, run.Output.Split('\n', StringSplitOptions.RemoveEmptyEntries));
		for (int i = 0; i < 4; i++)
			Assert.Contains(">Running<", s.Read(s.RegistryFile(Service(services[i]))));
		// No key is ever created for the uninstalled fifth service.
		Assert.False(Directory.Exists(Path.GetDirectoryName(s.Path(s.RegistryFile(Service(services[4]))))));
		foreach (var file in Targets.Append("Prog/Inst/AIC_Main/AICDataLayer.xml"))
			Assert.Equal("new", s.Read(file));
		// AIC_Autoexecute exists, yet it receives no copy of a.dll.
		Assert.False(File.Exists(s.Path("Prog/Inst/AIC_Autoexecute/a.dll")));
		// The restore record may arrive after Patch has exited, so this waits up to 50 × 100 ms =
		// 5 s.
		for (int i = 0; i < 50 && !s.Read("order").Contains("restore"); i++)
			Thread.Sleep(100);
		// Only the backup saw the old file; the database update and the restore ran after the
		// copy.
		Assert.Equal("backup old\nupdatedb new\nrestore new\n", s.Read("order"));
		string copies = s.Read("Prog/Inst/AIC_Main/temp/UpdateListLog.txt");
		// Each log line quotes the source and the target, and the target keeps the mixed
		// separators of the registered install path.
		Assert.Contains(@"\Dlls\a.dll"" """ + s.Root + @"/Prog\Inst\AIC_Main\Stack\a.dll""", copies);
		Assert.Contains(@"\Inst\AIC_Sequence\s.dll""", copies);
		// Each file name is listed once, though AICDataLayer.xml was copied twice.
		string[] names = File.ReadAllLines(s.Path("Prog/Inst/AIC_Main/temp/tempFileNameList.txt"));
		// In ordinal order, upper-case AICDataLayer.xml sorts before a.dll.
		Assert.Equal(new[] { "AICDataLayer.xml", "a.dll", "s.dll" }, names.Select(line => line.Split(' ')[0]).Order(StringComparer.Ordinal));
	}

	[Fact]
	public void RefusesWhileTheProgramRuns()
	{
		using var s = Installation();
		File.Copy("/bin/sleep", s.Path("AIC_MAIN"));
		File.SetUnixFileMode(s.Path("AIC_MAIN"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
		// A copy of sleep named AIC_MAIN runs for 60 s, so Patch sees the program as running.
		using var program = System.Diagnostics.Process.Start(s.Path("AIC_MAIN"), "60");
		try
		{
			// After showing this message, Patch waits on a message box, so EndAfter ends it.
			s.Start(Patch, "pkg").EndAfter("The process cannot access the file \"AIC_MAIN.exe\",because it is used by another process!");
		}
		finally
		{
			// Kills the sleep process even if the assertion fails.
			program.Kill();
		}
		Assert.Equal("old", s.Read("Prog/Inst/AIC_Main/Stack/a.dll"));
		Assert.False(File.Exists(s.Path("order")));
	}

	[Fact]
	public void DoesNothingWithoutDlls()
	{
		using var s = Installation();
		Directory.Delete(s.Path("pkg/Dlls"), true);

		// Patch exits normally, runs no tool and logs no copy.
		Assert.Equal(0, s.Start(Patch, "pkg").Exit());
		Assert.False(File.Exists(s.Path("order")));
		Assert.False(File.Exists(s.Path("Prog/Inst/AIC_Main/temp/UpdateListLog.txt")));
	}

	[Fact]
	public void CopiesWithoutBackupOrLogOutsideAnInstallation()
	{
		using var s = Installation(aicam: false);

		Assert.Equal(0, s.Start(Patch, "pkg").Exit());
		Assert.Equal("new", s.Read("Prog/Inst/AIC_Main/Stack/a.dll"));
		Assert.False(File.Exists(s.Path("order")));
		Assert.False(File.Exists(s.Path("Prog/Inst/AIC_Main/temp/UpdateListLog.txt")));
	}

	[Fact]
	public void StopsWithoutAnInstallPath()
	{
		using var s = Installation();
		// Deleting the AICAM key file removes installpath, so Patch only shows the prompt and
		// copies nothing.
		File.Delete(s.Path(s.RegistryFile(@"Software\Fenvilin\AICAM")));
		var run = s.Start(Patch, "pkg");

		Assert.Equal(0, run.Exit());
		Assert.Equal(new[] { "Press ENTER key to continue..." }, run.Output.Split('\n', StringSplitOptions.RemoveEmptyEntries));
		Assert.Equal("old", s.Read("Prog/Inst/AIC_Main/Stack/a.dll"));
	}

	[Fact]
	public void RestartsTheServicesWhenTheUpdateFails()
	{
		using var s = Installation();
		s.Registry(Service("AIC_NestingService"), "Status", "Running");
		// COM components in the package without the COMReg.bat that registers them.
		s.Write("pkg/Dlls/AIC_COM_DOM.dll", "new");
		var run = s.Start(Patch, "pkg");

		// Even though the update failed, Patch restarts the service it stopped.
		run.EndAfter("Patch failed!");
		Assert.Contains("Starting the AIC_NestingService...", run.Output);
		Assert.Contains(">Running<", s.Read(s.RegistryFile(Service("AIC_NestingService"))));
	}
}
