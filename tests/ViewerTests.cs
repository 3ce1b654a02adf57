/*
 * Builds report properties from sample database arguments and a shared filter string, then gives
 * them to FReportViewer to check the title, the exported formats and the rendering. Report creates
 * and validates the properties and RenderedPages counts pages, and both tests of the viewer use
 * these helpers. Printing is checked in two ways: once by counting the pages in the PDF a printer
 * produces, and once by running the program under mono with no print server and reading its trace
 * file.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Reporting.WinForms;
using Xunit;

namespace EvveVex.Tests
{
    /// <summary>
    /// Each report's definition takes what its properties send, through
    /// FReportViewer.SetReportProperties as Program calls it, and a report prints page by page.
    /// </summary>
    public class ViewerTests
    {
        /// <summary>
        /// Every report gets this same string after its group and id, so each properties class
        /// parses the same benefits, departments, date range, NIC rate and custom variable.
        /// </summary>
        private const string Filters = "benefits 'A','M','N' departments 1,2 startdate 2024-04-06 enddate 2025-04-05 nicrate 13.8 customvar T";

        /// <summary>
        /// Each row pairs a report id with the group that Report maps to a properties class.
        /// </summary>
        [Theory]
        [InlineData(1, "bentotal")]
        [InlineData(1, "benemp")]
        [InlineData(1, "benemptr")]
        [InlineData(1, "emptotal")]
        [InlineData(1, "empben")]
        [InlineData(1, "empbentr")]
        [InlineData(1, "emptax")]
        [InlineData(2, "expemptr")]
        [InlineData(3, "nic")]
        [InlineData(3, "nice")]
        [InlineData(4, "costs")]
        [InlineData(5, "paymenttype")]
        public void ViewerLoadsTheReport(int group, string report)
        {
            // With no extra arguments, the trailing space is removed by Trim in Report.
            using (ReportPropertiesBase rp = Report(group, report, string.Empty))
            using (FReportViewer viewer = new FReportViewer())
            {
                viewer.SetReportProperties(rp);

                Assert.Equal(rp.ToString(), viewer.Text);
                // ListRenderingExtensions lists every extension, so only the visible names are
                // compared, and PDF must be the only visible export.
                Assert.Equal(new[] { "PDF" }, viewer.ReportToDisplay.ListRenderingExtensions().Where(e => e.Visible).Select(e => e.Name));
                // Rendering fails as the viewer does when a field or parameter value is missing.
                Assert.Equal(1, RenderedPages(viewer.ReportToDisplay));
            }
        }

        [Fact]
        public void PrintSendsEachPageToThePrinter()
        {
            string folder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            // Files already present are recorded so the wait loop below only picks up the PDF this
            // print creates.
            string[] before = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.pdf") : new string[0];
            using (ReportPropertiesBase rp = Report(1, "benemptr", "print printername PDF"))
            using (FReportViewer viewer = new FReportViewer())
            {
                viewer.SetReportProperties(rp);
                // Pages are counted from the same report before printing, and that count is what
                // the PDF must match.
                int pages = RenderedPages(viewer.ReportToDisplay);
                using (PrintReportHelper prh = new PrintReportHelper())
                {
                    prh.PrintLocalReport(viewer.ReportToDisplay, rp.PrinterName, rp.ToString());
                }

                string pdf = null;
                // Polls every 500 ms up to 120 times, about a minute, and stops at the first new
                // PDF.
                for (int wait = 0; wait < 120 && pdf == null; wait++)
                {
                    Thread.Sleep(500);
                    pdf = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.pdf").Except(before).FirstOrDefault() : null;
                }

                Assert.NotNull(pdf);
                // A file can appear before it is fully written, so the test pauses before reading
                // it.
                Thread.Sleep(1000);
                // Counts page objects only, because the lookahead rejects /Type /Pages tree nodes,
                // and both "/Type/Page" and "/Type /Page" match.
                Assert.Equal(pages, Regex.Matches(File.ReadAllText(pdf), @"/Type\s*/Page\b(?!s)").Count);

            }
        }

        /// <summary>
        /// With no printer to be had, the program started by the host traces the error and prints
        /// nothing. Mono throws before PrintReportHelper's own printer check can run: on a printer
        /// name that does not exist, and here, with no print server, "No printers are installed".
        /// </summary>
        [Fact]
        public void PrintWithoutAPrinterTracesTheError()
        {
            // A fresh folder per run keeps the program's trace file separate from any earlier run.
            string folder = Path.Combine(Path.GetTempPath(), "EvveVex.Tests." + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }

            // The tests' settings: a message box would wait for a click.
            File.Copy(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, Path.Combine(folder, "EvveVex.exe.config"), true);
            // Each argument is wrapped in double quotes and joined with "\" \"", so a value
            // containing spaces stays a single argument to EvveVex.exe.
            ProcessStartInfo start = new ProcessStartInfo("mono", "EvveVex.exe \"" + string.Join("\" \"", SampleDatabase.Arguments("reportgroupid 1 reportid bentotal " + Filters + " print")) + "\"")
            {
                WorkingDirectory = folder,
                UseShellExecute = false
            };
            // The socket path is never created in the new folder, so no print server can be
            // reached.
            start.EnvironmentVariables["CUPS_SERVER"] = Path.Combine(folder, "no-cups.sock");
            using (Process program = Process.Start(start))
            {
                // False after two minutes, for example if the program waits on a dialog.
                Assert.True(program.WaitForExit(120000));
            }

            // The file name comes from the tests' settings, the same file copied in as the
            // program's config, so both sides name the same trace file.
            string trace = File.ReadAllText(Path.Combine(folder, ConfigurationManager.AppSettings["TraceFileName"]));
            Assert.Contains("ERROR: Exception raised - No printers are installed.", trace);
            Assert.DoesNotContain("Report sent to printer", trace);
            Directory.Delete(folder, true);
        }

        private static ReportPropertiesBase Report(int group, string report, string extra)
        {
            string[] args = SampleDatabase.Arguments(string.Format("reportgroupid {0} reportid {1} {2} {3}", group, report, Filters, extra).Trim());
            // Groups 1 to 4 map to their own classes and any other value gives
            // PaymentTypeProperties; the cast gives the conditional chain a common type.
            ReportPropertiesBase rp = group == 1 ? new BenefitsReportProperties(new ReportServerTracer(), args)
                : group == 2 ? new ExpensesReportProperties(new ReportServerTracer(), args)
                : group == 3 ? new NICReportProperties(new ReportServerTracer(), args)
                : group == 4 ? (ReportPropertiesBase)new CostReportProperties(new ReportServerTracer(), args)
                : new PaymentTypeProperties(new ReportServerTracer(), args);
            Assert.True(rp.ValidateProperties());
            return rp;
        }

        private static int RenderedPages(LocalReport report)
        {
            int pages = 0;
            Warning[] warnings;
            // Each stream the renderer asks for adds one to the count and gets a MemoryStream that
            // is then discarded.
            report.Render("Image", null, (name, extension, encoding, mimeType, willSeek) => { pages++; return new MemoryStream(); }, out warnings);
            return pages;
        }
    }
}
