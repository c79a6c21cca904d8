/*
 * Drives create (action 1) and delete (action 2) runs and checks the recorded set id, the shadow
 * path written to the output file, and the log's contents and trimming. Each run's log assertions
 * see only the text that run appended.
 */
using System.IO;
using Xunit;

namespace garrazo.Tests
{
    public class ShadowCopyTests
    {
        const string Create = "1|VSS_KEY_PLACEHOLDER|{log}|{dest}|{src}|True|S1|x";
        const string Delete = "2|VSS_KEY_PLACEHOLDER|{log}|{dest}|{src}|True|S1|x";

        /// <summary>
        /// Trim drops the line ending around the stored id, and a missing file stays null through
        /// the ?. operator.
        /// </summary>
        static string RecordedSet(ProgramRun run) => run.Read(run.Log, "vss_snapshotset.txt")?.Trim();

        /// <summary>
        /// seen carries the log length between calls, so each call returns only the text added
        /// since the last one; this holds only while the log grows.
        /// </summary>
        static string NewLogLines(ProgramRun run, ref int seen)
        {
            string log = run.Read(run.Log, "fenvomexvsslog.txt");
            string added = log.Substring(seen);
            seen = log.Length;
            return added;
        }

        [Fact]
        public void CreateRecordsSetAndWritesShadowPathThenNextCreateDeletesIt()
        {
            using (var run = new ProgramRun())
            {
                int seen = 0;
                run.Start(Create);
                string first = RecordedSet(run);
                // A Guid formatted the default way has 36 lowercase hex digits and hyphens.
                Assert.Matches("^[0-9a-f-]{36}$", first);
                // Substring(3) drops a drive prefix such as C:\ from the source path; the copy
                // number 1 holds only if the snapshot counter file starts out absent.
                Assert.Equal(@"S1|\Device\HarddiskVolumeShadowCopy1\" + run.Source.Substring(3), run.Read(run.Log, "fenvomexvsscmp.txt"));
                string log = NewLogLines(run, ref seen);
                Assert.Contains("Tell VSS to create the actual Volume Shadow Copy.", log);
                Assert.DoesNotContain("ERROR", log);

                run.Start(Create);
                log = NewLogLines(run, ref seen);
                // A second create first deletes the set recorded by the first run.
                Assert.Contains("Delete OLD Snapshot Set. " + first, log);
                Assert.DoesNotContain("ERROR", log);
                Assert.NotEqual(first, RecordedSet(run));
                // The counter is never reset when a set is deleted, so the next shadow copy gets
                // number 2.
                Assert.Equal(@"S1|\Device\HarddiskVolumeShadowCopy2\" + run.Source.Substring(3), run.Read(run.Log, "fenvomexvsscmp.txt"));
            }
        }

        [Fact]
        public void DeleteRemovesRecordedSetSoItIsNotFoundAgain()
        {
            using (var run = new ProgramRun())
            {
                int seen = 0;
                run.Start(Create);
                string set = RecordedSet(run);
                NewLogLines(run, ref seen);

                run.Start(Delete);
                string log = NewLogLines(run, ref seen);
                Assert.Contains("Delete OLD Snapshot Set. " + set, log);
                Assert.DoesNotContain("ERROR", log);
                Assert.Null(RecordedSet(run));

                // Writing the deleted id back makes the next delete look for a set file that no
                // longer exists, so the not-found error reaches the log.
                File.WriteAllText(Path.Combine(run.Log, "vss_snapshotset.txt"), set);
                run.Start(Delete);
                Assert.Contains("ERROR: VSS_E_OBJECT_NOT_FOUND: snapshot set " + set, NewLogLines(run, ref seen));
                // The record file is gone even though this delete failed.
                Assert.Null(RecordedSet(run));

                File.WriteAllText(Path.Combine(run.Log, "vss_snapshotset.txt"), "not a set id");
                run.Start(Delete);
                Assert.Contains("ERROR: ", NewLogLines(run, ref seen));
            }
        }

        [Fact]
        public void LogIsWrittenOnlyWithTrueFlagAndCutPast64KiB()
        {
            using (var run = new ProgramRun())
            {
                // With the flag False the shadow path is still written, but no log file is
                // created.
                run.Start(Create.Replace("|True|", "|False|"));
                Assert.StartsWith("S1|", run.Read(run.Log, "fenvomexvsscmp.txt"));
                Assert.Null(run.Read(run.Log, "fenvomexvsslog.txt"));

                var old = new System.Text.StringBuilder();
                // The loop appends numbers until the text passes 70000 characters, which is over
                // 64 KiB (65536).
                for (int i = 0; old.Length <= 70000; i++)
                    old.Append(i).Append(' ');
                File.WriteAllText(Path.Combine(run.Log, "fenvomexvsslog.txt"), old.ToString());
                run.Start("1|VSS_KEY_PLACEHOLDER|{log}|{dest}|{src}|True||x");
                string log = run.Read(run.Log, "fenvomexvsslog.txt");
                // After trimming, the log keeps 8191 characters of the old text, from offset 57344
                // to 65534 (57344 + 8191 = 65535), followed by CRLF.
                Assert.StartsWith(old.ToString(57344, 8191) + "\r\n", log);
                // The 8191 kept characters plus the two-character CRLF give offset 8193.
                // Everything after that is from this run, and it ends with the empty session id
                // error.
                Assert.EndsWith(": Empty [oMyfenvomexvss.MySessionID]: \r\n", log.Substring(8193));
            }
        }
    }
}
