using System.Diagnostics;
using System.Security;
using System.Text;

namespace Tests;

/// <summary>A temp folder with its own Mono registry, in which a built program runs under Mono.</summary>
internal sealed class Sandbox : IDisposable
{
	// tests/bin/<Configuration>/net10.0/ -> the repository root and the configuration the programs share.
	private static readonly DirectoryInfo Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!;
	public static readonly string RepoRoot = Configuration.Parent!.Parent!.Parent!.FullName;

	public readonly string Root = Directory.CreateTempSubdirectory("sandbox").FullName;

	public static string Program(string project, string name) =>
		System.IO.Path.Combine(RepoRoot, project, "bin", Configuration.Name, "net48", name + ".exe");

	public string Path(string relative) => System.IO.Path.Combine(Root, relative);

	public string Read(string relative) => File.ReadAllText(Path(relative));

	public void Write(string relative, string text)
	{
		Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path(relative))!);
		File.WriteAllText(Path(relative), text);
	}

	public void Script(string relative, string body)
	{
		Write(relative, "#!/bin/sh\n" + body + "\n");
		File.SetUnixFileMode(Path(relative), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
	}

	/// <summary>Writes an HKLM key as Mono keeps it: reg/LocalMachine/&lt;key in lower case&gt;/values.xml.</summary>
	public void Registry(string key, string name, string value) =>
		Write(RegistryFile(key), $"<values><value name=\"{name}\" type=\"string\">{SecurityElement.Escape(value)}</value></values>");

	public string RegistryFile(string key) => "reg/LocalMachine/" + key.ToLowerInvariant().Replace('\\', '/') + "/values.xml";

	/// <summary>Starts a program under Mono as its users do, with an empty standard input.</summary>
	public Run Start(string exe, string workingFolder, string? pathFirst = null)
	{
		var info = new ProcessStartInfo("mono", $"\"{exe}\"")
		{
			WorkingDirectory = Path(workingFolder),
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
		};
		info.Environment["MONO_IOMAP"] = "all";
		info.Environment["MONO_REGISTRY_PATH"] = Path("reg");
		// An input method the session names that X can't read makes Mono's WinForms print a warning.
		info.Environment.Remove("XMODIFIERS");
		if (pathFirst != null)
			info.Environment["PATH"] = pathFirst + ":" + info.Environment["PATH"];
		return new Run(Process.Start(info)!);
	}

	public void Dispose() => Directory.Delete(Root, true);
}

internal sealed class Run
{
	private readonly Process process;
	private readonly StringBuilder output = new();

	public Run(Process process)
	{
		this.process = process;
		process.OutputDataReceived += (_, e) => { lock (output) output.Append(e.Data).Append('\n'); };
		process.ErrorDataReceived += (_, e) => { lock (output) output.Append(e.Data).Append('\n'); };
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();
		process.StandardInput.Close();
	}

	public string Output { get { lock (output) return output.ToString(); } }

	/// <summary>Waits for the program to end by itself, and returns its exit code; fails if it is still running after a minute.</summary>
	public int Exit()
	{
		if (!process.WaitForExit(60_000))
		{
			process.Kill(true);
			Assert.Fail("still running; its output:\n" + Output);
		}
		process.WaitForExit();
		return process.ExitCode;
	}

	/// <summary>Waits until the output holds the text, then ends the program, which would wait on a message box.</summary>
	public void EndAfter(string text)
	{
		for (int i = 0; i < 300 && !Output.Contains(text) && !process.HasExited; i++)
			Thread.Sleep(100);
		if (!process.HasExited)
			process.Kill(true);
		Assert.Contains(text, Output);
	}
}
