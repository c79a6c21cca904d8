/*
 * Runs the program once for each malformed argument string, checks that the output file starts
 * with the expected critical-error marker, and checks that no snapshot set id was recorded.
 */
using Xunit;

namespace garrazo.Tests
{
    /// <summary>
    /// The cases show that a string with no pipe counts as having no arguments, and that seven
    /// pipe-separated fields are rejected while eight get past the count check to the
    /// field-by-field checks.
    /// </summary>
    public class CommandLineTests
    {
        /// <summary>Each bad argument ends the run with its marker, in the working folder until the log folder is accepted.</summary>
        [Theory]
        [InlineData("", false, "***CRITICAL ERROR*** NO COMMAND LINE ARGS: ?")]
        [InlineData("1 VSS_KEY_PLACEHOLDER", false, "***CRITICAL ERROR*** NO COMMAND LINE ARGS: ?")]
        [InlineData("1|VSS_KEY_PLACEHOLDER|{log}|{dest}|{src}|True|S1", false, "***CRITICAL ERROR*** Args invalid or not valid: ")]
        [InlineData("3|VSS_KEY_PLACEHOLDER|{log}|{dest}|{src}|True|S1|x", false, "***CRITICAL ERROR*** oMyfenvomexvss.sVSS_Action not valid: 3")]
        [InlineData("1|WRONG|{log}|{dest}|{src}|True|S1|x", false, "***CRITICAL ERROR*** oMyfenvomexvss.FenvomexVSSKey not valid: WRONG")]
        [InlineData("1|VSS_KEY_PLACEHOLDER|{log}/no|{dest}|{src}|True|S1|x", false, "***CRITICAL ERROR*** oMyfenvomexvss.LogPath not valid: ")]
        [InlineData("1|VSS_KEY_PLACEHOLDER|{log}|{dest}/no|{src}|True|S1|x", true, "***CRITICAL ERROR*** oMyfenvomexvss.Dest_Dir not valid: ")]
        [InlineData("1|VSS_KEY_PLACEHOLDER|{log}|{dest}|{src}/no|True|S1|x", true, "***CRITICAL ERROR*** oMyfenvomexvss.Sourcet_Dir not valid: ")]
        [InlineData("1|VSS_KEY_PLACEHOLDER|{log}|{dest}|{src}|True||x", true, "***CRITICAL ERROR*** Empty [oMyfenvomexvss.MySessionID]: ")]
        [InlineData("1|VSS_KEY_PLACEHOLDER|{log}|{dest}|.|True|S1|x", true, "***CRITICAL ERROR***")]
        public void BadArgumentLeavesCriticalMarker(string argument, bool inLogFolder, string marker)
        {
            using (var run = new ProgramRun())
            {
                run.Start(argument);
                // Errors raised before the log folder is checked are looked for in the working
                // folder, and later ones in the log folder; StartsWith lets each message carry a
                // trailing value.
                Assert.StartsWith(marker, run.Read(inLogFolder ? run.Log : run.Work, "fenvomexvsscmp.txt"));
                // A null read means the set id file was never written, so no bad argument got as
                // far as creating a set.
                Assert.Null(run.Read(run.Log, "vss_snapshotset.txt"));
            }
        }
    }
}
