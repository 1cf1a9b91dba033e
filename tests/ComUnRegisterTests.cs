/*
 * Runs ComUnRegister in a sandbox and checks its lines: the three shared components always come
 * first, then one unregistration for each component found from the registered install path.
 */
namespace Tests;

public class ComUnRegisterTests
{
	private static readonly string ComUnRegister = Sandbox.Program("001_ComUnRegister", "ComUnRegister");
	private static readonly string Stubs = Path.Combine(Sandbox.RepoRoot, "stubs");
	// The shared components, looked for under the common program files folder ("" under Mono).
	private static readonly string[] Shared = { "/AIC_ToolAssignment.dll", "/AIC_Attribute.dll", "/ProcessPathBuilder.dll" };

	private static string[] Unregistrations(Sandbox s)
	{
		// The stubs folder goes first on PATH, and the output joins stdout and stderr into
		// non-empty lines.
		var run = s.Start(ComUnRegister, ".", Stubs);
		Assert.Equal(0, run.Exit());
		string[] lines = run.Output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < Shared.Length; i++)
			Assert.EndsWith(Shared[i], lines[i]);
		return lines.Skip(Shared.Length).ToArray();
	}

	[Fact]
	public void UnregistersTheInstalledComponentsAfterTheShared()
	{
		using var s = new Sandbox();
		// The components are expected under Prog/Inst, the parent of the registered bin folder;
		// MONO_IOMAP lets the backslashes resolve.
		s.Registry(@"Software\Fenvilin\AICAM", "installpath", s.Root + @"/Prog\Inst\bin");
		string[] components = { "AIC_Nesting/NESTINGCOM.dll", "AIC_Sequence/AfterSequenceAssign.dll", "PreferenceFrame/NEWSDDPSA.dll" };
		foreach (var component in components)
			s.Write("Prog/Inst/" + component, "");

		Assert.Equal(components.Select(c => "regsvr32: unregistered " + s.Path("Prog/Inst/" + c)), Unregistrations(s));
	}

	[Fact]
	public void UnregistersOnlyTheSharedWithoutAnInstallPath()
	{
		using var s = new Sandbox();

		// Only the three shared lines come out, and Unregistrations has already checked them.
		Assert.Empty(Unregistrations(s));
	}
}
