/*
 * Collects timestamped trace lines in memory and appends them to a log file when WriteOutTraceFile
 * is called. The constructor reads three optional app settings once: TraceLevel, TraceFileName and
 * DisplayErrors. Level 1 records errors and info, 2 records errors only, 3 records info only, and
 * 0 records nothing and skips the file write. Errors can also appear in a message box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Configuration;

namespace EvveVex
{
    public class ReportServerTracer
    {
        /// <summary>
        /// The placeholders are filled with the timestamp, the severity ("ERROR" or "INFO") and the
        /// message.
        /// </summary>
        private const string ReportLine = "{0} - {1}: {2}";
        private int _traceReportLevel;
        private string _tracePath;
        private bool _displayErrors = true;
        private List<string> _traceDetails = new List<string>();

        public ReportServerTracer()
        {
            int l = 0;
            bool d = true;

            if (ConfigurationManager.AppSettings.AllKeys.Contains("TraceLevel"))
            {
                // An unparseable value leaves the level at the field default of 0, which turns
                // tracing off.
                if (int.TryParse(ConfigurationManager.AppSettings["TraceLevel"].ToString(), out l)) { _traceReportLevel = l; }
            }
            else
            {
                _traceReportLevel = 0;
            }

            if (ConfigurationManager.AppSettings.AllKeys.Contains("TraceFileName"))
            {
                // The configured name is combined with the application's startup folder, so a
                // relative name lands beside the executable.
                _tracePath = Path.Combine(Application.StartupPath, ConfigurationManager.AppSettings["TraceFileName"].ToString());
            }
            else
            {
                _tracePath = Path.Combine(Application.StartupPath, "MimeZa.log");
            }

            if (ConfigurationManager.AppSettings.AllKeys.Contains("DisplayErrors"))
            {
                // An unparseable value keeps the earlier default of true.
                if (bool.TryParse(ConfigurationManager.AppSettings["DisplayErrors"].ToString(), out d)) { _displayErrors = d; }
            }
            else
            {
                _displayErrors = true;
            }

        }

        /// <summary>
        /// Passing false for displaySpecificError records the error without a message box. Main
        /// uses this for inner exception text.
        /// </summary>
        public void AddError(string line, bool displaySpecificError = true)
        {
            if (_traceReportLevel == 1 || _traceReportLevel == 2)
            {
                _traceDetails.Add(string.Format(ReportLine, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString(), "ERROR", line));
            }

            if (_displayErrors)
            {
                if (displaySpecificError) { MessageBox.Show(line, "Report server error", MessageBoxButtons.OK, MessageBoxIcon.Error); }
            }
        }

        public void AddInfo(string line)
        {
            if (_traceReportLevel == 1 || _traceReportLevel == 3)
            {
                _traceDetails.Add(string.Format(ReportLine, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString(), "INFO", line));
            }
        }

        public void WriteOutTraceFile()
        {
            // Any level other than 0 opens the file. With a level such as 4, nothing has been
            // recorded, so the file is opened and nothing is appended.
            if (_traceReportLevel != 0)
            {
                // The true argument appends to an existing log rather than overwriting it.
                using (TextWriter tw = new StreamWriter(_tracePath, true))
                {
                    foreach (string ln in _traceDetails)
                    {
                        tw.WriteLine(ln);
                    }
                }
            }
        }

    }
}
