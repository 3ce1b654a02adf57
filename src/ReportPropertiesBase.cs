/*
 * Holds the settings shared by every report type: values parsed from keyword command line
 * arguments, one OLE DB connection, and helpers that read nullable columns. The expected order is
 * to construct it, which parses and logs the arguments, then call ValidateProperties. That call
 * checks the database path, opens the connection and checks the date range. Next come the
 * subclass's data source, title and parameters, and finally Dispose closes the connection. The
 * embedded report file name is derived from ReportGroupId and ReportName. The virtual members
 * return empty or null defaults that each report type replaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Reporting.WinForms;
using System.Drawing.Printing;
using System.IO;
using System.Drawing.Imaging;
using System.Data.OleDb;

namespace EvveVex
{
    public class ReportPropertiesBase : IDisposable
    {
        #region Constants

        private const string TMP_DB = "temprpt.mdb";
        #endregion

        #region Properties

        public string DatabasePath
        {
            get;
            set;
        }

        public string CompanyName
        {
            get;
            set;
        }

        /// <summary>
        /// Comma separated list text for the benefit or expense types; the cost report instead uses
        /// the whole string as one type.
        /// </summary>
        public string Benefits
        {
            get;
            set;
        }

        public string Departments
        {
            get;
            set;
        }

        public string PrinterName
        {
            get;
            set;
        }

        public string ReportName
        {
            get;
            set;
        }

        public decimal NICRate
        {
            get;
            set;
        }

        public decimal VanUpperLimit
        {
            get;
            set;
        }

        public decimal VanLowerLimit
        {
            get;
            set;
        }

        public DateTime DateRangeStart
        {
            get;
            set;
        }

        public DateTime DateRangeEnd
        {
            get;
            set;
        }

        public bool PrintReport
        {
            get;
            set;
        }

        /// <summary>
        /// Selects the folder of embedded report files through GetReportsFolder.
        /// </summary>
        public int ReportGroupId
        {
            get;
            set;
        }

        public bool InsertPageBreaks
        {
            get;
            set;
        }

        public ReportServerTracer Tracer
        {
            get;
            set;
        }

        /// <summary>
        /// Derived from the two dates after parsing rather than set by any argument.
        /// </summary>
        public bool AllDates
        {
            get;
            set;
        }

        public string EmployeeNo
        {
            get;
            set;
        }

        public string CustomVar
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Created unopened. ValidateProperties sets its connection string and opens it, and
        /// subclasses use it directly, so their queries need that call to have succeeded first.
        /// </summary>
        internal OleDbConnection _connection = new OleDbConnection();

        #region Public methods

        public ReportPropertiesBase(ReportServerTracer tracer, string[] args)
        {
            Tracer = tracer;
            // MinValue marks a date that was not given, and the AllDates decision depends on it.
            DateRangeStart = DateTime.MinValue;
            DateRangeEnd = DateTime.MinValue;
            SetCommandLineArguments(args);
        }

        private void SetCommandLineArguments(string[] args)
        {
            // Arguments are keyword and value pairs, except print and pagebreak, which stand
            // alone. Keywords match case-sensitively and unknown ones are skipped. A value keyword
            // given as the last argument makes args[i] index past the end and throws
            // IndexOutOfRangeException.
            for (int i = 0; i < args.Count(); i++)
            {
                switch (args[i])
                {
                    case "datapath":
                        i++;
                        DatabasePath = args[i].Trim();
                        break;
                    case "startdate":
                        i++;
                        DateTime startDate;
                        // Parsed with the current culture; text that does not parse leaves the
                        // date at MinValue, meaning not given.
                        if (DateTime.TryParse(args[i].Trim(), out startDate))
                        {
                            DateRangeStart = startDate;
                        }
                        else
                        {
                            DateRangeStart = DateTime.MinValue;
                        }
                        break;
                    case "enddate":
                        i++;
                        DateTime endDate;
                        if (DateTime.TryParse(args[i].Trim(), out endDate))
                        {
                            DateRangeEnd = endDate;
                        }
                        else
                        {
                            DateRangeEnd = DateTime.MinValue;
                        }
                        break;
                    case "benefits":
                        i++;
                        Benefits = args[i].Trim();
                        break;
                    case "departments":
                        i++;
                        Departments = args[i].Trim();
                        break;
                    case "company":
                        i++;
                        CompanyName = args[i].Trim();
                        break;
                    case "reportid":
                        i++;
                        // Lowercased so that report-name comparisons elsewhere can use lowercase
                        // literals.
                        ReportName = args[i].Trim().ToLower();
                        break;
                    case "print":
                        PrintReport = true;
                        break;
                    case "pagebreak":
                        InsertPageBreaks = true;
                        break;
                    case "printername":
                        i++;
                        PrinterName = args[i].Trim();
                        break;
                    case "reportgroupid":
                        i++;
                        // Unlike the other numbers, this uses int.Parse, so a non-numeric group id
                        // throws FormatException from the constructor.
                        ReportGroupId = int.Parse(args[i].Trim());
                        break;
                    case "employeeno":
                        i++;
                        EmployeeNo = args[i].Trim();
                        break;
                    case "nicrate":
                        i++;
                        decimal nicRate = 0.0M;
                        // A value that does not parse keeps the earlier value, which is zero
                        // unless the keyword appeared before.
                        if (decimal.TryParse(args[i].Trim(), out nicRate))
                        {
                            NICRate = nicRate;
                        }
                        break;
                    case "vanlowerlimit":
                        i++;
                        decimal vanLowerLimit = 0.0M;
                        if (decimal.TryParse(args[i].Trim(), out vanLowerLimit))
                        {
                            VanLowerLimit = vanLowerLimit;
                        }
                        break;
                    case "vanupperlimit":
                        i++;
                        decimal vanUpperLimit = 0.0M;
                        if (decimal.TryParse(args[i].Trim(), out vanUpperLimit))
                        {
                            VanUpperLimit = vanUpperLimit;
                        }
                        break;
                    case "customvar":
                        i++;
                        CustomVar = args[i].Trim();
                        break;
                }
            }

            // Set All Dates to true
            if (DateRangeStart == DateTime.MinValue && DateRangeEnd == DateTime.MinValue)
            {
                // Set only when neither date was given. If only startdate is given, AllDates is
                // false with an end of MinValue, and ValidateProperties then rejects the range as
                // start after end.
                AllDates = true;
            }
            else
            {
                AllDates = false;
            }

            // Logs every parsed setting once per construction; Tracer must be non-null by this
            // point.
            this.Tracer.AddInfo("========================================================");
            this.Tracer.AddInfo("Command line arguments set");
            this.Tracer.AddInfo("Database Path = " + this.DatabasePath);
            this.Tracer.AddInfo("Company Name = " + this.CompanyName);
            this.Tracer.AddInfo("Benefits = " + this.Benefits);
            this.Tracer.AddInfo("Departments = " + this.Departments);
            this.Tracer.AddInfo("EmployeeNo = " + this.EmployeeNo);
            this.Tracer.AddInfo("Printer Name = " + this.PrinterName);
            this.Tracer.AddInfo("Report Group Id = " + this.ReportGroupId);
            this.Tracer.AddInfo("Report Name = " + this.ReportName);
            this.Tracer.AddInfo("Date Range Start = " + this.DateRangeStart.ToShortDateString());
            this.Tracer.AddInfo("Date Range End = " + this.DateRangeEnd.ToShortDateString());
            this.Tracer.AddInfo("Print Report = " + this.PrintReport.ToString());
            this.Tracer.AddInfo("Insert Page Break = " + this.InsertPageBreaks.ToString());
            this.Tracer.AddInfo("NIC Rate = " + this.NICRate);
            this.Tracer.AddInfo("Van Upper Limit = " + this.VanUpperLimit);
            this.Tracer.AddInfo("Van Lower Limit = " + this.VanLowerLimit);
            this.Tracer.AddInfo("CustomVar = " + this.CustomVar);
            this.Tracer.AddInfo("========================================================");
        }

        /// <summary>
        /// Returns false at the first failing check and logs only that error, because each later
        /// check is skipped once validate is false. For example, an empty path logs "Database path
        /// not set" but not the invalid-path error. On success the connection is left open for the
        /// report queries.
        /// </summary>
        public bool ValidateProperties()
        {
            bool validate = true;
            if (string.IsNullOrEmpty(this.DatabasePath))
            {
                if (validate)
                {
                    this.Tracer.AddError("Database path not set", true);
                    validate = false;
                }
            }

            // File.Exists is also false for a null or empty path, so this check relies on the
            // validate guard to avoid logging a second error.
            if (!File.Exists(this.DatabasePath))
            {
                if (validate)
                {
                    this.Tracer.AddError(string.Format("Database path not valid '{0}'", this.DatabasePath), true);
                    validate = false;
                }
            }

            if (validate)
            {
                // First attempt to open the database
                try
                {
                    // Uses the Jet 4.0 provider for .mdb files; any failure to open is caught and
                    // logged with its message.
                    _connection.ConnectionString = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};", this.DatabasePath);
                    _connection.Open();
                    this.Tracer.AddInfo("Connection to database opened");
                }
                catch (Exception e)
                {
                    this.Tracer.AddError("Failed to connect to database - " + e.Message, true);
                    validate = false;
                }
            }

            // if all dates not set
            if (validate && !this.AllDates)
            {
                // Equal dates pass, giving a one-day range.
                if (DateRangeStart > DateRangeEnd)
                {
                    this.Tracer.AddError("Invalid date range", true);
                    validate = false;
                }
            }

            return validate;
        }

        public virtual string FullReportName
        {
            get
            {
                // Embedded resource name of the .rdlc; for group 3 and report "x" it is
                // "EvveVex.NICReports.x.rdlc". Each read also writes a trace line.
                string reportName = string.Format("EvveVex.{0}.{1}.rdlc", this.GetReportsFolder(this.ReportGroupId), this.ReportName);
                this.Tracer.AddInfo("Selected report = " + reportName);
                return reportName;
            }
        }

        /// <summary>
        /// Groups 1 and 2 share one folder. Any other value gives an empty folder and a name like
        /// "EvveVex..x.rdlc".
        /// </summary>
        private string GetReportsFolder(int reportGroupId)
        {
            string folder = string.Empty;
            switch (reportGroupId)
            {
                case 1:
                case 2:
                    folder = "BenefitsReports";
                    break;
                case 3:
                    folder = "NICReports";
                    break;
                case 4:
                    folder = "CostReports";
                    break;
                case 5:
                    folder = "PaymentTypeReports";
                    break;
            }

            return folder;
        }

        /// <summary>
        /// Only an open connection is closed and disposed. One that was never opened is left alone,
        /// and a second call does nothing because the state is then Closed.
        /// </summary>
        public void Dispose()
        {
            if (this._connection != null && this._connection.State != System.Data.ConnectionState.Closed)
            {
                this._connection.Close();
                this._connection.Dispose();
                this.Tracer.AddInfo("Connection to database closed");
            }
        }

        /// <summary>
        /// Each reader helper returns a fixed default for a database null instead of throwing: an
        /// empty string, zero, false or DateTime.MinValue. They do not convert types, so the column
        /// must already hold the matching type.
        /// </summary>
        public string GetDBStringValue(OleDbDataReader dr, int index)
        {
            string value = string.Empty;
            if (!dr.IsDBNull(index))
            {
                value = dr.GetString(index);
            }

            return value;
        }

        public Decimal GetDBDecimalValue(OleDbDataReader dr, int index)
        {
            decimal value = 0.0M;
            if (!dr.IsDBNull(index))
            {
                value = dr.GetDecimal(index);
            }

            return value;
        }

        public int GetDBIntValue(OleDbDataReader dr, int index)
        {
            int value = 0;
            if (!dr.IsDBNull(index))
            {
                value = dr.GetInt32(index);
            }

            return value;
        }

        /// <summary>
        /// Reads a 16-bit column and widens it to int.
        /// </summary>
        public int GetDBShortIntValue(OleDbDataReader dr, int index)
        {
            int value = 0;
            if (!dr.IsDBNull(index))
            {
                value = dr.GetInt16(index);
            }

            return value;
        }

        public bool GetDBBoolValue(OleDbDataReader dr, int index)
        {
            bool value = false;
            if (!dr.IsDBNull(index))
            {
                value = dr.GetBoolean(index);
            }

            return value;
        }

        /// <summary>
        /// A null date becomes MinValue, the same value that marks an unset date range.
        /// </summary>
        public DateTime GetDBDateValue(OleDbDataReader dr, int index)
        {
            DateTime value = DateTime.MinValue;
            if (!dr.IsDBNull(index))
            {
                value = dr.GetDateTime(index);
            }

            return value;
        }

        /// <summary>
        /// Defaults used when a subclass does not override: no parameters, a null data source and
        /// an empty title.
        /// </summary>
        public virtual List<ReportParameter> ReportParameters()
        {
            return new List<ReportParameter>();
        }

        public virtual ReportDataSource ReportDataSource()
        {
            return null;
        }

        public virtual string ReportTitle
        {
            get
            {
                return string.Empty;
            }
        }
        #endregion
    }
}
