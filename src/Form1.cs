/*
 * Runs a small, semi-transparent window that minimizes itself when it is first activated and
 * starts a half-second timer, and the timer's tick does all the work. The tick reads a
 * pipe-separated command line and makes sure the SwPrv and VSS services are running. It then
 * checks each argument and either creates a shadow copy of the source volume (action 1) or deletes
 * the one recorded in the log folder (action 2), through the nested fenvomexvss class. Outcomes
 * are reported in fenvomexvsscmp.txt, first in the working directory and, once the log folder has
 * been checked, inside that folder.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;
using System.Windows.Forms;

namespace garrazo
{
    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public partial class Form1 : Form
    {
        /// <summary>
        /// The event handlers are attached before InitializeComponent runs, and Form_Loaded starts
        /// false, so the setup in Form1_Activated runs on the first activation.
        /// </summary>
        public Form1()
        {
            Activated += Form1_Activated;
            MouseHover += Form1_MouseHover;
            Form_Loaded = false;
            InitializeComponent();
        }
        //Form overrides dispose to clean up the component list.
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                // components is created inside InitializeComponent, so it is only disposed when it
                // exists and the call comes from Dispose(true).
                if (disposing && components is object)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Set to true by the first Activated event. Later activations, such as restoring the
        /// minimized window, return early, so the timer is never restarted.
        /// </summary>
        public bool Form_Loaded;

        [STAThread]
        public static void Main()
        {
            // Runs the default instance. WriteScreen reaches the window through this same default
            // instance, so its messages appear on the form that is running.
            Application.Run(My.MyProject.Forms.Form1);
        }

        private void Form1_Activated(object sender, EventArgs e)
        {
            if (Form_Loaded == true)
            {
                return;
            }
            Form_Loaded = true;
            // The work starts on the first tick, about half a second after activation. It runs
            // from the message loop instead of inside the Activated handler.
            Timer1.Interval = 500;
            Timer1.Enabled = true;
            this.WindowState = FormWindowState.Minimized;
            Refresh();
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private void Timer1_Tick(object sender, EventArgs e)
        {
            // The timer is turned off at once, so the body below runs a single time.
            Timer1.Enabled = false;
            // The process name is the main module's file name without its extension; for example,
            // "tool.exe" gives "tool". More than one process with that name means another copy is
            // already running.
            string sModuleName = Process.GetCurrentProcess().MainModule.ModuleName;
            string sProcessName = System.IO.Path.GetFileNameWithoutExtension(sModuleName);
            string[] args;
            string argString = "";
            if (Process.GetProcessesByName(sProcessName).Length > 1)
            {
                WriteScreen("Fenvomex VSS EXE: Already Running");
                // Before the log folder has been validated, error markers go to fenvomexvsscmp.txt
                // in the current working directory.
                System.IO.File.WriteAllText("fenvomexvsscmp.txt", "***CRITICAL ERROR*** Fenvomex VSS EXE: Already Running");
                Environment.Exit(0);
            }
            // Interaction.Command returns everything after the program name as a single string, so
            // a length of zero means no arguments were given.
            if (Interaction.Command().Length==0)
            {
                WriteScreen("NO COMMAND LINE ARGS: ?");
                System.IO.File.WriteAllText("fenvomexvsscmp.txt", "***CRITICAL ERROR*** NO COMMAND LINE ARGS: ?");
                Environment.Exit(0);
            }
            // Without a pipe the text cannot hold the expected fields, so it is rejected the same
            // way as an empty command line.
            if (!Interaction.Command().Contains("|"))
            {
                WriteScreen("NO COMMAND LINE ARGS: ?");
                System.IO.File.WriteAllText("fenvomexvsscmp.txt", "***CRITICAL ERROR*** NO COMMAND LINE ARGS: ?");
                Environment.Exit(0);
            }
            argString = Interaction.Command().Trim();
            // A quote followed by a space is removed first, then every remaining quote. For
            // example, "C:\A" |x becomes C:\A|x, with no space left before the pipe.
            argString = argString.Replace("\" ", "");
            argString = argString.Replace("\"","");
            // Each service is started only if it is stopped. A service that is already running or
            // starting is left alone.
            try
            {
                System.ServiceProcess.ServiceController sc;
                sc = new System.ServiceProcess.ServiceController("SwPrv");
                if (sc.Status == System.ServiceProcess.ServiceControllerStatus.Stopped)
                    sc.Start();
                sc = new System.ServiceProcess.ServiceController("VSS");
                if (sc.Status == System.ServiceProcess.ServiceControllerStatus.Stopped)
                    sc.Start();
            }
            catch (Exception ex)
            {
                // Only an exception whose message contains "CANNOT START SERVICE", in any letter
                // case, ends the run. Any other exception from the service calls is ignored and
                // processing continues.
                if (ex.Message.Trim().ToUpper().Contains("CANNOT START SERVICE"))
                {
                    WriteScreen("CANNOT START SERVICE!!!");
                    System.IO.File.WriteAllText("fenvomexvsscmp.txt", "***CRITICAL ERROR*** ***CANNOT START SERVICE***");
                    Environment.Exit(0);
                }
            }
            // Field order: 0 action, 1 key, 2 log folder, 3 destination folder, 4 source folder, 5
            // diagnostic flag, 6 session id. At least eight fields are required, and index 7 is
            // not read here.
            args = argString.Split(new char[] { '|' });
            fenvomexvss oMyfenvomexvss;
            oMyfenvomexvss = new fenvomexvss();
            WriteScreen("Starting Fenvomex VSS [64]. ");
            if (args.Length < 8 | argString.Length <= 0)
            {
                WriteScreen("Args invalid or not valid: " + argString);
                System.IO.File.WriteAllText("fenvomexvsscmp.txt", "***CRITICAL ERROR*** Args invalid or not valid: " + argString);
                Environment.Exit(0);
            }
            oMyfenvomexvss.sVSS_Action = args[0].Trim();
            // After trimming, the action must be exactly "1" or "2".
            if (oMyfenvomexvss.sVSS_Action != "1" & oMyfenvomexvss.sVSS_Action != "2")
            {
                WriteScreen("oMyfenvomexvss.sVSS_Action not valid: " + oMyfenvomexvss.sVSS_Action);
                System.IO.File.WriteAllText("fenvomexvsscmp.txt", "***CRITICAL ERROR*** oMyfenvomexvss.sVSS_Action not valid: " + oMyfenvomexvss.sVSS_Action);
                Environment.Exit(0);
            }
            oMyfenvomexvss.FenvomexVSSKey = args[1].Trim();
            // The key must equal a fixed string. SetupShadowVolume checks it again before doing
            // any work.
            if (oMyfenvomexvss.FenvomexVSSKey != "VSS_KEY_PLACEHOLDER")
            {
                WriteScreen("oMyfenvomexvss.FenvomexVSSKey not valid: " + oMyfenvomexvss.FenvomexVSSKey);
                System.IO.File.WriteAllText("fenvomexvsscmp.txt", "***CRITICAL ERROR*** oMyfenvomexvss.FenvomexVSSKey not valid: " + oMyfenvomexvss.FenvomexVSSKey);
                Environment.Exit(0);
            }
            oMyfenvomexvss.LogPath = args[2].Trim();
            // The log folder must already exist. Every later error marker is written inside it,
            // using ADDBS to add the trailing backslash.
            if (oMyfenvomexvss.LogPath == null | !System.IO.Directory.Exists(oMyfenvomexvss.LogPath))
            {
                WriteScreen("oMyfenvomexvss.LogPath not valid: " + oMyfenvomexvss.LogPath);
                // The log folder is not usable, so this marker still goes to the working directory.
                // From the next check on, error markers are written into the log folder given by
                // the caller.
                System.IO.File.WriteAllText("fenvomexvsscmp.txt", "***CRITICAL ERROR*** oMyfenvomexvss.LogPath not valid: " + oMyfenvomexvss.LogPath);
                Environment.Exit(0);
            }
            oMyfenvomexvss.Dest_Dir = args[3].Trim();
            if (oMyfenvomexvss.Dest_Dir == null | !System.IO.Directory.Exists(oMyfenvomexvss.Dest_Dir))
            {
                WriteScreen("oMyfenvomexvss.Dest_Dir not valid: " + oMyfenvomexvss.Dest_Dir);
                System.IO.File.WriteAllText(oMyfenvomexvss.ADDBS(oMyfenvomexvss.LogPath) + "fenvomexvsscmp.txt", "***CRITICAL ERROR*** oMyfenvomexvss.Dest_Dir not valid: " + oMyfenvomexvss.Dest_Dir);
                Environment.Exit(0);
            }
            oMyfenvomexvss.Source_Dir = args[4].Trim();
            if (oMyfenvomexvss.Source_Dir == null | !System.IO.Directory.Exists(oMyfenvomexvss.Source_Dir))
            {
                WriteScreen("oMyfenvomexvss.Sourcet_Dir not valid: " + oMyfenvomexvss.Source_Dir);
                System.IO.File.WriteAllText(oMyfenvomexvss.ADDBS(oMyfenvomexvss.LogPath) + "fenvomexvsscmp.txt", "***CRITICAL ERROR*** oMyfenvomexvss.Sourcet_Dir not valid: " + oMyfenvomexvss.Source_Dir);
                Environment.Exit(0);
            }
            // Only the exact, case-sensitive text "True" turns diagnostic logging on; any other
            // value turns it off. WriteLog writes nothing while logging is off.
            if (args[5].Trim() == "True")
            {
                oMyfenvomexvss.DiagnosticLog = true.ToString();
            }
            else
            {
                oMyfenvomexvss.DiagnosticLog = false.ToString();
            }
            if (oMyfenvomexvss.DiagnosticLog != false.ToString() & oMyfenvomexvss.DiagnosticLog != true.ToString())
            {
                WriteScreen("oMyfenvomexvss.DiagnosticLog not valid: " + oMyfenvomexvss.DiagnosticLog);
                System.IO.File.WriteAllText(oMyfenvomexvss.ADDBS(oMyfenvomexvss.LogPath) + "fenvomexvsscmp.txt", "***CRITICAL ERROR*** oMyfenvomexvss.DiagnosticLog not valid: " + oMyfenvomexvss.DiagnosticLog);
                Environment.Exit(0);
            }
            oMyfenvomexvss.MySessionID = args[6].Trim();
            // WriteLog is used from here on because the log folder and the logging flag have both
            // been set.
            if (oMyfenvomexvss.MySessionID == null | oMyfenvomexvss.MySessionID.Length == 0)
            {
                oMyfenvomexvss.WriteLog("Empty [oMyfenvomexvss.MySessionID]: " + oMyfenvomexvss.MySessionID);
                System.IO.File.WriteAllText(oMyfenvomexvss.ADDBS(oMyfenvomexvss.LogPath) + "fenvomexvsscmp.txt", "***CRITICAL ERROR*** Empty [oMyfenvomexvss.MySessionID]: " + oMyfenvomexvss.MySessionID);
                Environment.Exit(0);
            }
            switch (oMyfenvomexvss.sVSS_Action)
            {
                case "1":
                    {
                        try
                        {
                            // A false result is only logged before the process exits, and no
                            // result line is written to fenvomexvsscmp.txt.
                            if (!oMyfenvomexvss.SetupShadowVolume())
                            {
                                oMyfenvomexvss.WriteLog("Cannot Setup Shadow Volume: ");
                                Environment.Exit(0);
                            }
                        }
                        catch (Exception ex)
                        {
                            // If setup throws, the critical marker is written here and the run
                            // ends, so the marker is not replaced by a result line.
                            System.IO.File.WriteAllText(oMyfenvomexvss.ADDBS(oMyfenvomexvss.LogPath) + "fenvomexvsscmp.txt", "***CRITICAL ERROR***");
                            oMyfenvomexvss.WriteLog("ERROR MAIN0: " + ex.Message);
                            oMyfenvomexvss.WriteLog(ex.StackTrace);
                            Environment.Exit(0);
                        }

                        try
                        {
                            // Any old marker is deleted before the result is written. If the
                            // deletion fails, that is logged and the write below is still
                            // attempted.
                            if (System.IO.File.Exists(oMyfenvomexvss.ADDBS(oMyfenvomexvss.LogPath) + "fenvomexvsscmp.txt"))
                            {
                                try
                                {
                                    System.IO.File.Delete(oMyfenvomexvss.ADDBS(oMyfenvomexvss.LogPath) + "fenvomexvsscmp.txt");
                                }
                                catch (Exception ex)
                                {
                                    oMyfenvomexvss.WriteLog("ERROR MAIN3: " + ex.Message);
                                    oMyfenvomexvss.WriteLog(ex.StackTrace);
                                }
                            }
                            // On success, the file holds the session id, a pipe and the shadow
                            // path; for example, session "S1" with source C:\Data gives
                            // "S1|\Device\...\Data". ShadowVolumePath returns "" on failure, so
                            // the line can end with a bare pipe.
                            System.IO.File.WriteAllText(oMyfenvomexvss.ADDBS(oMyfenvomexvss.LogPath) + "fenvomexvsscmp.txt", oMyfenvomexvss.MySessionID.Trim() + "|" + oMyfenvomexvss.ShadowVolumePath().Trim());
                        }
                        catch (Exception ex)
                        {
                            // A failure while writing the result replaces the file's content with
                            // the critical marker.
                            System.IO.File.WriteAllText(oMyfenvomexvss.ADDBS(oMyfenvomexvss.LogPath) + "fenvomexvsscmp.txt", "***CRITICAL ERROR***");
                            oMyfenvomexvss.WriteLog("ERROR: " + ex.Message);
                            oMyfenvomexvss.WriteLog(ex.StackTrace);
                        }
                        break;
                    }

                case "2":
                    {
                        // Action 2 reads the sLogPath field, which holds the same value as
                        // LogPath. Deletion is attempted only when the snapshot-set record file
                        // exists. On its normal path, DeleteShadowVolume ends the process itself.
                        if (System.IO.File.Exists(oMyfenvomexvss.ADDBS(oMyfenvomexvss.sLogPath) + "vss_snapshotset.txt"))
                            oMyfenvomexvss.DeleteShadowVolume();
                        break;
                    }

                default:
                    {
                        System.IO.File.WriteAllText(oMyfenvomexvss.ADDBS(oMyfenvomexvss.LogPath) + "fenvomexvsscmp.txt", "***CRITICAL ERROR***");
                        break;
                    }
            }
            Environment.Exit(0);
        }

        /// <summary>
        /// Adds the entry as the first line, so the newest entry is shown at the top, and shows it
        /// in the title bar. Refresh repaints at once because the tick keeps the UI thread busy. It
        /// always returns false.
        /// </summary>
        public static bool WriteScreen(string sLogEntry)
        {
            My.MyProject.Forms.Form1.RichTextBox1.Text = DateAndTime.Now + ": " + sLogEntry + "\r\n" + My.MyProject.Forms.Form1.RichTextBox1.Text;
            My.MyProject.Forms.Form1.Text = "Fenvomex VSS: " + sLogEntry;
            My.MyProject.Forms.Form1.RichTextBox1.Refresh();
            My.MyProject.Forms.Form1.Refresh();
            return false;
        }

        /// <summary>
        /// Hovering over the form, the text box or the panel makes the window fully opaque.
        /// </summary>
        private void Form1_MouseHover(object sender, System.EventArgs e)
        {
            Opacity = 1;
        }

        private void RichTextBox1_MouseHover(object sender, System.EventArgs e)
        {
            Opacity = 1;
        }

        private void RichTextBox1_MouseLeave(object sender, System.EventArgs e)
        {
        }

        private void Panel1_MouseHover(object sender, System.EventArgs e)
        {
            Opacity = 1;
        }

        private void Panel1_MouseLeave(object sender, System.EventArgs e)
        {
            // Leaving the panel restores the 0.75 opacity set in the designer. Leaving the text
            // box changes nothing.
            Opacity = 0.75;
        }
    }
}
