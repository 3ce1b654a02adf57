using System;
using System.Linq;
using System.Windows.Forms;
using System.Data.OleDb;

namespace EvveVex
{
    /// <summary>
    /// Entry point: builds the report object named by the arguments, then shows or prints it,
    /// logging each step.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            /* Start by assuming everything will be OK */
            ReportServerTracer rps = new ReportServerTracer();
            rps.AddInfo("Tax Expense report server started");
            try
            {
                /* Find out which object we need to create to work with the report data */
                using (ReportPropertiesBase rp = GetReportObject(rps, args))
                {
                    /* Populate the report object with the argument details from Tax Expense */
                    if (rp != null)
                    {
                        // Only properties that pass validation reach the viewer.
                        if (rp.ValidateProperties())
                        {
                            rps.AddInfo("Validation checks passed, loading report viewer");

                            /* Create the form that will contain the report viewer */
                            FReportViewer f = new FReportViewer();
                            f.SetReportProperties(rp);

                            /* If we are printing then let something else handle this */
                            if (rp.PrintReport)
                            {
                                // The printing path renders the viewer's report directly and never
                                // shows the form.
                                using (PrintReportHelper prh = new PrintReportHelper())
                                {
                                    prh.PrintLocalReport(f.ReportToDisplay, rp.PrinterName, rp.ToString());
                                    f = null;
                                }
                                rps.AddInfo("Report sent to printer");
                            }
                            else
                            {
                                // Run blocks until the viewer closes, so the next line is logged
                                // after the window closes.
                                Application.Run(f);
                                rps.AddInfo("Report viewer displayed");
                            }
                        }
                        else
                        {
                            rps.AddInfo("Validation checks failed");
                            rps.AddInfo("Report process aborted");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                rps.AddError("Exception raised - " + ex.Message);
                // The inner message is traced but not shown in a message box.
                if (ex.InnerException != null) { rps.AddError("Inner Exception - " + ex.InnerException.Message, false); }
            }
            // These lines run after the try, so the trace file is written when an exception was
            // caught too.
            rps.AddInfo("Tax Expense report server startup complete");
            rps.WriteOutTraceFile();
        }

        /// <summary>
        /// Create the object that will get the data for us and pass it to the viewer
        /// </summary>
        /// <param name="rps">The report server tracer object that we use everywhere</param>
        /// <param name="args">Command line arguments passed by Tax Expense</param>
        /// <returns>Populated ReportPropertiesBase derivative object</returns>
        private static ReportPropertiesBase GetReportObject(ReportServerTracer rps, string[] args)
        {
            ReportPropertiesBase rp = null;
            // The value is the argument after "reportgroupid". A value that does not parse sets id
            // to 0, which falls to the default case.
            int id = -1;
            for (int i = 0; i < args.Count(); i++)
            {
                if (args[i].Equals("reportgroupid"))
                {
                    int.TryParse(args[i + 1].Trim(), out id);
                    break;
                }
            }

            // Any other id returns null, and Main then skips the report.
            switch (id)
            {
                case 1:
                    rp = new BenefitsReportProperties(rps, args);
                    break;
                case 2:
                    rp = new ExpensesReportProperties(rps, args);
                    break;
                case 3:
                    rp = new NICReportProperties(rps, args);
                    break;
                case 4:
                    rp = new CostReportProperties(rps, args);
                    break;
                case 5:
                    rp = new PaymentTypeProperties(rps, args);
                    break;
                default:
                    rps.AddError("Unrecognised report group id");
                    break;
            }
            return rp;
        }
    }
}
