/*
 * Unregisters six COM DLLs by running regsvr32 -u on each in turn: three under the common program
 * files folder, and three in sibling folders of an install path read from the local-machine
 * registry.
 */
using System;

namespace ComUnRegister {
	internal class Program {

		static void Main(string[] args) {
			string commonProgram = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonProgramFiles);
			Register(@"-u """ + commonProgram + @"\Amada\AI-CAM\AIC_ToolAssignment.dll""");
			Register(@"-u """ + commonProgram + @"\Amada\AI-CAM\AIC_Attribute.dll""");
			Register(@"-u """ + commonProgram + @"\Amada\AI-CAM\ProcessPathBuilder.dll""");
			string installPath = GetAICAMPathFromRegistry();
			// Without a backslash there is no parent folder to build from, so only the first three
			// DLLs are unregistered.
			if (installPath == null || installPath.LastIndexOf(@"\") < 0) {
				return;
			}
			// Example: an install path of C:\X\Bin gives C:\X\AIC_Nesting, since the text after
			// the last backslash is cut off.
			commonProgram = installPath.Substring(0, installPath.LastIndexOf(@"\")) + @"\AIC_Nesting";
			Register("-u \"" + commonProgram + "\\NESTINGCOM.dll\"");

			commonProgram = installPath.Substring(0, installPath.LastIndexOf(@"\")) + @"\AIC_Sequence";
			Register("-u \"" + commonProgram + "\\AfterSequenceAssign.dll\"");
			commonProgram = installPath.Substring(0, installPath.LastIndexOf(@"\")) + @"\PreferenceFrame";
			Register("-u \"" + commonProgram + "\\NEWSDDPSA.dll\"");
		}


		private static void Register(string arguments) {
			System.Diagnostics.ProcessStartInfo progInfo = new System.Diagnostics.ProcessStartInfo("regsvr32.exe", arguments);
			System.Diagnostics.Process reg = System.Diagnostics.Process.Start(progInfo);
			// Waiting makes each unregister finish before the next one starts.
			reg.WaitForExit();
		}



		public static string GetAICAMPathFromRegistry() {
			string retVal = null;
			try {
				// Any error while reading the key is swallowed by the empty catch, which leaves
				// the result null.
				Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Fenvilin\AICAM");
				if (k != null) {
					object v = k.GetValue("installpath");
					k.Close();
					if (v != null) {
						retVal = v.ToString();
					}
				}
			}
			catch { }
			return retVal;
		}
	}
}
