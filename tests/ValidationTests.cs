/*
 * Starts the program through its entry point with one bad argument set per case, then reads the
 * trace file. Each case expects the given error, no "Validation checks passed" line, and the
 * startup line. The assembly attribute makes the tests run one at a time, because every run
 * appends to the same trace file. Each case reads only what follows the file length taken before
 * its run.
 */
using System.Configuration;
using System.IO;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvveVex.Tests
{
    /// <summary>
    /// The program is started as the host starts it; each bad argument is traced as an error
    /// and the report is aborted.
    /// </summary>
    public class ValidationTests
    {
        [Theory]
        [InlineData("reportgroupid 9 reportid bentotal datapath {db}", "ERROR: Unrecognised report group id")]
        [InlineData("reportgroupid 1 reportid bentotal", "ERROR: Database path not set")]
        [InlineData("reportgroupid 1 reportid bentotal datapath /nonexistent/host.mdb", "ERROR: Database path not valid '/nonexistent/host.mdb'")]
        [InlineData("reportgroupid 1 reportid bentotal datapath {text}", "ERROR: Failed to connect to database - ")]
        [InlineData("reportgroupid 1 reportid bentotal datapath {db} startdate 2025-04-05 enddate 2024-04-06", "ERROR: Invalid date range")]
        public void BadArgumentIsTracedAndAborts(string arguments, string error)
        {
            // A file that exists but holds plain text, so the path check passes and the database
            // open fails.
            string textFile = Path.GetTempFileName();
            File.WriteAllText(textFile, "not a database");
            string trace = Path.Combine(Application.StartupPath, ConfigurationManager.AppSettings["TraceFileName"]);
            // A trace file that is absent counts as length 0, so reading starts at its beginning.
            long before = File.Exists(trace) ? new FileInfo(trace).Length : 0;

            string[] args = arguments.Replace("{db}", SampleDatabase.Path).Replace("{text}", textFile).Split(' ');
            // The entry point is invoked directly with the split arguments, so it runs inside the
            // test process.
            typeof(ReportPropertiesBase).Assembly.EntryPoint.Invoke(null, new object[] { args });

            string written;
            using (FileStream stream = File.OpenRead(trace))
            {
                stream.Position = before;
                written = new StreamReader(stream).ReadToEnd();
            }

            Assert.Contains(error, written);
            Assert.DoesNotContain("Validation checks passed", written);
            // The startup line is expected even when the report aborts.
            Assert.Contains("INFO: Tax Expense report server startup complete", written);
        }
    }
}
