// Stand-in for the AlphaVSS library and for Windows' Volume Shadow Copy service behind it, neither of
// which this machine has. It holds only the members that src/ calls. Snapshot sets are kept as files in
// a store folder under the temporary directory, so that they outlive the process as persistent
// (AppRollback) snapshots do; no volume's contents are copied.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Alphaleonis.Win32.Vss
{
    /// <summary>
    /// Backup components throw when a call comes before the step it needs, give shadow copies
    /// numbers from one counter file shared by all sets and runs, and look up a snapshot id across
    /// every stored set file.
    /// </summary>
    public enum VssSnapshotContext { All, AppRollback }

    public enum VssBackupType { Copy }

    public enum OSVersionName { WindowsServer2003 }

    public static class OperatingSystemInfo
    {
        /// <summary>The Windows that this stand-in stands in for.</summary>
        public static OSVersionName OSVersionName => OSVersionName.WindowsServer2003;

        public static Version OSVersion => Environment.OSVersion.Version;

        public static Architecture ProcessorArchitecture => RuntimeInformation.ProcessArchitecture;

        public static bool IsAtLeast(OSVersionName osVersionName) => OSVersionName >= osVersionName;
    }

    public static class VssUtils
    {
        /// <summary>
        /// The AppDomain argument is ignored here and an in-process implementation is returned,
        /// whereas AlphaVSS loads its platform-specific assembly into that domain.
        /// </summary>
        public static IVssImplementation LoadImplementation(AppDomain domain) => new VssImplementation();

        public static string GetPlatformSpecificAssemblyShortName() => typeof(VssUtils).Assembly.GetName().Name;

        public static string GetPlatformSpecificAssemblyName() => typeof(VssUtils).Assembly.FullName;
    }

    public interface IVssImplementation
    {
        IVssBackupComponents CreateVssBackupComponents();
    }

    public interface IVssAsync : IDisposable
    {
        void Wait();
    }

    public interface IVssBackupComponents : IDisposable
    {
        void InitializeForBackup(string xml);
        void SetContext(VssSnapshotContext context);
        void SetBackupState(bool selectComponents, bool backupBootableSystemState, VssBackupType backupType, bool partialFileSupport);
        IVssAsync GatherWriterMetadata();
        Guid StartSnapshotSet();
        Guid AddToSnapshotSet(string volumeName, Guid providerId);
        IVssAsync PrepareForBackup();
        IVssAsync DoSnapshotSet();
        string SaveAsXml();
        VssSnapshotProperties GetSnapshotProperties(Guid snapshotId);
        void DeleteSnapshotSet(Guid snapshotSetId, bool forceDelete);
    }

    public class VssSnapshotProperties
    {
        public string SnapshotDeviceObject { get; internal set; }
    }

    class VssImplementation : IVssImplementation
    {
        public IVssBackupComponents CreateVssBackupComponents() => new VssBackupComponents();
    }

    /// <summary>The calls are already complete when they return, so Wait has nothing left to wait for.</summary>
    class VssAsync : IVssAsync
    {
        public void Wait() { }

        public void Dispose() { }
    }

    /// <summary>
    /// One stored set is a file named after its id: the context on the first line, then a line
    /// "snapshot id|volume|shadow copy number" for each snapshot. The file "counter" holds the last number.
    /// </summary>
    class VssBackupComponents : IVssBackupComponents
    {
        static readonly string Store = Path.Combine(Path.GetTempPath(), "alphavss-stand-in");

        bool initialized, metadataGathered, prepared;
        VssSnapshotContext? context;
        string ContextName => context?.ToString() ?? "";
        string backupState = "";
        Guid? snapshotSet;
        readonly List<KeyValuePair<Guid, string>> snapshots = new List<KeyValuePair<Guid, string>>();

        static void Require(bool done, string call, string first)
        {
            if (!done)
                throw new InvalidOperationException("VSS_E_BAD_STATE: " + first + " must come before " + call + ".");
        }

        /// <summary>
        /// The XML is ignored and only a flag is set, whereas VSS uses a given document to restore
        /// the saved backup state.
        /// </summary>
        public void InitializeForBackup(string xml) => initialized = true;

        public void SetContext(VssSnapshotContext snapshotContext)
        {
            Require(initialized, "SetContext", "InitializeForBackup");
            context = snapshotContext;
        }

        public void SetBackupState(bool selectComponents, bool backupBootableSystemState, VssBackupType backupType, bool partialFileSupport)
        {
            Require(initialized, "SetBackupState", "InitializeForBackup");
            backupState = $"selectComponents={selectComponents} bootableSystemState={backupBootableSystemState} type={backupType} partialFileSupport={partialFileSupport}";
        }

        public IVssAsync GatherWriterMetadata()
        {
            Require(initialized, "GatherWriterMetadata", "InitializeForBackup");
            metadataGathered = true;
            return new VssAsync();
        }

        public Guid StartSnapshotSet()
        {
            Require(metadataGathered, "StartSnapshotSet", "GatherWriterMetadata");
            snapshotSet = Guid.NewGuid();
            snapshots.Clear();
            return snapshotSet.Value;
        }

        /// <summary>
        /// The volume name and provider id are accepted without any check in this stub, whereas VSS
        /// throws for a volume it cannot snapshot.
        /// </summary>
        public Guid AddToSnapshotSet(string volumeName, Guid providerId)
        {
            Require(snapshotSet.HasValue, "AddToSnapshotSet", "StartSnapshotSet");
            var snapshotId = Guid.NewGuid();
            snapshots.Add(new KeyValuePair<Guid, string>(snapshotId, volumeName));
            return snapshotId;
        }

        public IVssAsync PrepareForBackup()
        {
            Require(initialized, "PrepareForBackup", "InitializeForBackup");
            prepared = true;
            return new VssAsync();
        }

        public IVssAsync DoSnapshotSet()
        {
            Require(prepared, "DoSnapshotSet", "PrepareForBackup");
            Directory.CreateDirectory(Store);
            string counterFile = Path.Combine(Store, "counter");
            int number = File.Exists(counterFile) ? int.Parse(File.ReadAllText(counterFile)) : 0;
            var lines = new List<string> { ContextName };
            foreach (var snapshot in snapshots)
                lines.Add(snapshot.Key + "|" + snapshot.Value + "|" + ++number);
            File.WriteAllText(counterFile, number.ToString());
            File.WriteAllLines(Path.Combine(Store, snapshotSet.Value.ToString()), lines);
            return new VssAsync();
        }

        public string SaveAsXml()
        {
            Require(initialized, "SaveAsXml", "InitializeForBackup");
            return new XElement("BackupComponents",
                new XAttribute("context", ContextName),
                new XAttribute("backupState", backupState),
                snapshotSet.HasValue ? new XElement("SnapshotSet", new XAttribute("id", snapshotSet.Value),
                    snapshots.Select(s => new XElement("Snapshot", new XAttribute("id", s.Key), new XAttribute("volume", s.Value)))) : null).ToString();
        }

        public VssSnapshotProperties GetSnapshotProperties(Guid snapshotId)
        {
            Require(initialized, "GetSnapshotProperties", "InitializeForBackup");
            var line = (Directory.Exists(Store) ? Directory.GetFiles(Store).Where(f => Path.GetFileName(f) != "counter") : new string[0])
                .SelectMany(f => File.ReadAllLines(f).Skip(1))
                .FirstOrDefault(l => l.StartsWith(snapshotId + "|"));
            if (line == null)
                throw new ArgumentException("VSS_E_OBJECT_NOT_FOUND: snapshot " + snapshotId + " was not found.");
            return new VssSnapshotProperties { SnapshotDeviceObject = @"\\?\GLOBALROOT\Device\HarddiskVolumeShadowCopy" + line.Split('|')[2] };
        }

        public void DeleteSnapshotSet(Guid snapshotSetId, bool forceDelete)
        {
            Require(initialized, "DeleteSnapshotSet", "InitializeForBackup");
            string setFile = Path.Combine(Store, snapshotSetId.ToString());
            if (!File.Exists(setFile) || (context != VssSnapshotContext.All && File.ReadLines(setFile).First() != ContextName))
                throw new ArgumentException("VSS_E_OBJECT_NOT_FOUND: snapshot set " + snapshotSetId + " was not found.");
            File.Delete(setFile);
        }

        public void Dispose() { }
    }
}
