/*
 * Wraps the AlphaVSS library to create, read and delete a volume shadow copy for one source
 * folder. It keeps the snapshot set id in vss_snapshotset.txt under the log folder, so a later run
 * can find and delete that set. SetupShadowVolume first removes any set named in that file, then
 * builds new backup components, takes a snapshot of the source's volume and records the new set
 * id. ShadowVolumePath and ShadowCopyFile then read the snapshot's device path through the same
 * oVSS and gSnapshot, and both refuse to run unless bVSS_Setup is true. DeleteShadowVolume loads a
 * fresh object, deletes the recorded set and exits the process. WriteLog keeps a size-capped log
 * and shows each entry in the window, but only while diagnostic logging is on.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Alphaleonis.Win32.Vss;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace garrazo
{
    public partial class Form1
    {
        /// <summary>
        /// Derives from Form but serves here only as a holder of state and methods. Form1 creates
        /// it and never shows it.
        /// </summary>
        public class fenvomexvss : Form
        {
            public const string ClassId = "ABA04623-A902-44d4-B524-FDFFCD176E53";
            public const string InterfaceId = "ABA9CA8B-16DF-4a61-8BAB-DFF27AE70F5E";
            public const string EventsId = "ABA156DD-0ABA-437e-9EE0-C1CE2CA34033";
            /// <summary>
            /// Every string starts as "" instead of null, so Trim and ADDBS can run on a path that
            /// has not been set.
            /// </summary>
            public fenvomexvss()
            {
                sLogPath = "";
                sSource_Dir = "";
                sDest_Dir = "";
                nPubTotalBytesTransferred = 0;
                nPubTotalFileSize = 0;
                sVSS_Action = "";
                sFenvomexVSSKey = "";
                sFile_Name = "";
                sVolume = "";
                bVSS_Setup = false;
                bDiagnosticLog = false;
                sMySessionID = "";
            }
            public string VSS_Action
            {
                get
                {
                    return sVSS_Action;
                }
                set
                {
                    sVSS_Action = value;
                }
            }

            public string LogPath
            {
                get
                {
                    return sLogPath;
                }
                set
                {
                    sLogPath = value;
                }
            }
            public string Source_Dir
            {
                get
                {
                    return sSource_Dir;
                }
                set
                {
                    sSource_Dir = value;
                }
            }
            public string Dest_Dir
            {
                get
                {
                    return sDest_Dir;
                }
                set
                {
                    sDest_Dir = value;
                }
            }
            /// <summary>
            /// Exposes the bool as text. Conversions.ToBoolean accepts "True" and "False" in any
            /// letter case and throws InvalidCastException for text it cannot convert.
            /// </summary>
            public string DiagnosticLog
            {
                get
                {
                    return Conversions.ToString(bDiagnosticLog);
                }
                set
                {
                    bDiagnosticLog = Conversions.ToBoolean(value);
                }
            }
            /// <summary>
            /// Returns the counters that CopyProgressRoutine last stored during the most recent
            /// copy.
            /// </summary>
            public string TotalBytesTransferred
            {
                get
                {
                    return Conversions.ToString(nPubTotalBytesTransferred);
                }
            }
            public string TotalFileSize
            {
                get
                {
                    return Conversions.ToString(nPubTotalFileSize);
                }
            }
            public string FenvomexVSSKey
            {
                get
                {
                    return sFenvomexVSSKey;
                }
                set
                {
                    sFenvomexVSSKey = value;
                }
            }
            public string MySessionID
            {
                get
                {
                    return sMySessionID;
                }
                set
                {
                    sMySessionID = value;
                }
            }
            public string sLogPath;
            public string sSource_Dir;
            public string sDest_Dir;
            public long nPubTotalBytesTransferred;
            public long nPubTotalFileSize;
            public string sVSS_Action;
            public string sFenvomexVSSKey;
            public string sFile_Name;
            public string sVolume;
            /// <summary>
            /// oVSSImpl and oVSS are shared by SetupShadowVolume, ShadowCopyFile, ShadowVolumePath
            /// and DeleteShadowVolume. Each of SetupShadowVolume and DeleteShadowVolume replaces
            /// them with newly created objects.
            /// </summary>
            public IVssImplementation oVSSImpl;
            public IVssBackupComponents oVSS;
            /// <summary>
            /// gSnapshot identifies the volume snapshot used to read files. gSnapshotSet is the set
            /// id that is written to vss_snapshotset.txt and later deleted.
            /// </summary>
            public Guid gSnapshot;
            public Guid gSnapshotSet;
            /// <summary>
            /// SetupShadowVolume sets this only after DoSnapshotSet completes. The deletion steps
            /// set it briefly and then clear it.
            /// </summary>
            public bool bVSS_Setup;
            public bool bDiagnosticLog;
            public string sMySessionID;

            /// <summary>
            /// Has the shape of the CopyFileEx progress callback. The instance is kept in m_oCPR so
            /// the garbage collector does not collect it while native code may still call it.
            /// </summary>
            private delegate int CopyProgressRoutine_Delegate(long totalFileSize, long totalBytesTransferred, long streamSize, long streamBytesTransferred, int dwStreamNumber, int dwCallbackReason, int hSourceFile, int hDestinationFile, int lpData);
            private CopyProgressRoutine_Delegate m_oCPR;
            /// <summary>
            /// lpData, the cancel flag and dwCopyFlags are all passed as 0 by ShadowCopyFile.
            /// </summary>
            [DllImport("kernel32.dll", EntryPoint = "CopyFileEx", CharSet = CharSet.Auto, SetLastError = true)]
            private static extern int CopyFileEx([MarshalAs(UnmanagedType.VBByRefStr)] ref string lpExistingFileName, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpNewFileName, CopyProgressRoutine_Delegate lpProgressRoutine, int lpData, int lpBool, int dwCopyFlags);
            [DllImport("kernel32", EntryPoint = "CopyFileA", CharSet = CharSet.Auto, SetLastError = true)]
            private static extern long CopyFile([MarshalAs(UnmanagedType.VBByRefStr)] ref string lpExistingFileName, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpNewFileName, long bFailIfExists);
    
            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
            public bool SetupShadowVolume()
            {
                // The same fixed-key check as in Form1, so the method refuses to run when called
                // with any other key.
                if (Strings.Trim(sFenvomexVSSKey) != "VSS_KEY_PLACEHOLDER")
                {
                    WriteLog("Fenvomex VSS Key is not correct.");
                    return false;
                }
                WriteLog("Validation of parameters.");
                // An empty result from FileSystem.Dir with the Directory attribute is treated as a
                // missing folder. Each of the three folders is checked this way.
                if (Strings.Trim(sLogPath) == null | Strings.Trim(FileSystem.Dir(sLogPath, FileAttribute.Directory)) == "")
                {
                    WriteLog("sLogPath: " + sLogPath);
                    return false;
                }
                if (Strings.Trim(sSource_Dir) == null | Strings.Trim(FileSystem.Dir(sSource_Dir, FileAttribute.Directory)) == "")
                {
                    WriteLog("sSourcet_Dir: " + sSource_Dir);
                    return false;
                }
                if (Strings.Trim(sDest_Dir) == null | Strings.Trim(FileSystem.Dir(sDest_Dir, FileAttribute.Directory)) == "")
                {
                    WriteLog("sDest_Dir: " + sDest_Dir);
                    return false;
                }
                WriteLog("Shadow Copy using the AlphaVSS Libraries.");
                WriteLog("Trying to create CopyProgressRoutine_Delegate.");
                m_oCPR = CopyProgressRoutine;
                WriteLog("Trying to create oFI.");
                System.IO.FileInfo oFI = new System.IO.FileInfo(sSource_Dir.Trim().Substring(0, 2));
                WriteLog("Setting oVSS to Nothing.");
                // oVSS is cleared so that the later oVSS?.Dispose() only disposes an object
                // created by the cleanup block below.
                oVSS = null;
                try
                {
                    WriteLog("OS Name: " + OperatingSystemInfo.OSVersionName.ToString());
                    WriteLog("OS Version: " + OperatingSystemInfo.OSVersion.ToString());
                    WriteLog("GetPlatformSpecificAssemblyShortName: " + VssUtils.GetPlatformSpecificAssemblyShortName().ToString());
                    WriteLog("GetPlatformSpecificAssemblyName: " + VssUtils.GetPlatformSpecificAssemblyName().ToString());
                    WriteLog("ProcessorArchitecture: " + OperatingSystemInfo.ProcessorArchitecture.ToString());
                    try
                    {
                        // A record file left by an earlier run means a snapshot set may still
                        // exist, so that set is deleted before a new one is made.
                        if (System.IO.File.Exists(ADDBS(sLogPath) + "vss_snapshotset.txt"))
                        {
                            if (DateTime.Compare(System.IO.File.GetCreationTime(ADDBS(sLogPath) + "vss_snapshotset.txt"), DateAndTime.Now) != 0)
                            {
                                string sPN = System.IO.File.ReadAllText(ADDBS(sLogPath) + "vss_snapshotset.txt").Trim();
                                if (sPN.Trim() != "")
                                {
                                    // The Guid constructor throws a FormatException on malformed
                                    // text. The outer catch logs it and skips the File.Delete
                                    // below, but the file is replaced after StartSnapshotSet.
                                    Guid gPN = new Guid(sPN);
                                    WriteLog("Trying to create LoadImplementation.");
                                    oVSSImpl = VssUtils.LoadImplementation(AppDomain.CurrentDomain);

                                    WriteLog("Initializing VssBackupComponents Object.");
                                    oVSS = oVSSImpl.CreateVssBackupComponents();
                                    WriteLog("Trying to initialize for backup components for deletion");
                                    oVSS.InitializeForBackup(null);
                                    WriteLog("Backup components initialized for deletion");
                                    WriteLog("Determining OSVersionName");
                                    if (OperatingSystemInfo.IsAtLeast(OSVersionName.WindowsServer2003))
                                    {
                                        WriteLog("OSVersion is at least WindowsServer2003, setting context to 'All'");
                                        // Deletion uses the All context, while the new set below
                                        // is created in the AppRollback context.
                                        oVSS.SetContext(VssSnapshotContext.All);
                                    }

                                    bVSS_Setup = true;
                                    gSnapshotSet = gPN;
                                    WriteLog("Delete OLD Snapshot Set. " + gPN.ToString());
                                    try
                                    {
                                        // Errors from the forced delete are only logged. The
                                        // record file is still removed afterwards.
                                        oVSS.DeleteSnapshotSet(gPN, true);
                                    }
                                    catch (Exception ex)
                                    {
                                        WriteLog("ERROR: " + ex.Message);
                                        WriteLog(ex.StackTrace);
                                    }
                                    gSnapshotSet = default(Guid);
                                    bVSS_Setup = false;
                                }
                                System.IO.File.Delete(ADDBS(sLogPath) + "vss_snapshotset.txt");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog("Error deleting previous backup set!");
                        WriteLog("ERROR: " + ex.Message);
                        WriteLog(ex.StackTrace);
                    }
                    // The cleanup object is disposed, and a separate object is built for the new
                    // snapshot.
                    oVSS?.Dispose();
                    oVSSImpl = null;
                    oVSS = null;
                    WriteLog("Trying to create LoadImplementation.");
                    oVSSImpl = VssUtils.LoadImplementation(AppDomain.CurrentDomain);
                    WriteLog("Initializing VssBackupComponents Object.");
                    oVSS = oVSSImpl.CreateVssBackupComponents();
                    oVSS.InitializeForBackup(null);
                    WriteLog("Determining OSVersionName");
                    if (OperatingSystemInfo.IsAtLeast(OSVersionName.WindowsServer2003))
                    {
                        WriteLog("OSVersion is at least WindowsServer2003, setting context to 'AppRollback'");
                        oVSS.SetContext(VssSnapshotContext.AppRollback);
                    }


                    WriteLog("Setting Backup State.");
                    // Arguments: no component selection, bootable system state included, a
                    // Copy-type backup and no partial restore.
                    oVSS.SetBackupState(false, true, VssBackupType.Copy, false);
                    WriteLog("Waiting for VSS Writers to return their Metadata.");
                    // Each async call is waited on before the next step, keeping the VSS order:
                    // gather metadata, start the set, add the volume, prepare, snapshot.
                    using (var async = oVSS.GatherWriterMetadata())
                    {
                        async.Wait();
                    }


                    WriteLog("Starting Snapshot Set.");
                    gSnapshotSet = oVSS.StartSnapshotSet();
                    WriteLog("Got Snapshot Set. " + gSnapshotSet.ToString());

                    // The new set id is recorded right after StartSnapshotSet. If a later step
                    // fails, the next setup or an action-2 run can still find and delete the set.
                    if (System.IO.File.Exists(ADDBS(sLogPath) + "vss_snapshotset.txt"))
                        System.IO.File.Delete(ADDBS(sLogPath) + "vss_snapshotset.txt");
                    System.IO.File.AppendAllText(ADDBS(sLogPath) + "vss_snapshotset.txt", gSnapshotSet.ToString() + "\r\n");
                    // The volume is the first three characters of the trimmed source; for example,
                    // " c:\data " gives "C:\".
                    sVolume = Strings.Trim(sSource_Dir).Substring(0, 3).ToUpper();
                    WriteLog("Adding Volume [" + sVolume + "] to the Snapshot Set.");
                    // Guid.Empty leaves the choice of shadow copy provider to the system.
                    gSnapshot = oVSS.AddToSnapshotSet(sVolume, Guid.Empty);
                    WriteLog("Got Snapshot. " + gSnapshot.ToString());

                    WriteLog("Informing VSS Writers that they should prepare for a Backup.");
                    using (var async = oVSS.PrepareForBackup())
                    {
                        async.Wait();
                    }

                    // The XML of the backup components is only written when diagnostic logging is
                    // on, like every WriteLog entry.
                    WriteLog(oVSS.SaveAsXml());
                    WriteLog("Tell VSS to create the actual Volume Shadow Copy.");
                    using (var async = oVSS.DoSnapshotSet())
                    {
                        async.Wait();
                    }

                }
                catch (Exception ex)
                {
                    WriteLog("ERROR: " + ex.Message);
                    WriteLog(ex.StackTrace);
                    oVSS?.Dispose();
                    return false;
                }
                bVSS_Setup = true;
                return true;
            }
            public bool ShadowCopyFile(string sFileName)
            {
                if (bVSS_Setup == false)
                {
                    WriteLog("VSS not setup. Cannot ShadowCopyFile." + sFileName);
                    return false;
                }
                if (Strings.Trim(sFileName) == null)
                {
                    WriteLog("File is Nothing. " + sFileName);
                    return false;
                }
                // The name is taken as relative to the source folder; for example, "C:\Data" and
                // "a.txt" give "C:\Data\a.txt".
                sFileName = ADDBS(sSource_Dir) + sFileName;
                if (System.IO.File.Exists(sFileName) == false)
                {
                    WriteLog("File does not exist. " + sFileName);
                    return false;
                }
                var oProperties = oVSS.GetSnapshotProperties(gSnapshot);
                // Substring(3) drops the drive prefix, so "C:\Data\a.txt" is read from the
                // snapshot device object followed by "\Data\a.txt".
                string sVSSDeviceObject = ADDBS(oProperties.SnapshotDeviceObject) + sFileName.Substring(3);
                string sOutputFile;
                // Only the file name is kept, so the copy always goes straight into the
                // destination folder, with no subfolders.
                sOutputFile = ADDBS(sDest_Dir) + System.IO.Path.GetFileName(sFileName);


                try
                {
                    string sA = sVSSDeviceObject.Trim();
                    string sB = sOutputFile.Trim();
                    // CopyFileEx returns 0 on failure. The parameterless Win32Exception picks up
                    // the last Win32 error, which SetLastError keeps.
                    if (CopyFileEx(ref sA, ref sB, m_oCPR, 0, 0, 0) == 0)
                        throw new Win32Exception();
                    if (System.IO.File.Exists(sOutputFile.Trim()))
                    {
                        System.IO.FileAttributes oFileAttributes;
                        oFileAttributes = System.IO.File.GetAttributes(sOutputFile.Trim());
                        // Each flag is removed by subtraction only after its bit has been found
                        // set, so the subtraction clears just that bit.
                        if ((oFileAttributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                        {
                            System.IO.File.SetAttributes(sOutputFile.Trim(), oFileAttributes = (System.IO.FileAttributes)((int)oFileAttributes - (int)System.IO.FileAttributes.ReadOnly));
                        }
                        // A copy that carried the Hidden or System attribute has those bits
                        // cleared and is then deleted, so only other files stay in the
                        // destination.
                        if (((oFileAttributes & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden) | ((oFileAttributes & System.IO.FileAttributes.System) == System.IO.FileAttributes.System))
                        {
                            if ((oFileAttributes & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden)
                            {
                                System.IO.File.SetAttributes(sOutputFile.Trim(), oFileAttributes = (System.IO.FileAttributes)((int)oFileAttributes - (int)System.IO.FileAttributes.Hidden));
                            }
                            if ((oFileAttributes & System.IO.FileAttributes.System) == System.IO.FileAttributes.System)
                            {
                                System.IO.File.SetAttributes(sOutputFile.Trim(), oFileAttributes = (System.IO.FileAttributes)((int)oFileAttributes - (int)System.IO.FileAttributes.System));
                            }
                            if (System.IO.File.Exists(sOutputFile.Trim()))
                            {
                                System.IO.File.Delete(sOutputFile.Trim());
                            }                            
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog("ERROR: " + ex.Message);
                    WriteLog(ex.StackTrace);
                    WriteLog("CopyFileEx: " + sVSSDeviceObject + " TO " + sOutputFile);
                    return false;
                }
                // The counters hold the values from the last progress callback. A mismatch is only
                // logged, and the method still returns true.
                if (nPubTotalBytesTransferred != nPubTotalFileSize)
                {
                    WriteLog("Error in Byte Count. Total Copied: " + nPubTotalBytesTransferred.ToString() + " Total File Size: " + nPubTotalFileSize.ToString());
                }
                return true;
            }

            /// <summary>
            /// Example: device object "\\?\GLOBALROOT\Device\X" with source "C:\Data\" gives
            /// "\\?\GLOBALROOT\Device\X\Data\". The text is cut at "\Device", giving
            /// "\Device\X\Data\", and the trailing backslash is dropped, giving "\Device\X\Data".
            /// </summary>
            public string ShadowVolumePath()
            {
                VssSnapshotProperties oProperties;
                string sReturn = "";
                int nSlashPosit = 0;
                if (bVSS_Setup == false)
                {
                    WriteLog("VSS not setup. Cannot ShadowCopyFile.");
                    return "";
                }
                try
                {
                    oProperties = oVSS.GetSnapshotProperties(gSnapshot);
                    sReturn = ADDBS(oProperties.SnapshotDeviceObject) + sSource_Dir.Substring(3);
                    sReturn = sReturn.Trim();
                    // If "\DEVICE" is missing, or found at index 0, nSlashPosit stays 0 and the
                    // whole string is kept.
                    if (sReturn.ToUpper().IndexOf("\\DEVICE") > 0)
                    {
                        nSlashPosit = sReturn.ToUpper().IndexOf("\\DEVICE");
                    }
                    sReturn = sReturn.Substring(nSlashPosit);
                    sReturn = sReturn.Trim();
                    if (sReturn.Substring(sReturn.Length - 1, 1) == "\\")
                    {
                        sReturn = sReturn.Substring(0, sReturn.Length - 1);
                    }
                }
                catch (Exception ex)
                {
                    WriteLog("ERROR: " + ex.Message);
                    WriteLog(ex.StackTrace);
                    return "";

                }
                return sReturn;
            }

            /// <summary>
            /// Works from the record file alone, without any state left from SetupShadowVolume, so
            /// it can run in a separate process from the one that created the snapshot.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
            public bool DeleteShadowVolume()
            {
                oVSS = null;
                try
                {
                    WriteLog("OS Name: " + OperatingSystemInfo.OSVersionName.ToString());
                    WriteLog("OS Version: " + OperatingSystemInfo.OSVersion.ToString());
                    WriteLog("GetPlatformSpecificAssemblyShortName: " + VssUtils.GetPlatformSpecificAssemblyShortName().ToString());
                    WriteLog("GetPlatformSpecificAssemblyName: " + VssUtils.GetPlatformSpecificAssemblyName().ToString());
                    WriteLog("ProcessorArchitecture: " + OperatingSystemInfo.ProcessorArchitecture.ToString());

                    WriteLog("Trying to create LoadImplementation.");
                    oVSSImpl = VssUtils.LoadImplementation(AppDomain.CurrentDomain);

                    WriteLog("Initializing VssBackupComponents Object.");
                    oVSS = oVSSImpl.CreateVssBackupComponents();

                    // If no record file exists, nothing is deleted and the method still ends the
                    // process below.
                    if (System.IO.File.Exists(ADDBS(sLogPath) + "vss_snapshotset.txt"))
                    {
                        string sPN = System.IO.File.ReadAllText(ADDBS(sLogPath) + "vss_snapshotset.txt").Trim();
                        if (sPN.Trim() != "")
                        {
                            Guid gPN = new Guid(sPN);
                            bVSS_Setup = true;
                            gSnapshotSet = gPN;
                            WriteLog("Delete OLD Snapshot Set. " + gPN.ToString());
                            // Initializing, setting the context and deleting all sit in one try. A
                            // failure is logged with its exception type, and the record file is
                            // still removed.
                            try
                            {
                                WriteLog("Trying to initialize for backup for deletion");
                                oVSS.InitializeForBackup(null);
                                WriteLog("Backup initialized for deletion");
                                WriteLog("Determining OSVersionName");
                                if (OperatingSystemInfo.IsAtLeast(OSVersionName.WindowsServer2003))
                                {
                                    WriteLog("OSVersion is at least WindowsServer2003, setting context to 'All'");
                                    oVSS.SetContext(VssSnapshotContext.All);
                                }
                                WriteLog("Deleting shapshot");
                                oVSS.DeleteSnapshotSet(gPN, true);
                            }
                            catch (Exception ex)
                            {
                                WriteLog("ERROR: " + ex.Message);
                                WriteLog("Exception Type: " + ex.GetType().ToString());
                                WriteLog(ex.StackTrace);
                            }
                            gSnapshotSet = default(Guid);
                            bVSS_Setup = false;
                        }
                        System.IO.File.Delete(ADDBS(sLogPath) + "vss_snapshotset.txt");

                    }

                }
                catch (Exception ex)
                {
                    WriteLog("ERROR: " + ex.Message);
                    WriteLog(ex.StackTrace);
                    oVSS?.Dispose();

                    nPubTotalBytesTransferred = 0;
                    nPubTotalFileSize = 0;
                    oVSS = null;
                    oVSSImpl = null;
                    gSnapshot = default(Guid);
                    gSnapshotSet = default(Guid);
                    m_oCPR = null;
                    return false;
                }
                finally
                {
                    oVSS?.Dispose();
                }
                // Normal completion ends the process here, after the finally block has disposed
                // oVSS.
                Environment.Exit(0);
                return false;
            }

            /// <summary>
            /// CopyFileEx calls this as the copy progresses. Each call overwrites both counters, so
            /// the last call leaves the final totals. A return value of 0 tells the copy to
            /// continue.
            /// </summary>
            public int CopyProgressRoutine(long totalFileSize, long totalBytesTransferred, long streamSize, long streamBytesTransferred, int dwStreamNumber, int dwCallbackReason, int hSourceFile, int hDestinationFile, int lpData)
            {
                nPubTotalBytesTransferred = totalBytesTransferred;
                nPubTotalFileSize = totalFileSize;
                return 0;
            }
            public bool WriteLog(string sLogEntry)
            {
                bool functionReturnValue = true;

                // With diagnostics off, nothing is written and the method reports success.
                if (!bDiagnosticLog)
                    return true;
                if (System.IO.File.Exists(ADDBS(sLogPath) + "fenvomexvsslog.txt"))
                {
                    var oFI = new System.IO.FileInfo(ADDBS(sLogPath) + "fenvomexvsslog.txt");
                    string lData = "";
                    try
                    {
                        // A log larger than 64 KiB is cut to the 8191 characters starting at
                        // character 57344 (56 × 1024), and the entry is appended after them. If
                        // the text holds fewer than 65535 characters (57344 + 8191), Substring
                        // throws, the method returns false, and the entry below is still appended.
                        if (oFI.Length > (1024 * 64))
                        {
                            lData = System.IO.File.ReadAllText(ADDBS(sLogPath) + "fenvomexvsslog.txt");
                            lData = lData.Substring(1024 * 56, 8191);
                            System.IO.File.Delete(ADDBS(sLogPath) + "fenvomexvsslog.txt");
                            System.IO.File.AppendAllText(ADDBS(sLogPath) + "fenvomexvsslog.txt", lData + "\r\n");
                        }
                    }
                    catch (Exception)
                    {
                        functionReturnValue = false;
                    }
                }

                try
                {
                    System.IO.File.AppendAllText(ADDBS(sLogPath) + "fenvomexvsslog.txt", DateAndTime.Now + ": " + sLogEntry + "\r\n");
                    // The window is updated only after the file append succeeds. A failed append
                    // skips WriteScreen and makes the method return false.
                    WriteScreen(sLogEntry);
                }
                catch (Exception)
                {
                    functionReturnValue = false;
                }


                return functionReturnValue;
            }
            /// <summary>
            /// Trims the path and adds a trailing backslash when it is longer than one character;
            /// for example, "C:\Logs" gives "C:\Logs\", and "C:\Logs\" is unchanged. An empty
            /// string or a single character is returned trimmed, with no backslash added, and a
            /// null argument throws on Trim.
            /// </summary>
            public string ADDBS(string cString)
            {
                string functionReturnValue = cString.Trim();
                if ((functionReturnValue.Length > 1)
                    & !functionReturnValue.EndsWith(@"\"))
                    functionReturnValue += @"\";
                return functionReturnValue;
            }

        }
    }
}
