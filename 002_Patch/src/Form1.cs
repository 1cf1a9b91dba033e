/*
 * Applies a patch from a Dlls folder under the current directory to an installation whose path is
 * read from the registry, while a small fixed-size form shows a looping progress bar. Form1_Load
 * starts WorkThread, which stops if a PreferenceFrame or AIC_MAIN process is running, then runs a
 * backup tool, stops five services, refreshes existing files, installs listed new ones, starts
 * registration batch files, writes two update logs, runs database update and restore tools and
 * restarts the services. Each successful copy is recorded through AddUpdateInfoToList in
 * UpdateFileInfoCollection, which both WriteUpdateInfoLog overloads read near the end. The worker
 * and the UI thread share only the finished flag: WorkThread sets it in its finally block, and
 * timer1_Tick, which animates the bar, closes the form once it sees it.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Threading;
using Microsoft.Win32;
using System.ServiceProcess;

namespace Patch
{
	/// <summary>
	/// Form1 的摘要说明。
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
        [DllImport("user32.dll")]
        private static extern int SendMessageTimeout(IntPtr handle, int msg, int wParam, int lParam, int fuFlags, int uTimeout, int lpdwResult);
        /// <summary>
        /// Replaced by a fresh UpdateFileInfo on every AddUpdateInfoToList call, so after the patch
        /// it refers to the most recently recorded copy; the records themselves are kept in
        /// UpdateFileInfoCollection.
        /// </summary>
        private UpdateFileInfo m_UpdateFileInfo = new UpdateFileInfo();
        private string title = "";
        /// <summary>
        /// Target of the copy-command log. WorkThread sets it to temp\UpdateListLog.txt under the
        /// install path only after that path is known to be non-empty, and WriteUpdateInfoLog()
        /// reads it.
        /// </summary>
        private string UpdateInfoLogFilePath;
        private DevExpress.XtraEditors.ProgressBarControl progressBar1;
        /// <summary>
        /// Target of the file-name and timestamp log, set together with UpdateInfoLogFilePath to
        /// temp\tempFileNameList.txt and passed to WriteUpdateInfoLog(string).
        /// </summary>
        private string UpdateInfoLogFileName;
        /// <summary>
        /// Written by the worker thread in its catch blocks and finally block and polled by
        /// timer1_Tick on the UI thread; the first tick that sees true stops the timer and closes
        /// the form.
        /// </summary>
        private bool finished;
        private System.Windows.Forms.Timer timer1;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Only builds the designer controls; the patch work starts later, from the Load event.
        /// </summary>
        public Form1()
        {
            //
            // Windows 窗体设计器支持所必需的
            //
            InitializeComponent();
        }

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Components held by the designer container, here timer1, are released only on an
            // explicit dispose, not from a finalizer.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            // The base Form disposes its child controls, which includes progressBar1.
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码
        /// <summary>
        /// 设计器支持所必需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.progressBar1 = new DevExpress.XtraEditors.ProgressBarControl();
            ((System.ComponentModel.ISupportInitialize)(this.progressBar1.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(4, 8);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(288, 14);
            this.progressBar1.TabIndex = 1;
            this.progressBar1.TabStop = false;
            // 
            // Form1
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(296, 29);
            this.ControlBox = false;
            this.Controls.Add(this.progressBar1);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(304, 63);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(304, 63);
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "System Update...";
            this.Load += new System.EventHandler(this.Form1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.progressBar1.Properties)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

		/// <summary>
		/// 应用程序的主入口点。
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Application.Run returns when timer1_Tick closes the form, which happens after
			// WorkThread has set finished.
			Application.Run(new Form1());
		}

        /// <summary>
        /// Runs once the form is loaded, so the progress bar is already on screen while the patch
        /// runs on a separate thread.
        /// </summary>
        private void Form1_Load(object sender, System.EventArgs e)
        {
            // Registered before the worker starts, so an exception that escapes WorkThread is
            // printed by CurrentDomain_UnhandledException.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            ThreadStart threadStart = new ThreadStart(WorkThread);
            // A new Thread is a foreground thread by default, so the process keeps running until
            // WorkThread returns, even after the form has closed.
            Thread t = new Thread(threadStart);
            t.Start();
        }

        /// <summary>
        /// Appends one timestamped stage line to temp\patch.log under the install path. The file is
        /// opened and closed on every call, so each line is on disk before the next step starts.
        /// </summary>
        public void WriteLog(string stage)
        {
            // Any failure, such as a missing temp folder or an unreadable registry key, is
            // swallowed, so logging cannot stop the patch.
            try
            {
                // When the registry lookup returns an empty string this becomes \temp\patch.log, a
                // path on the root of the current drive.
                string filePath = GetAICAMPathFromRegistry() + "\\temp\\patch.log";
                StreamWriter sw;
                if (System.IO.File.Exists(filePath))
                    sw = System.IO.File.AppendText(filePath);
                else
                    sw = System.IO.File.CreateText(filePath);
                // Writes the stage label, then the time in the current culture's long time
                // pattern, then the millisecond part, joined by colons; a stage X at 14:05:09.237
                // ends with the formatted time and then 237.
                sw.WriteLine(stage + ":{0}:{1}", DateTime.Now.ToString("T"), DateTime.Now.Millisecond.ToString());
                sw.Close();
            }
            catch
            { 
            }
        }

        #region Test if file has access right
        /// <summary>
        /// Probes write access by creating C:\test.txt and returns true on success, leaving that
        /// file in place. Only SecurityException is caught: it prints instructions, blocks on a
        /// console read and returns false. Other I/O or access errors reach the caller.
        /// </summary>
        private bool SecurityTest()
        {
            try
            {
                FileStream fs = new FileStream(@"C:\test.txt", FileMode.Create);
                fs.Close();
                return true;
            }
            catch (System.Security.SecurityException)
            {
                Console.WriteLine("CAS Permission error!");
                Console.WriteLine("Please make sure you have administrator right and run patch on local disk!");
                Console.WriteLine("Press ENTER key to exit...");
                Console.Read();
                return false;
            }
        }
        #endregion

        // Stop the INTERFACE SERVICE
        public void StopSvs(string SvsName)
        {
            // Stops the named service and blocks until it reports Stopped. A service already
            // stopped or stop-pending is only reported, without waiting. Any error, for example
            // when no service has that name, is swallowed, so a missing service does not end the
            // patch.
            try
            {
                ServiceController svc = new ServiceController(SvsName);
                if (svc != null)
                {
                    if (svc.Status.Equals(ServiceControllerStatus.Stopped) || svc.Status.Equals(ServiceControllerStatus.StopPending))
                    {
                        Console.WriteLine(SvsName + "  Stoped.");
                    }
                    else
                    {
                        Console.WriteLine("Stopping the " + SvsName + "...");

                        svc.Stop();
                        // WaitForStatus has no timeout, so the worker thread waits here until the
                        // service has fully stopped before the next service or the file copies.
                        svc.WaitForStatus(ServiceControllerStatus.Stopped);
                    }

                    svc.Dispose();
                }
            }
            catch
            {
            }
        }

        // Start the INTERFACE SERVICE
        public void StartSvs(string SvsName)
        {
            // Starts the named service when it is stopped or stopping and blocks until it is
            // Running; otherwise it only prints that the service is already started. Errors are
            // swallowed as in StopSvs.
            try
            {
                ServiceController svc = new ServiceController(SvsName);
                if (svc != null)
                {
                    if (svc.Status.Equals(ServiceControllerStatus.Stopped) || svc.Status.Equals(ServiceControllerStatus.StopPending))
                    {
                        Console.WriteLine("Starting the " + SvsName + "...");

                        // A service that is still stopping cannot be started yet, so it is waited
                        // on until it has stopped.
                        svc.WaitForStatus(ServiceControllerStatus.Stopped);
                        svc.Start();
                        // Also without a timeout: a service that never reaches Running keeps the
                        // worker, and with it the form, waiting.
                        svc.WaitForStatus(ServiceControllerStatus.Running);
                    }
                    else
                    {
                        Console.WriteLine(SvsName + "  already started!");
                    }

                    svc.Dispose();
                }
            }
            catch
            {
            }
        }

        // Start the installation's services, the ones that WorkThread stops
        private void StartServices()
        {
            // Same five names, in the same order, as the StopSvs calls in WorkThread; each call
            // blocks until its service runs, so they come up one after another.
            StartSvs("AIC_AutoExecuteService");
            StartSvs("AIC_NestingService");
            StartSvs("AIC_ScheduleService");
            StartSvs("AIC_SequenceService");
            StartSvs("AIC_ToolAssignmentService");
        }

        // Get the Install Path from the Registry
        public string GetAICAMPathFromRegistry()
        {
            // Returns the installpath value under the HKLM key, or an empty string when the key or
            // value is missing or the read throws. WorkThread treats the empty string as no
            // installation and ends the patch.
            string installPath = "";

            try
            {
                RegistryKey regkey = Registry.LocalMachine.OpenSubKey("Software\\Fenvilin\\AICAM");
                if (regkey != null)
                {
                    object keyValue = regkey.GetValue("installpath");
                    regkey.Close();
                    if (keyValue != null)
                    {
                        installPath = keyValue.ToString();
                    }
                }
            }
            catch
            {
                return "";
            }

            return installPath;
        }

        // Get the Common Files folder from the Registry
        public string GetCommonFilesFolderFromRegistry()
        {
            // Same pattern for the CommonFilesDir value of the Windows CurrentVersion key: empty
            // on any miss or error. WorkThread then skips its XCopyFile into the Common Files
            // subfolder.
            string commonFilesFolder = "";

            try
            {
                RegistryKey regkey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion");
                if (regkey != null)
                {
                    object keyValue = regkey.GetValue("CommonFilesDir");
                    regkey.Close();
                    if (keyValue != null)
                    {
                        commonFilesFolder = keyValue.ToString();
                    }
                }
            }
            catch
            {
                return "";
            }

            return commonFilesFolder;
        }

        // Copy Single File
        public void XCopyFile(string sourcePath, string destPath, string fileName)
        {
            // Replaces destPath\fileName with sourcePath\fileName only when the target already
            // exists as a file, so it never adds new files; a missing target, or one that is a
            // folder, is left alone. Exceptions are not caught here and reach the caller.
            string targetFileName = destPath + "\\" + fileName;
            string sourceFileNme = sourcePath + "\\" + fileName;
            if (File.Exists(targetFileName) == true)
            {
                // Clearing the attributes removes read-only, which would otherwise make File.Copy
                // with overwrite fail on the existing target.
                File.SetAttributes(targetFileName, FileAttributes.Normal);
                File.Copy(sourceFileNme, targetFileName, true);
                // Recorded only after the copy succeeded, so the update logs list files that were
                // actually replaced.
                AddUpdateInfoToList(sourceFileNme, targetFileName);
            }
        }

        // Copy Folder
        public void XCopyFolder(string srcFolder, string destFolder)
        {
            // Recursively applies XCopyFile to every file in srcFolder and its subfolders, keeping
            // the relative layout under destFolder. Destination folders are not created; files
            // under a missing destination folder are skipped because XCopyFile finds no target.
            string[] sourceFile = Directory.GetFiles(srcFolder);
            string fileName;
            foreach (string file in sourceFile)
            {
                fileName = System.IO.Path.GetFileName(file);
                XCopyFile(srcFolder, destFolder, fileName);
            }

            string[] sourceFolderNames = Directory.GetDirectories(srcFolder);
            string folderName;
            foreach (string folder in sourceFolderNames)
            {
                folderName = System.IO.Path.GetFileName(folder);
                // For example srcFolder Dlls\X with a subfolder Y maps to destFolder\Y.
                XCopyFolder(folder, destFolder + "\\" + folderName);
            }
        }

        // Dump Folder
        public void DumpFolder(string srcFolder)
        {
            // Deletes every file in srcFolder and its subfolders, clearing read-only first, but
            // leaves the folders themselves in place.
            string[] sourceFile = Directory.GetFiles(srcFolder);

            foreach (string file in sourceFile)
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            string[] sourceFolderNm = Directory.GetDirectories(srcFolder);
            foreach (string folder in sourceFolderNm)
            {
                DumpFolder(folder);
            }
        }

        // Process the Unhandled Exception
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Prints the exception text, or, for a thrown object that is not an Exception, its
            // type and string form, then blocks on a console read.
            string str;
            Exception exception = e.ExceptionObject as Exception;

            if (exception != null)
            {
                str = exception.ToString();
            }
            else
            {
                str = string.Format("Non-CLS-Comppliant exception:Type={0},string={1}", e.ExceptionObject.GetType(), e.ExceptionObject.ToString());
            }

            Console.WriteLine(str);
            Console.WriteLine("Press ENTER key to exit...");
            Console.Read();
        }

        // Get The Path of FabriSIM
        private string GetFabriSIMPath()
        {
            // Returns the bin folder under the FABRISIMSystemRoot value, or null when the key or
            // value is missing or the read throws; WorkThread checks for null, not for an empty
            // string.
            string installPath = null;

            try
            {
                RegistryKey regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\FABRISIM\\COMMON\\SystemInformation");
                if (regkey != null)
                {
                    object keyValue = regkey.GetValue("FABRISIMSystemRoot");
                    regkey.Close();
                    if (keyValue != null)
                    {
                        installPath = keyValue.ToString();
                        // Adds bin with exactly one separator: C:\FS\ and C:\FS both give
                        // C:\FS\bin.
                        if (installPath.EndsWith("\\"))
                        {
                            installPath = installPath + "bin";
                        }
                        else
                        {
                            installPath = installPath + "\\bin";
                        }
                    }
                }
            }
            catch
            {

            }

            return installPath;
        }

        private void CopyNewFolder(string sFolderPath, string dFolderPath)
        {
            // Copies the top-level files of sFolderPath into dFolderPath, creating dFolderPath if
            // needed; subfolders are not descended into. A missing source folder is a silent
            // no-op.
            if (Directory.Exists(sFolderPath) == false)
            {
                return;
            }

            if (Directory.Exists(dFolderPath) == false)
            {
                // CreateDirectory also creates missing parent folders, so the whole destination
                // chain exists before CopyNewFile checks for it.
                Directory.CreateDirectory(dFolderPath);
            }

            string[] sFilePaths = Directory.GetFiles(sFolderPath);
            foreach (string sFilePath in sFilePaths)
            {
                string dFilePath = dFolderPath + "\\" + System.IO.Path.GetFileName(sFilePath);
                CopyNewFile(sFilePath, dFilePath);
            }
        }

        private void CopyNewFile(string sFilePath, string dFilePath)
        {
            // Unlike XCopyFile, this creates or overwrites dFilePath, so it adds files that were
            // not installed before. It copies only when the source file exists and the
            // destination's folder already exists, and it swallows any error, so one failed file
            // does not stop the long list in WorkThread.
            try
            {
                FileInfo fi = new FileInfo(dFilePath);

                // A destination in a folder that does not exist is skipped, not created;
                // WorkThread creates the few folders it needs before calling this.
                if (File.Exists(sFilePath) == true && Directory.Exists(fi.DirectoryName) == true)
                {
                    // Clears read-only on an existing target so the overwrite can go ahead; for a
                    // new file this does nothing.
                    SetFileNomal(dFilePath);
                    File.Copy(sFilePath, dFilePath, true);
                    AddUpdateInfoToList(sFilePath, dFilePath);
                }
            }
            catch
            { 
            }
        }

        /// <summary>
        /// Records one source-to-destination copy as a new UpdateFileInfo with a single target in
        /// UpdateFileInfoCollection, which both log writers read later. A source path whose
        /// file-name part is empty, such as one ending in a backslash, is not recorded.
        /// </summary>
        private void AddUpdateInfoToList(string sFilePath, string dFilePath)
        {
            FileInfo fi = new FileInfo(sFilePath);

            if (fi.Name != "")
            {
                m_UpdateFileInfo = new UpdateFileInfo();
                m_UpdateFileInfo.FullFileName = sFilePath;
                m_UpdateFileInfo.FileName = fi.Name;
                // Both TagetDir and TagetDirList hold the full destination file path, not its
                // folder.
                m_UpdateFileInfo.TagetDir = dFilePath;
                m_UpdateFileInfo.TagetDirList.Add(dFilePath);
                UpdateFileInfoCollection.Add(m_UpdateFileInfo);
            }
        }

        /// <summary>
        /// Rewrites UpdateInfoLogFilePath with one line Copy "source" "target" per recorded target,
        /// in recording order, e.g. Copy "D:\P\Dlls\a.dll" "D:\A\B\X\a.dll". A file that WorkThread
        /// copied and recorded twice appears on two lines.
        /// </summary>
        private void WriteUpdateInfoLog()
        {
            string s = null;
            if (File.Exists(UpdateInfoLogFilePath) == true)
            {
                File.Delete(UpdateInfoLogFilePath);
            }
            // Throws if the temp folder under the install path is missing; the try around the call
            // in WorkThread then skips the tools that follow.
            StreamWriter sw = File.CreateText(UpdateInfoLogFilePath);

            foreach (UpdateFileInfo updateFileInfo in UpdateFileInfoCollection.UpdateFileInfoList)
            {
                foreach (string tagetDir in updateFileInfo.TagetDirList)
                {
                    s = "Copy \"" + updateFileInfo.FullFileName + "\" \"" + tagetDir + "\"";
                    sw.WriteLine(s);
                }
            }

            sw.Close();
        }

        /// <summary>
        /// Writes each distinct file name once, padded with spaces to 50 characters and followed by
        /// the source file's last write time. The first recorded entry with a name wins, so a.dll
        /// copied from two source folders is listed with the first one's time.
        /// </summary>
        private void WriteUpdateInfoLog(string logFile)
        {
            ArrayList list = new ArrayList();
            ArrayList names = new ArrayList();

            if (File.Exists(logFile) == true)
            {
                File.Delete(logFile);
            }
            StreamWriter sw = File.CreateText(logFile);

            // Write File Name
            foreach (UpdateFileInfo updateFileInfo in UpdateFileInfoCollection.UpdateFileInfoList)
            {
                // ArrayList.Contains uses string equality, which is case-sensitive, so A.DLL and
                // a.dll count as two different names.
                if (names.Contains(updateFileInfo.FileName) == false)
                {
                    names.Add(updateFileInfo.FileName);
                    // The timestamp is taken from the file in the patch, not from the installed
                    // copy.
                    FileInfo fi = new FileInfo(updateFileInfo.FullFileName);

                    // For abc.dll the line is the name, 43 spaces from SpaceString, then the date
                    // and time text starting at column 51.
                    list.Add(updateFileInfo.FileName + SpaceString(updateFileInfo.FileName) + fi.LastWriteTime.ToString());
                }
            }

            foreach (string s in list)
            {
                sw.WriteLine(s);
            }

            sw.Close();
        }

        /// <summary>
        /// Returns 50 minus the name length in spaces: a 7-character name gets 43. For names of 50
        /// characters or more it returns null, which string concatenation treats as empty, so the
        /// timestamp follows the name directly.
        /// </summary>
        private string SpaceString(string fileName)
        {
            int nameLen = fileName.Length;
            int spaceLen = 50 - nameLen;
            string s = null;

            if (spaceLen > 0)
            {
                for (int i = 0; i < spaceLen; i++)
                {
                    s = s + " ";
                }
            }

            return s;
        }

        /// <summary>
        /// Runs the whole patch off the UI thread so the form keeps animating. Order: process
        /// checks, path lookup, backup, service stop, file copies, registration scripts, logs,
        /// update and restore tools, service restart. Early returns and every catch pass through
        /// the finally block that sets finished.
        /// </summary>
        private void WorkThread()
        {
            // Each WriteLog label marks a stage reached; the last label in patch.log shows how far
            // a failed run got.
            WriteLog("GetProcessesByName(\"AppDomain.CurrentDomain.UnhandledException\")");
            // Form1_Load subscribes the same handler. Its subscription is removed first, so the
            // handler runs once.
            AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            // Set only after StopSvs has run, so the general catch restarts services only when
            // this run stopped them.
            bool servicesStopped = false;
            try
            {
                WriteLog("System.Diagnostics.Process");
                // A running PreferenceFrame or AIC_MAIN process aborts the patch before any file
                // is touched; the FieldAccessException carries the executable name to its catch
                // block, which shows it.
                Process[] oProcess = Process.GetProcessesByName("PreferenceFrame");
                if (oProcess.Length != 0)
                {
                    throw new FieldAccessException("PreferenceFrame.exe");
                }

                WriteLog("GetProcessesByName(\"PreferenceFrame\")");

                oProcess = Process.GetProcessesByName("AIC_MAIN");
                if (oProcess.Length != 0)
                {
                    throw new FieldAccessException("AIC_MAIN.exe");
                }

                WriteLog("GetProcessesByName(\"AIC_MAIN\")");

                // The patch content is read from Dlls under the current working directory, which
                // depends on how the patch was launched rather than on where the executable lies.
                string sourcePath = Directory.GetCurrentDirectory() + "\\Dlls";
                if (Directory.Exists(sourcePath) == false) //if Dir does not exist,exit
                {
                    // Without a Dlls folder nothing is changed; the finally block still sets
                    // finished, so the form closes.
                    return;
                }

                WriteLog("Directory.Exists(sourcePath)");

                // Holds both files and subfolders of Dlls: the copy loops use the names of files,
                // and the one-level loop further down uses the folder entries.
                string[] sourceFileName = Directory.GetFileSystemEntries(sourcePath);
                string aicamPath = GetAICAMPathFromRegistry();
                // mfcPath is aicamPath minus its last segment; D:\A\B\C gives D:\A\B. An empty
                // path stays empty and ends the update at the check below. One with no backslash
                // makes LastIndexOf return -1, so Substring throws and the general catch takes over.
                string mfcPath = aicamPath == "" ? "" : aicamPath.Substring(0, aicamPath.LastIndexOf("\\"));
                try
                {
                    // The backup tool runs, and is waited for, only when AIC_MAIN.exe is in the
                    // install folder or DrAbe_Tube.exe is in the 3D-Laser folder beside it. Any
                    // failure here, including a missing backup tool, is ignored and the patch
                    // continues.
                    if (DetectAICAM(aicamPath) == true || DetectTubeCut(mfcPath + "\\3D-Laser") == true)
                    {
                        Process p1 = Process.Start(aicamPath + "\\BackupRestore\\AIC_Backup.exe");
                        WriteLog("AIC_Backup.exe");
                        p1.WaitForExit();
                        WriteLog("AIC_Backup.exe Exit");
                    }
                }
                catch
                {
                }

                // An empty install path ends the patch here, after the backup attempt and before
                // any service is stopped or file copied; the message is printed without waiting
                // for input.
                if (aicamPath == "")
                {
                    Console.WriteLine("Press ENTER key to continue...");
                    return;
                }

                UpdateInfoLogFilePath = aicamPath + "\\temp\\UpdateListLog.txt";
                UpdateInfoLogFileName = aicamPath + "\\temp\\tempFileNameList.txt";

                // Stop Services
                if (DetectAICAM(aicamPath) == true || DetectTubeCut(mfcPath + "\\3D-Laser") == true)
                {
                    // The five services are stopped one at a time, each call blocking until its
                    // service has stopped, before any installed file is replaced.
                    StopSvs("AIC_AutoExecuteService");
                    StopSvs("AIC_NestingService");
                    StopSvs("AIC_ScheduleService");
                    StopSvs("AIC_SequenceService");
                    StopSvs("AIC_ToolAssignmentService");
                    servicesStopped = true;
                }

                Console.WriteLine("Updating files ...");
                // A fixed five-second pause between stopping the services and the first copy.
                Thread.Sleep(5000);

                //LaserProgram
                string[] modeFolders = Directory.GetDirectories(mfcPath);
                // Every direct subfolder of mfcPath gets its existing same-named files replaced by
                // the top-level files of Dlls. Folder entries of Dlls never match there, because
                // File.Exists is false for a directory. If mfcPath does not exist, GetDirectories
                // throws and the general catch ends the patch.
                foreach (string modeFolder in modeFolders)
                {
                    foreach (string sourceFile in sourceFileName)
                    {
                        string fileName = System.IO.Path.GetFileName(sourceFile);
                        XCopyFile(sourcePath, modeFolder, fileName);
                    }
                }

                // Read once and used both by the Common Files copy just below and by the
                // ToolAssignmentMessage copy near the end of the new-file list.
                string commonFilesPath = GetCommonFilesFolderFromRegistry();
                // COMMON
                foreach (string sourceFile in sourceFileName)
                {
                    // The same replace-only-if-present rule is applied to a fixed set of folders
                    // one and two levels under mfcPath, to the Monitor and
                    // BlankProcessVerification folders only when they exist, and to the Common
                    // Files subfolder when that path is known.
                    string fileName = System.IO.Path.GetFileName(sourceFile);
                    XCopyFile(sourcePath, mfcPath + "\\AIC_Main\\BackupRestore", fileName);
                    XCopyFile(sourcePath, mfcPath + "\\AIC_Main\\Stack", fileName);
                    XCopyFile(sourcePath, mfcPath + "\\AIC_Main\\Stack", fileName);
                    XCopyFile(sourcePath, mfcPath + "\\AIC_Main\\Preference", fileName);
                    if (Directory.Exists(mfcPath + "\\AIC_Monitor") == true)
                    {
                        XCopyFile(sourcePath, mfcPath + "\\AIC_Monitor\\SheetEdit", fileName);
                        XCopyFile(sourcePath, mfcPath + "\\AIC_Monitor\\SheetEdit\\Preference", fileName);
                        XCopyFile(sourcePath, mfcPath + "\\AIC_Monitor\\SheetEdit\\Stack", fileName);
                        XCopyFile(sourcePath, mfcPath + "\\AIC_Monitor\\SheetEdit\\Stack", fileName);
                        XCopyFile(sourcePath, mfcPath + "\\AIC_Monitor\\SheetEdit\\AccessTemplate", fileName);
                    }
                    XCopyFile(sourcePath, mfcPath + "\\AIC_Main\\AccessTemplate", fileName);
                    XCopyFile(sourcePath, mfcPath + "\\AIC_COM_DOM\\AccessTemplate", fileName);
                    // The folder name contains a space after AIC_ and must match the installed
                    // folder's name including that space.
                    if (Directory.Exists(mfcPath + "\\AIC_ BlankProcessVerification") == true)
                    {
                        XCopyFile(sourcePath, mfcPath + "\\AIC_ BlankProcessVerification", fileName);
                        XCopyFile(sourcePath, mfcPath + "\\AIC_ BlankProcessVerification\\AccessTemplate", fileName);
                        XCopyFile(sourcePath, mfcPath + "\\AIC_ BlankProcessVerification\\Preference", fileName);
                    }
                    // With an empty Common Files path the target would become a root-relative path
                    // on the current drive, so this copy is skipped.
                    if (commonFilesPath != "")
                    {
                        XCopyFile(sourcePath, commonFilesPath + "\\Fenvilin\\AI-CAM", fileName);
                    }
                }

                // Copy New File
                try
                {
                    // CopyNewFile installs each listed file even if it was absent before, but only
                    // into folders that already exist, and it skips missing sources silently; this
                    // list delivers new files, while the XCopyFile loops only refresh existing
                    // ones. Errors outside CopyNewFile, such as a failed CreateDirectory, end the
                    // rest of this list in the catch below, but the patch goes on.
                    CopyNewFile(sourcePath + "\\AIC_Main\\AICDataLayer.xml", mfcPath + "\\AIC_Main\\AICDataLayer.xml");
                    CopyNewFile(sourcePath + "\\AIC_Main\\AutoMonitor.mdb", mfcPath + "\\AIC_Main\\AutoMonitor.mdb");
                    CopyNewFile(sourcePath + "\\AIC_Main\\SDDCHK_IJP.ini", mfcPath + "\\AIC_Main\\SDDCHK_IJP.ini");
                    CopyNewFile(sourcePath + "\\NflNest.dll", mfcPath + "\\AIC_Nesting\\PNest\\NflNest.dll");

                    // Copies only the top-level files of each folder, creating the destination
                    // folder first.
                    CopyNewFolder(sourcePath + "\\PreferenceFrame\\Combo\\LCC1", mfcPath + "\\PreferenceFrame\\Combo\\LCC1");

                    CopyNewFolder(sourcePath + "\\AIC_Main\\Preference\\TimeStudyData\\TimeCondition\\Apeinfini", mfcPath + "\\AIC_Main\\Preference\\TimeStudyData\\TimeCondition\\Apeinfini");
                    // The Common Program Files location comes from the environment here, not from
                    // the registry value read earlier; the folder is created so the DevExpress
                    // copies below are not skipped.
                    string devexpressPath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + "\\DevExpress\\.NET.2005";
                    if (Directory.Exists(devexpressPath) == false)
                    {
                        Directory.CreateDirectory(devexpressPath);
                    }
                    CopyNewFile(sourcePath + "\\DevExpress.Data3.dll", devexpressPath + "\\DevExpress.Data3.dll");
                    CopyNewFile(sourcePath + "\\DevExpress.XtraGrid3.dll", devexpressPath + "\\DevExpress.XtraGrid3.dll");
                    CopyNewFile(sourcePath + "\\DevExpress.Utils3.dll", devexpressPath + "\\DevExpress.Utils3.dll");
                    CopyNewFile(sourcePath + "\\DevExpress.XtraBars3.dll", devexpressPath + "\\DevExpress.XtraBars3.dll");
                    CopyNewFile(sourcePath + "\\DevExpress.XtraEditors3.dll", devexpressPath + "\\DevExpress.XtraEditors3.dll");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\Laser\\FolderConfiguration.xml", mfcPath + "\\PreferenceFrame\\Laser\\FolderConfiguration.xml");
                    CopyNewFile(sourcePath + "\\AICTurretCnv.exe", mfcPath + "\\AIC_Main\\AICTurretCnv.exe");
                    CopyNewFile(sourcePath + "\\Interop.SY5GENERATORLib.dll", mfcPath + "\\AIC_Main\\Interop.SY5GENERATORLib.dll");
                    CopyNewFile(sourcePath + "\\Interop.SY5GENERATORLib.dll", mfcPath + "\\AIC_COM_DOM\\Interop.SY5GENERATORLib.dll");
                    // Windows paths are not case-sensitive, so the lower-case preference here
                    // matches the Preference folder used as the target.
                    if (Directory.Exists(mfcPath + "\\AIC_Monitor\\SheetEdit\\preference") == true)
                    {
                        CopyNewFile(sourcePath + "\\EditingSetting.xml", mfcPath + "\\AIC_Monitor\\SheetEdit\\Preference\\EditingSetting.xml");
                    }
                    if (Directory.Exists(mfcPath + "\\AIC_ BlankProcessVerification") == true)
                    {
                        CopyNewFile(sourcePath + "\\EditControlLib.dll", mfcPath + "\\AIC_ BlankProcessVerification\\EditControlLib.dll");
                        CopyNewFile(sourcePath + "\\DecoratorLib.dll.dll", mfcPath + "\\AIC_ BlankProcessVerification\\DecoratorLib.dll.dll");
                        CopyNewFile(sourcePath + "\\AIC_PUNCH_ASSIGN_PREFERENCE.dll", mfcPath + "\\AIC_ BlankProcessVerification\\AIC_PUNCH_ASSIGN_PREFERENCE.dll");
                    }
                    CopyNewFile(sourcePath + "\\DecoratorLib.dll.dll", mfcPath + "\\AIC_Autoexecute\\DecoratorLib.dll.dll");
                    CopyNewFile(sourcePath + "\\EditControlLib.dll", mfcPath + "\\AIC_Autoexecute\\EditControlLib.dll");
                    CopyNewFile(sourcePath + "\\AicZip.dll", mfcPath + "\\AIC_Main\\BackupRestore\\AicZip.dll");
                    CopyNewFile(sourcePath + "\\RegSimpleGrid.bat", mfcPath + "\\AIC_Main\\RegSimpleGrid.bat");
                    CopyNewFile(sourcePath + "\\AutoCorrection_Options.xml", mfcPath + "\\AIC_Main\\Temp Data\\AutoCorrection_Options.xml");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\ja\\EditControlLib.resources.dll", mfcPath + "\\PreferenceFrame\\ja\\EditControlLib.resources.dll");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\zh-CHS\\EditControlLib.resources.dll", mfcPath + "\\PreferenceFrame\\zh-CHS\\EditControlLib.resources.dll");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\zh-CN\\EditControlLib.resources.dll", mfcPath + "\\PreferenceFrame\\zh-CN\\EditControlLib.resources.dll");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\de\\EditControlLib.resources.dll", mfcPath + "\\PreferenceFrame\\de\\EditControlLib.resources.dll");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\fr\\EditControlLib.resources.dll", mfcPath + "\\PreferenceFrame\\fr\\EditControlLib.resources.dll");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\es\\EditControlLib.resources.dll", mfcPath + "\\PreferenceFrame\\es\\EditControlLib.resources.dll");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\it\\EditControlLib.resources.dll", mfcPath + "\\PreferenceFrame\\it\\EditControlLib.resources.dll");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\ko\\EditControlLib.resources.dll", mfcPath + "\\PreferenceFrame\\ko\\EditControlLib.resources.dll");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\zh-CHT\\EditControlLib.resources.dll", mfcPath + "\\PreferenceFrame\\zh-CHT\\EditControlLib.resources.dll");
                    CopyNewFile(sourcePath + "\\CSVFormat.xml", mfcPath + "\\AIC_Main\\Preference\\CSVFormat.xml");
                    CopyNewFile(sourcePath + "\\LightAttributeSetting.xml", mfcPath + "\\AIC_Main\\Preference\\LightAttributeSetting.xml");
                    CopyNewFile(sourcePath + "\\PreferenceConfiguration.xml", mfcPath + "\\PreferenceFrame\\My Preference\\PreferenceConfiguration.xml");
                    CopyNewFile(sourcePath + "\\AICBackupRestore.dll", mfcPath + "\\AIC_Main\\BackupRestore\\AICBackupRestore.dll");
                    CopyNewFile(sourcePath + "\\AIC_PUNCH_ASSIGN_PREFERENCE.dll", mfcPath + "\\AIC_Main\\AIC_PUNCH_ASSIGN_PREFERENCE.dll");
                    CopyNewFile(sourcePath + "\\AIC_PUNCH_ASSIGN_PREFERENCE.dll", mfcPath + "\\AIC_Autoexecute\\AIC_PUNCH_ASSIGN_PREFERENCE.dll");
                    CopyNewFile(sourcePath + "\\Interop.COMPUTESEVENTLib.dll", mfcPath + "\\AIC_Main\\Stack\\Interop.COMPUTESEVENTLib.dll");
                    CopyNewFile(sourcePath + "\\F1-UNL.xml", mfcPath + "\\AIC_Sequence\\F1-UNL.xml");
                    CopyNewFile(sourcePath + "\\F1-UNL.xml", mfcPath + "\\AIC_Main\\Preference\\F1-UNL.xml");
                    CopyNewFile(sourcePath + "\\C1-UNL.xml", mfcPath + "\\AIC_Sequence\\C1-UNL.xml");
                    CopyNewFile(sourcePath + "\\C1-UNL.xml", mfcPath + "\\AIC_Main\\Preference\\C1-UNL.xml");
 
                    CopyNewFile(sourcePath + "\\AIC_Sequence\\LCAPRM384-UNL.xml", mfcPath + "\\AIC_Sequence\\LCAPRM384-UNL.xml");
                    CopyNewFile(sourcePath + "\\AIC_Sequence\\LCAPRM383-UNL.xml", mfcPath + "\\AIC_Sequence\\LCAPRM383-UNL.xml");
                    CopyNewFile(sourcePath + "\\AIC_Sequence\\EMLPRM383-UNL.xml", mfcPath + "\\AIC_Sequence\\EMLPRM383-UNL.xml");
                    CopyNewFile(sourcePath + "\\AIC_Sequence\\EMLPRM384-UNL.xml", mfcPath + "\\AIC_Sequence\\EMLPRM384-UNL.xml");
                    CopyNewFile(sourcePath + "\\AIC_Sequence\\EML-UNL.xml", mfcPath + "\\AIC_Sequence\\EML-UNL.xml");
                    CopyNewFile(sourcePath + "\\SequenceResource.dat", mfcPath + "\\AIC_Sequence\\SequenceResource.dat");
                    CopyNewFile(sourcePath + "\\SequenceResource.dat", mfcPath + "\\AIC_Main\\Stack\\SequenceResource.dat");
                    CopyNewFile(sourcePath + "\\AIC_Sequence\\EML-UNL.xml", mfcPath + "\\AIC_Sequence\\EML-UNL.xml");
                    CopyNewFile(sourcePath + "\\AIC_Main\\Preference\\LCAPRM383-UNL.xml", mfcPath + "\\AIC_Main\\Preference\\LCAPRM383-UNL.xml");
                    CopyNewFile(sourcePath + "\\AIC_Main\\Preference\\EMLPRM383-UNL.xml", mfcPath + "\\AIC_Main\\Preference\\EMLPRM383-UNL.xml");
                    CopyNewFile(sourcePath + "\\NCS_LKIPR3A.dll", mfcPath + "\\AIC_ToolAssign\\NCS_LKIPR3A.dll");
                    CopyNewFile(sourcePath + "\\NCS_LKIPR3L.dll", mfcPath + "\\AIC_ToolAssign\\NCS_LKIPR3L.dll");
                    CopyNewFile(sourcePath + "\\SERIES.dll", mfcPath + "\\AIC_ToolAssign\\SERIES.dll");
                    CopyNewFile(sourcePath + "\\COMPNCSY2.dll", mfcPath + "\\AIC_Sequence\\COMPNCSY2.dll");
                    CopyNewFile(sourcePath + "\\ConvertNcSy2ToLinea5.exe", mfcPath + "\\AIC_Sequence\\ConvertNcSy2ToLinea5.exe");
                    CopyNewFile(sourcePath + "\\NCS_LKIPR3A.dll", mfcPath + "\\AIC_Nesting\\NCS_LKIPR3A.dll");
                    CopyNewFile(sourcePath + "\\NCS_LKIPR3L.dll", mfcPath + "\\AIC_Nesting\\NCS_LKIPR3L.dll");
                    CopyNewFile(sourcePath + "\\SERIES.dll", mfcPath + "\\AIC_Nesting\\SERIES.dll");
                    CopyNewFile(sourcePath + "\\COMPPICKUP.dll", mfcPath + "\\AIC_Nesting\\COMPPICKUP.dll");
                    CopyNewFile(sourcePath + "\\COMPVPS.dll", mfcPath + "\\AIC_Nesting\\COMPVPS.dll");
                    CopyNewFile(sourcePath + "\\MarkChar.dll", mfcPath + "\\AIC_Nesting\\MarkChar.dll");
                    CopyNewFile(sourcePath + "\\NCS_LKIPR3A.dll", mfcPath + "\\AIC_Main\\NCS_LKIPR3A.dll");
                    CopyNewFile(sourcePath + "\\NCS_LKIPR3L.dll", mfcPath + "\\AIC_Main\\NCS_LKIPR3L.dll");
                    CopyNewFile(sourcePath + "\\SERIES.dll", mfcPath + "\\AIC_Main\\SERIES.dll");
                    CopyNewFile(sourcePath + "\\COMPPICKUP.dll", mfcPath + "\\AIC_Main\\COMPPICKUP.dll");
                    CopyNewFile(sourcePath + "\\COMPVPS.dll", mfcPath + "\\AIC_Main\\COMPVPS.dll");
                    CopyNewFile(sourcePath + "\\COMPPICKUP.DLL", mfcPath + "\\AIC_Sequence\\COMPPICKUP.DLL");
                    CopyNewFile(sourcePath + "\\AUTOPICKUP.DLL", mfcPath + "\\AIC_Sequence\\AUTOPICKUP.DLL");
                    // Created first because CopyNewFile skips a file whose destination folder is
                    // missing.
                    if (!Directory.Exists(mfcPath + "\\AIC_Main\\Preference\\TimeStudyData"))
                    {
                        Directory.CreateDirectory(mfcPath + "\\AIC_Main\\Preference\\TimeStudyData");
                    }
                    CopyNewFile(sourcePath + "\\XMLCMacalSet.xml", mfcPath + "\\AIC_Main\\Preference\\TimeStudyData\\XMLCMacalSet.xml");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\ApioABinML31.dll", mfcPath + "\\AIC_COM_DOM\\ApioABinML31.dll");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\RegDOM.dll", mfcPath + "\\AIC_COM_DOM\\RegDOM.dll");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\AIC_COM_DOM.dll", mfcPath + "\\AIC_COM_DOM\\AIC_COM_DOM.dll");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\MiniSDDSave.dll", mfcPath + "\\AIC_COM_DOM\\MiniSDDSave.dll");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\SavePart.dll", mfcPath + "\\AIC_COM_DOM\\SavePart.dll");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\AsiAICAMSPToolImportDialog.dll", mfcPath + "\\AIC_COM_DOM\\AsiAICAMSPToolImportDialog.dll");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\APDOM_Save.exe", mfcPath + "\\AIC_COM_DOM\\APDOM_Save.exe");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\AutoCorrection.dll", mfcPath + "\\AIC_COM_DOM\\AutoCorrection.dll");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\AvonDataSelectionDialog.dll", mfcPath + "\\AIC_COM_DOM\\AvonDataSelectionDialog.dll");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\OpenDWG.dll", mfcPath + "\\AIC_COM_DOM\\OpenDWG.dll");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\AsiAICAMFileOpenDialog.dll", mfcPath + "\\AIC_COM_DOM\\AsiAICAMFileOpenDialog.dll");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\AsiAICAMFileBrowsing.dll", mfcPath + "\\AIC_COM_DOM\\AsiAICAMFileBrowsing.dll");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\Fenvilin.Avon.Data.xml", mfcPath + "\\AIC_COM_DOM\\Config\\Fenvilin.Avon.Data.xml");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\ShapesandForming.dll", mfcPath + "\\AIC_COM_DOM\\ShapesandForming.dll");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\FormingPartPreview.dll", mfcPath + "\\AIC_COM_DOM\\FormingPartPreview.dll");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\ja\\ShapesandForming.resources.dll", mfcPath + "\\AIC_COM_DOM\\ja\\ShapesandForming.resources.dll");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\zh-CN\\ShapesandForming.resources.dll", mfcPath + "\\AIC_COM_DOM\\zh-CN\\ShapesandForming.resources.dll");
                    // The AvonResource folders under AIC_COM_DOM, AIC_Main and AIC_Autoexecute are
                    // created for the same reason, so the resource XML files below are installed
                    // into each.
                    if (!Directory.Exists(mfcPath + "\\AIC_COM_DOM\\AvonResource"))
                    {
                        Directory.CreateDirectory(mfcPath + "\\AIC_COM_DOM\\AvonResource");
                    }
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\AVONResourceManager.dll", mfcPath + "\\AIC_COM_DOM\\AVONResourceManager.dll");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\AvonResource\\AVONResource_Chinese.xml", mfcPath + "\\AIC_COM_DOM\\AvonResource\\AVONResource_Chinese.xml");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\AvonResource\\AVONResource_English.xml", mfcPath + "\\AIC_COM_DOM\\AvonResource\\AVONResource_English.xml");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\AvonResource\\AVONResource_Japanese.xml", mfcPath + "\\AIC_COM_DOM\\AvonResource\\AVONResource_Japanese.xml");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\AvonResource\\AVONResource_Korean.xml", mfcPath + "\\AIC_COM_DOM\\AvonResource\\AVONResource_Korean.xml");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\AvonResource\\AVONResourceList.xml", mfcPath + "\\AIC_COM_DOM\\AvonResource\\AVONResourceList.xml");
                    if (!Directory.Exists(mfcPath + "\\AIC_Main\\AvonResource"))
                    {
                        Directory.CreateDirectory(mfcPath + "\\AIC_Main\\AvonResource");
                    }
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\AVONResourceManager.dll", mfcPath + "\\AIC_Main\\AVONResourceManager.dll");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\AvonResource\\AVONResource_Chinese.xml", mfcPath + "\\AIC_Main\\AvonResource\\AVONResource_Chinese.xml");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\AvonResource\\AVONResource_English.xml", mfcPath + "\\AIC_Main\\AvonResource\\AVONResource_English.xml");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\AvonResource\\AVONResource_Japanese.xml", mfcPath + "\\AIC_Main\\AvonResource\\AVONResource_Japanese.xml");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\AvonResource\\AVONResource_Korean.xml", mfcPath + "\\AIC_Main\\AvonResource\\AVONResource_Korean.xml");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\AvonResource\\AVONResourceList.xml", mfcPath + "\\AIC_Main\\AvonResource\\AVONResourceList.xml");
                    CopyNewFile(sourcePath + "\\AIC_InterfaceLib.dll", mfcPath + "\\AIC_COM_DOM\\AIC_InterfaceLib.dll");
                    if (!Directory.Exists(mfcPath + "\\AIC_Autoexecute\\AvonResource"))
                    {
                        Directory.CreateDirectory(mfcPath + "\\AIC_Autoexecute\\AvonResource");
                    }
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\AVONResourceManager.dll", mfcPath + "\\AIC_Autoexecute\\AVONResourceManager.dll");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\AvonResource\\AVONResource_Chinese.xml", mfcPath + "\\AIC_Autoexecute\\AvonResource\\AVONResource_Chinese.xml");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\AvonResource\\AVONResource_English.xml", mfcPath + "\\AIC_Autoexecute\\AvonResource\\AVONResource_English.xml");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\AvonResource\\AVONResource_Japanese.xml", mfcPath + "\\AIC_Autoexecute\\AvonResource\\AVONResource_Japanese.xml");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\AvonResource\\AVONResource_Korean.xml", mfcPath + "\\AIC_Autoexecute\\AvonResource\\AVONResource_Korean.xml");
                    CopyNewFile(sourcePath + "\\AIC_COM_DOM\\AvonResource\\AVONResourceList.xml", mfcPath + "\\AIC_Autoexecute\\AvonResource\\AVONResourceList.xml");
                    CopyNewFile(sourcePath + "\\CRPE32.DLL", mfcPath + "\\AIC_COM_DOM\\CRPE32.DLL");
                    CopyNewFile(sourcePath + "\\CRPE32.DLL", mfcPath + "\\AIC_COM_DOM\\AutoSave\\CRPE32.DLL");
                    CopyNewFile(sourcePath + "\\msvcp60.dll", mfcPath + "\\AIC_COM_DOM\\msvcp60.dll");
                    CopyNewFile(sourcePath + "\\AIC_Main\\Custom_Model\\PartInfoWithoutImage2.rpx", mfcPath + "\\AIC_Main\\Custom_Model\\PartInfoWithoutImage2.rpx");
                    CopyNewFile(sourcePath + "\\AIC_Main\\Custom_Model\\PartListOfStacking2.rpx", mfcPath + "\\AIC_Main\\Custom_Model\\PartListOfStacking2.rpx");
                    CopyNewFile(sourcePath + "\\AIC_Main\\Custom_Model\\PartInfoWithoutImage3.rpx", mfcPath + "\\AIC_Main\\Custom_Model\\PartInfoWithoutImage3.rpx");
                    CopyNewFile(sourcePath + "\\AIC_Main\\Custom_Model\\PartInfoWithoutImage4.rpx", mfcPath + "\\AIC_Main\\Custom_Model\\PartInfoWithoutImage4.rpx");
                    CopyNewFile(sourcePath + "\\AIC_Main\\Custom_Model\\detailtools.rpx", mfcPath + "\\AIC_Main\\Custom_Model\\detailtools.rpx");
                    CopyNewFile(sourcePath + "\\AIC_Main\\Custom_Model\\ScheduleSetupdetailsheet.rpx", mfcPath + "\\AIC_Main\\Custom_Model\\ScheduleSetupdetailsheet.rpx");
                    CopyNewFile(sourcePath + "\\AIC_Main\\Custom_Model\\ScheduleSetupHeader.rpx", mfcPath + "\\AIC_Main\\Custom_Model\\ScheduleSetupHeader.rpx");
                    CopyNewFile(sourcePath + "\\AIC_Main\\Custom_Model\\ScheduleSetupMid.rpx", mfcPath + "\\AIC_Main\\Custom_Model\\ScheduleSetupMid.rpx");
                    CopyNewFile(sourcePath + "\\RescueBackup.exe", mfcPath + "\\AIC_Main\\RescueBackup.exe");
                    CopyNewFile(sourcePath + "\\AIC_Main\\Custom_Model\\ScheduleSetupTools.rpx", mfcPath + "\\AIC_Main\\Custom_Model\\ScheduleSetupTools.rpx");
                    CopyNewFile(sourcePath + "\\AIC_Main\\Custom_Model\\ScheduleSetupVerHeader.rpx", mfcPath + "\\AIC_Main\\Custom_Model\\ScheduleSetupVerHeader.rpx");
                    CopyNewFile(sourcePath + "\\AIC_Main\\Custom_Model\\ScheduleSetupVerMid.rpx", mfcPath + "\\AIC_Main\\Custom_Model\\ScheduleSetupVerMid.rpx");
                    CopyNewFile(sourcePath + "\\AIC_Main\\Custom_Model\\ScheduleSetupVerSheet.rpx", mfcPath + "\\AIC_Main\\Custom_Model\\ScheduleSetupVerSheet.rpx");
                    CopyNewFile(sourcePath + "\\Commands65.xml", mfcPath + "\\AIC_Main\\AccessTemplate\\Commands65.xml");
                    CopyNewFile(sourcePath + "\\Commands65.xml", mfcPath + "\\AIC_Autoexecute\\AccessTemplate\\Commands65.xml");
                    CopyNewFile(sourcePath + "\\AvonConfig.ini", mfcPath + "\\AIC_Main\\AvonConfig.ini");
                    CopyNewFile(sourcePath + "\\AvonLoadConfig.ini", mfcPath + "\\AIC_Main\\AvonLoadConfig.ini");
                    CopyNewFile(sourcePath + "\\AIC_PRE_TK_Editor.exe", mfcPath + "\\AIC_Main\\AIC_PRE_TK_Editor.exe");
                    CopyNewFile(sourcePath + "\\AIC_Main\\zh-CN\\AIC_PRE_TK_Editor.resources.dll", mfcPath + "\\AIC_Main\\zh-CN\\AIC_PRE_TK_Editor.resources.dll");
                    CopyNewFile(sourcePath + "\\AIC_Main\\ja\\AIC_PRE_TK_Editor.resources.dll", mfcPath + "\\AIC_Main\\ja\\AIC_PRE_TK_Editor.resources.dll");
                    CopyNewFile(sourcePath + "\\AIC_Main\\ko\\AIC_PRE_TK_Editor.resources.dll", mfcPath + "\\AIC_Main\\ko\\AIC_PRE_TK_Editor.resources.dll");
                    CopyNewFile(sourcePath + "\\AIC_Main\\Custom_Model\\SheetInfoLaserProcessTime.rpx", mfcPath + "\\AIC_Main\\Custom_Model\\SheetInfoLaserProcessTime.rpx");
                    CopyNewFile(sourcePath + "\\AIC_Main\\Custom_Model\\SheetInfoComboProcessTime.rpx", mfcPath + "\\AIC_Main\\Custom_Model\\SheetInfoComboProcessTime.rpx");
                    CopyNewFile(sourcePath + "\\AIC_Main\\Custom_Model\\SheetInfoPunchProcessTime.rpx", mfcPath + "\\AIC_Main\\Custom_Model\\SheetInfoPunchProcessTime.rpx");
                    CopyNewFile(sourcePath + "\\Controls.dll", mfcPath + "\\PreferenceFrame\\Controls.dll");
                    CopyNewFile(sourcePath + "\\AIC_PUNCH_IndexTool_PREFERENCE.dll", mfcPath + "\\PreferenceFrame\\AIC_PUNCH_IndexTool_PREFERENCE.dll");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\zh-CN\\AIC_PUNCH_IndexTool_PREFERENCE.resources.dll", mfcPath + "\\PreferenceFrame\\zh-CN\\AIC_PUNCH_IndexTool_PREFERENCE.resources.dll");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\ja\\AIC_PUNCH_IndexTool_PREFERENCE.resources.dll", mfcPath + "\\PreferenceFrame\\ja\\AIC_PUNCH_IndexTool_PREFERENCE.resources.dll");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\ko\\AIC_PUNCH_IndexTool_PREFERENCE.resources.dll", mfcPath + "\\PreferenceFrame\\ko\\AIC_PUNCH_IndexTool_PREFERENCE.resources.dll");
                    CopyNewFile(sourcePath + "\\AIC_COM_FORMING_PREFERENCE.dll", mfcPath + "\\PreferenceFrame\\AIC_COM_FORMING_PREFERENCE.dll");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\zh-CN\\AIC_COM_FORMING_PREFERENCE.resources.dll", mfcPath + "\\PreferenceFrame\\zh-CN\\AIC_COM_FORMING_PREFERENCE.resources.dll");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\ja\\AIC_COM_FORMING_PREFERENCE.resources.dll", mfcPath + "\\PreferenceFrame\\ja\\AIC_COM_FORMING_PREFERENCE.resources.dll");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\ko\\AIC_COM_FORMING_PREFERENCE.resources.dll", mfcPath + "\\PreferenceFrame\\ko\\AIC_COM_FORMING_PREFERENCE.resources.dll");
                    CopyNewFile(sourcePath + "\\AIC_COM_DEADZONE_PREFERENCE.dll", mfcPath + "\\PreferenceFrame\\AIC_COM_DEADZONE_PREFERENCE.dll");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\zh-CN\\AIC_COM_DEADZONE_PREFERENCE.resources.dll", mfcPath + "\\PreferenceFrame\\zh-CN\\AIC_COM_DEADZONE_PREFERENCE.resources.dll");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\ja\\AIC_COM_DEADZONE_PREFERENCE.resources.dll", mfcPath + "\\PreferenceFrame\\ja\\AIC_COM_DEADZONE_PREFERENCE.resources.dll");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\ko\\AIC_COM_DEADZONE_PREFERENCE.resources.dll", mfcPath + "\\PreferenceFrame\\ko\\AIC_COM_DEADZONE_PREFERENCE.resources.dll");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\it\\AIC_LAS_LasToolConditionCut.resources.dll", mfcPath + "\\PreferenceFrame\\it\\AIC_LAS_LasToolConditionCut.resources.dll");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\zh-CN\\AIC_COM_JOINTTABLE_PREFERENCE.resources.dll", mfcPath + "\\PreferenceFrame\\zh-CN\\AIC_COM_JOINTTABLE_PREFERENCE.resources.dll");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\ja\\AIC_COM_JOINTTABLE_PREFERENCE.resources.dll", mfcPath + "\\PreferenceFrame\\ja\\AIC_COM_JOINTTABLE_PREFERENCE.resources.dll");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\ko\\AIC_COM_JOINTTABLE_PREFERENCE.resources.dll", mfcPath + "\\PreferenceFrame\\ko\\AIC_COM_JOINTTABLE_PREFERENCE.resources.dll");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\zh-CHS\\AIC_COM_JOINTTABLE_PREFERENCE.resources.dll", mfcPath + "\\PreferenceFrame\\zh-CHS\\AIC_COM_JOINTTABLE_PREFERENCE.resources.dll");
                    CopyNewFile(sourcePath + "\\AIC_COM_JOINTTABLE_PREFERENCE.dll", mfcPath + "\\PreferenceFrame\\AIC_COM_JOINTTABLE_PREFERENCE.dll");
                    CopyNewFile(sourcePath + "\\AIC_StationPreference.dll", mfcPath + "\\PreferenceFrame\\AIC_StationPreference.dll");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\zh-CN\\AIC_StationPreference.resources.dll", mfcPath + "\\PreferenceFrame\\zh-CN\\AIC_StationPreference.resources.dll");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\ja\\AIC_StationPreference.resources.dll", mfcPath + "\\PreferenceFrame\\ja\\AIC_StationPreference.resources.dll");
                    CopyNewFile(sourcePath + "\\PreferenceFrame\\ko\\AIC_StationPreference.resources.dll", mfcPath + "\\PreferenceFrame\\ko\\AIC_StationPreference.resources.dll");

                    // The LeadInOut files are installed only when SheetEdit exists; each language
                    // file still needs its own language folder to exist, or CopyNewFile skips it.
                    if (Directory.Exists(mfcPath + "\\AIC_Monitor\\SheetEdit") == true)
                    {
                        CopyNewFile(sourcePath + "\\AIC_Monitor\\SheetEdit\\zh-CN\\LeadInOut.resources.dll", mfcPath + "\\AIC_Monitor\\SheetEdit\\zh-CN\\LeadInOut.resources.dll");
                        CopyNewFile(sourcePath + "\\AIC_Monitor\\SheetEdit\\ja\\LeadInOut.resources.dll", mfcPath + "\\AIC_Monitor\\SheetEdit\\ja\\LeadInOut.resources.dll");
                        CopyNewFile(sourcePath + "\\AIC_Monitor\\SheetEdit\\ko\\LeadInOut.resources.dll", mfcPath + "\\AIC_Monitor\\SheetEdit\\ko\\LeadInOut.resources.dll");
                        CopyNewFile(sourcePath + "\\AIC_Monitor\\SheetEdit\\zh-CHS\\LeadInOut.resources.dll", mfcPath + "\\AIC_Monitor\\SheetEdit\\zh-CHS\\LeadInOut.resources.dll");
                        CopyNewFile(sourcePath + "\\AIC_Monitor\\SheetEdit\\LeadInOut.dll", mfcPath + "\\AIC_Monitor\\SheetEdit\\LeadInOut.dll");
                        CopyNewFile(sourcePath + "\\AIC_PUNCH_ASSIGN_PREFERENCE.dll", mfcPath + "\\AIC_Monitor\\SheetEdit\\AIC_PUNCH_ASSIGN_PREFERENCE.dll");
                    }

                    // With an empty Common Files path this target is a root-relative path on the
                    // current drive, and CopyNewFile copies only if that folder exists there.
                    CopyNewFile(sourcePath + "\\ToolAssignmentMessage.xml", commonFilesPath + "\\Fenvilin\\AI-CAM\\ToolAssignmentMessage.xml");
                    CopyNewFile(sourcePath + "\\ToolAssignmentMessage.xml", mfcPath + "\\AIC_Sequence\\ToolAssignmentMessage.xml");
                    CopyNewFile(sourcePath + "\\ToolAssignmentMessage.xml", mfcPath + "\\AIC_Nesting\\ToolAssignmentMessage.xml");
                }
                catch
                {
                }

                // FABISIM  PATCH
                if (DetectAICAM(aicamPath) == true)
                {
                    // These copies are outside any local try. One failure ends the patch in the
                    // general catch, before the logs and restore. Without FabriSIM in the registry
                    // they are skipped.
                    string fabriSIMBinPath = GetFabriSIMPath();
                    if (Directory.Exists(sourcePath + "\\FABRISIM") == true && fabriSIMBinPath != null)
                    {
                        // Files of the FABRISIM subfolder are copied flat into the bin folder,
                        // whether or not they existed there, each after clearing read-only on an
                        // existing target.
                        string[] sourceFile = Directory.GetFiles(sourcePath + "\\FABRISIM");

                        foreach (string file in sourceFile)
                        {
                            string fileName = System.IO.Path.GetFileName(file);

                            SetFileNomal(fabriSIMBinPath + "\\" + fileName);
                            File.Copy(file, fabriSIMBinPath + "\\" + fileName, true);
                            AddUpdateInfoToList(file, fabriSIMBinPath + "\\" + fileName);
                        }
                    }
                }

                // programPath is the folder above mfcPath, because mfcPath is a prefix of
                // aicamPath: for D:\A\B\C, mfcPath is D:\A\B, its last backslash is at index 4,
                // and the result is D:\A. This runs outside a local try, so a failure goes to the
                // general catch.
                string programPath = aicamPath.Substring(0, mfcPath.LastIndexOf("\\"));

                // FileAcccessToUsers
                if (File.Exists(sourcePath + "\\FileAcccessToUsers.bat") == true)
                {
                    // The batch file is copied into programPath whether or not a copy already
                    // exists there, and the copy is recorded for the logs.
                    SetFileNomal(programPath + "\\FileAcccessToUsers.bat");
                    File.Copy(sourcePath + "\\FileAcccessToUsers.bat", programPath + "\\FileAcccessToUsers.bat", true);
                    AddUpdateInfoToList(sourcePath + "\\FileAcccessToUsers.bat", programPath + "\\FileAcccessToUsers.bat");
                }

                //FolderName
                string[] sourceFolderNames = Directory.GetDirectories(sourcePath);
                string folderName;
                // Every subfolder of Dlls is mirrored onto the same-named folder under mfcPath
                // through XCopyFolder; only files already there are replaced and no file or folder
                // is created.
                foreach (string folder in sourceFolderNames)
                {
                    folderName = System.IO.Path.GetFileName(folder);
                    XCopyFolder(folder, mfcPath + "\\" + folderName);
                }

                // A pass over the folder entries of Dlls one level deeper: each file in Dlls\X\Y
                // replaces an existing file at mfcPath\X\Y by delete and copy. These files were
                // also handled by the XCopyFolder pass above, so they are recorded a second time.
                foreach (string sourceFile in sourceFileName)
                {
                    string fileName = System.IO.Path.GetFileName(sourceFile);

                    // File entries of Dlls are skipped here; the mode-folder and common loops
                    // handled them.
                    if (Directory.Exists(sourceFile) == true)
                    {
                        string[] subModeFolders = Directory.GetDirectories(sourceFile);

                        foreach (string modeFolder in subModeFolders)
                        {
                            string modeFolderName = System.IO.Path.GetFileName(modeFolder);
                            string[] cFiles = Directory.GetFiles(modeFolder);

                            foreach (string cFile in cFiles)
                            {
                                string cFileName = System.IO.Path.GetFileName(cFile);

                                if (File.Exists(mfcPath + "\\" + fileName + "\\" + modeFolderName + "\\" + cFileName) == true)
                                {                                    
                                    // Read-only is cleared because File.Delete fails on a
                                    // read-only file; the copy then creates the file anew, so no
                                    // overwrite flag is needed.
                                    File.SetAttributes(mfcPath + "\\" + fileName + "\\" + modeFolderName + "\\" + cFileName, FileAttributes.Normal);
                                    File.Delete(mfcPath + "\\" + fileName + "\\" + modeFolderName + "\\" + cFileName);

                                    File.Copy(cFile, mfcPath + "\\" + fileName + "\\" + modeFolderName + "\\" + cFileName);
                                    AddUpdateInfoToList(cFile, mfcPath + "\\" + fileName + "\\" + modeFolderName + "\\" + cFileName);
                                }
                            }
                        }
                    }
                }

                // TimeStudyLib.dll
                if (DetectAICAM(aicamPath) == true || DetectTubeCut(mfcPath + "\\3D-Laser") == true)
                {
                    // Both installed copies are written before either is recorded, so if the
                    // second copy throws, neither appears in the logs.
                    if (File.Exists(sourcePath + "\\TimeStudyLib.dll") == true)
                    {
                        SetFileNomal(mfcPath + "\\AIC_Autoexecute\\TimeStudyLib.dll");
                        File.Copy(sourcePath + "\\TimeStudyLib.dll", mfcPath + "\\AIC_Autoexecute\\TimeStudyLib.dll", true);
                        SetFileNomal(mfcPath + "\\AIC_Main\\TimeStudyLib.dll");
                        File.Copy(sourcePath + "\\TimeStudyLib.dll", mfcPath + "\\AIC_Main\\TimeStudyLib.dll", true);
                        AddUpdateInfoToList(sourcePath + "\\TimeStudyLib.dll", mfcPath + "\\AIC_Autoexecute\\TimeStudyLib.dll");
                        AddUpdateInfoToList(sourcePath + "\\TimeStudyLib.dll", mfcPath + "\\AIC_Main\\TimeStudyLib.dll");
                    }
                }

                //Bat file
                try
                {
                    // Any one of these DLLs in the patch starts the GAC batch file with Dlls as
                    // its working directory. The patch does not wait for it, and a failure to
                    // start it is ignored.
                    if (File.Exists(sourcePath + "\\DevExpress.Data3.dll") == true
                        || File.Exists(sourcePath + "\\AIC_InterfaceLib.dll") == true
                        || File.Exists(sourcePath + "\\AICAMForCom.dll") == true
                        || File.Exists(sourcePath + "\\AccessInformation.dll") == true
                        || File.Exists(sourcePath + "\\AccessInformationData.dll") == true)
                    {
                        ProcessStartInfo info = new ProcessStartInfo(sourcePath + "\\UpdateInterfaceLibToGAC.Bat");
                        info.WorkingDirectory = sourcePath;
                        Process.Start(info);
                    }
                }
                catch
                {
                }

                // COMReg.bat is started without waiting and outside a local try: if it cannot be
                // started, Process.Start throws and the general catch ends the patch before the
                // logs and tools below run.
                if (File.Exists(sourcePath + "\\AIC_COM_DOM.dll") == true
                     || File.Exists(sourcePath + "\\NESTINGCOM.dll") == true)
                {
                    Process.Start(sourcePath + "\\COMReg.bat");
                }

                // Delete Master temp folder
                if (File.Exists(sourcePath + "\\Master\\Master.zip") == true
                    && Directory.Exists(mfcPath + "\\Master\\temp") == true)
                {
                    // When the patch carries Master\Master.zip, the installed Master\temp folder
                    // is removed with everything in it.
                    Directory.Delete(mfcPath + "\\Master\\temp", true);
                }

                try
                {
                    // Logs are written and the tools run only when a product executable is
                    // detected. UpdateAutoDB must exit before the restore tool starts, and the
                    // restore tool is not waited for. Any failure skips the rest of this block but
                    // not the service restart below.
                    if (DetectAICAM(aicamPath) == true || DetectTubeCut(mfcPath + "\\3D-Laser") == true)
                    {
                        WriteUpdateInfoLog();
                        WriteUpdateInfoLog(UpdateInfoLogFileName);

                        Process p1 = Process.Start(mfcPath + "\\AIC_Autoexecute\\UpdateAutoDB.exe");
                        p1.WaitForExit();

                        Process.Start(aicamPath + "\\BackupRestore\\AIC_Restore.exe");
                    }
                }
                catch
                {

                }

                // Start Services
                if (DetectAICAM(aicamPath) == true || DetectTubeCut(mfcPath + "\\3D-Laser") == true)
                {
                    // Services are started again only if a product executable is still detected at
                    // this point.
                    StartServices();
                }

                // The success message is printed without waiting for input; the finally block then
                // sets finished, and the next timer tick closes the form.
                Console.WriteLine("Patch has finished successfully!");
                Console.WriteLine("Press ENTER key to continue...");
            }
            catch (System.FieldAccessException error)
            {
                // Raised by the process checks at the start, before any file or service is
                // changed. The console read blocks before the message box appears, and the form
                // stays open until both are done.
                Console.WriteLine("The process cannot access the file \"" + error.Message + "\",because it is used by another process!");
                Console.WriteLine("Press ENTER key to exit...");
                Console.Read();
                System.Windows.Forms.MessageBox.Show("The process cannot access the file \"" + error.Message + "\",because it is used by another process!");
                finished = true;
            }
            catch (System.Security.SecurityException)
            {
                // Waits for console input and then 50 seconds before the message box; finished is
                // set only after that, so the form stays open the whole time.
                Console.WriteLine("CAS Permission error!");
                Console.WriteLine("Please make sure you have administrator right and files not in use!");
                Console.WriteLine("Press ENTER key to exit...");
                Console.Read();
                Thread.Sleep(50000);
                System.Windows.Forms.MessageBox.Show("Please make sure you have administrator right and files not in use!");
                finished = true;
                return;
            }catch (Exception e)
            {
                // The services stopped above are started again, so a failed update does not leave
                // them down.
                if (servicesStopped == true)
                {
                    StartServices();
                }
                // Prints the failure's message, then does the same blocking read, 50-second pause
                // and message box as the SecurityException path.
                Console.WriteLine(e.Message);
                Console.WriteLine("Patch failed!");
                Console.WriteLine("Please make sure you have administrator right and files not in use!");
                Console.WriteLine("Press ENTER key to exit...");
                Console.Read();
                Thread.Sleep(50000);
                System.Windows.Forms.MessageBox.Show("Please make sure you have administrator right and files not in use!");
                finished = true;
                return;
            }
            finally
            {
                // Runs on every way out of WorkThread, including the early returns and the catch
                // blocks, so each of them signals the timer to close the form.
                finished = true;
            }
        }

        /// <summary>
        /// True when AIC_MAIN.exe exists in the given folder. With an empty path the test becomes
        /// \AIC_MAIN.exe on the root of the current drive.
        /// </summary>
        private bool DetectAICAM(string AICAMPath)
        {
            if (File.Exists(AICAMPath + "\\AIC_MAIN.exe") == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when DrAbe_Tube.exe exists in the given folder; WorkThread passes the 3D-Laser
        /// folder beside the install folder.
        /// </summary>
        private bool DetectTubeCut(string TubeCutPath)
        {
            if (File.Exists(TubeCutPath + "\\DrAbe_Tube.exe") == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs on the UI thread at the timer's interval, 100 ms by default as none is set, moving
        /// the bar by Step and wrapping to Minimum once Maximum is reached, so the bar loops rather
        /// than showing real progress. It also polls finished and closes the form when it is set.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                progressBar1.Enabled = true;
                // EditValue is read back as text and parsed; if reading or parsing throws, the
                // catch below stops the timer and closes the form.
                int pos = int.Parse(progressBar1.EditValue.ToString());

                // With Step 10 and Maximum 100, for example, the value goes 90, then 100, then
                // back to Minimum on the next tick.
                if (pos >= progressBar1.Properties.Maximum)
                {
                    progressBar1.EditValue = progressBar1.Properties.Minimum.ToString();
                }
                else
                {
                    pos = progressBar1.Properties.Step + pos;
                    progressBar1.EditValue = pos.ToString();
                }

                if (finished == true)
                {
                    timer1.Enabled = false;
                    // Closing the form ends Application.Run in Main; WorkThread has already
                    // reached its finally block by this point.
                    this.Close();
                }
            }
            catch
            {
                timer1.Enabled = false;
                this.Close();
            }
        }

        /// <summary>
        /// Clears read-only and other attributes on an existing file so that a following overwrite
        /// or delete can go ahead; does nothing for a missing file.
        /// </summary>
        private void SetFileNomal(string filePath)
        {
            if (File.Exists(filePath) == true)
            {
                File.SetAttributes(filePath, FileAttributes.Normal);
            }
        }
	}
}
