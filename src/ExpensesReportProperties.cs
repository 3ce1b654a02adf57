/*
 * Supplies the expenses reports by reusing the benefits report files. It inherits the benefits
 * settings but replaces the title, parameters, report file name and data source. Each report name
 * maps onto a benefits .rdlc, and the rows come from a transaction query that reads the expenses
 * column instead of cash, with an optional filter on employee number. It keeps its own row reader
 * and list parser because the parent's are private. The parent's "emptax" path cannot run here
 * because ReportDataSource is replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using Microsoft.Reporting.WinForms;
using System.Data.OleDb;

namespace EvveVex
{
    /// <summary>
    /// Settings specific for Expenses reports
    /// </summary>
    public class ExpensesReportProperties : BenefitsReportProperties        
    {
        public ExpensesReportProperties(ReportServerTracer tracer, string[] args)
            : base(tracer, args)
        {
        }

        /// <summary>
        /// Sends the same parameters as the parent except PageBreak.
        /// </summary>
        public override List<ReportParameter> ReportParameters()
        {
            List<ReportParameter> reportParameters = new List<ReportParameter>();
            reportParameters.Add(new ReportParameter("CompanyName", this.CompanyName));

            if (AllDates)
            {
                reportParameters.Add(new ReportParameter("DateRange", "All dates"));
            }
            else
            {
                reportParameters.Add(new ReportParameter("DateRange", string.Format("From {0} To {1}", this.DateRangeStart.ToShortDateString(), this.DateRangeEnd.ToShortDateString())));
            }

            reportParameters.Add(new ReportParameter("ReportTitle", this.ReportTitle));
            return reportParameters;
        }

        /// <summary>
        /// Gets the report title
        /// </summary>
        public override string ReportTitle
        {
            get
            {
                string reportTitle = string.Empty;

                // An unmatched name, including "emptax", leaves the title empty.
                switch (ReportName)
                {
                    case "exptotal":
                        reportTitle = "Expenses - Total Only";
                        break;
                    case "expemp":
                        reportTitle = "Expenses by Employee";
                        break;
                    case "expemptr":
                        reportTitle = "Expenses by Employee and Transaction";
                        break;
                    case "emptotal":
                        reportTitle = "Employees - Expenses Totals Only";
                        break;
                    case "empexp":
                        reportTitle = "Employee by Expenses";
                        break;
                    case "empexptr":
                        reportTitle = "Employee by Expenses and Transaction";
                        break;
                }

                return reportTitle;
            }
        }

        /// <summary>
        /// Maps expense names onto benefits report files and ignores ReportGroupId: "empexp" gives
        /// "EvveVex.BenefitsReports.empben.rdlc". An unknown name gives
        /// "EvveVex.BenefitsReports..rdlc".
        /// </summary>
        public override string FullReportName
        {
            get
            {
                string reportName = string.Empty;

                switch (ReportName)
                {
                    case "exptotal":
                        reportName = "bentotal";
                        break;
                    case "expemp":
                        reportName = "benemp";
                        break;
                    case "expemptr":
                        reportName = "benemptr";
                        break;
                    case "emptotal":
                        reportName = "emptotal";
                        break;
                    case "empexp":
                        reportName = "empben";
                        break;
                    case "empexptr":
                        reportName = "empbentr";
                        break;
                }

                // ReportGroupId is not consulted; the folder is fixed.
                string newReportName = string.Format("EvveVex.BenefitsReports.{0}.rdlc", reportName);
                // Every read of this property logs the chosen name.
                this.Tracer.AddInfo("Selected report = " + newReportName);
                return newReportName;
            }
        }

        /// <summary>
        /// Build the datasource 
        /// </summary>
        public override ReportDataSource ReportDataSource()
        {
            // Calls this class's own GetRowData, so no report name selects the tax-return rows.
            return new ReportDataSource("ReportDataSource", GetRowData());
        }
       
        #region System methods - overriden

        public override string ToString()
        {
            return string.Format("{0} [{1}]", this.ReportTitle, this.CompanyName);
        }

        #endregion

        /// <summary>
        /// Gets the report rows
        /// </summary>
        private List<BenefitsDataRow> GetRowData()
        {
            // Parameters are created in the order of their ? marks: benefit types, departments,
            // dates, then employee number.
            List<BenefitsDataRow> rows = new List<BenefitsDataRow>();

            using (OleDbCommand command = new OleDbCommand())
            {
                command.Connection = this._connection;
                string benefitsList = AddListParameters(command, "Benefit", this.Benefits);
                string departmentsList = AddListParameters(command, "Department", this.Departments);
                // The column order matches the benefits query except that column 2 is the expenses
                // amount.
                string sql = string.Format(
@"SELECT Trim(Employee.Surname) & ', ' & Trim(Employee.Forenames) AS FullName, Expense.Description, [Transaction].Expenses, [Transaction].[Date], [Transaction].Description,
[Employee].[Works Number], [Transaction].Type, [Transaction].Employee, [Transaction].Notional, [Transaction].ID
FROM ([Transaction] LEFT JOIN Expense ON Transaction.Type = Expense.Type)
INNER JOIN Employee ON Transaction.Employee = Employee.Employee WHERE [Transaction].Type IN ({0}) AND [Employee].Department IN ({1})", benefitsList, departmentsList);

                if (!this.AllDates)
                {
                    // BETWEEN includes both end dates.
                    sql += @" AND [Transaction].[Date] BETWEEN ? AND ?";
                    command.Parameters.Add("DateStart", OleDbType.Date).Value = this.DateRangeStart;
                    command.Parameters.Add("DateEnd", OleDbType.Date).Value = this.DateRangeEnd;
                }

                // Appended last, so its parameter is the last positional one; an empty or absent
                // employee number keeps all employees.
                if (!string.IsNullOrEmpty(this.EmployeeNo))
                {
                    sql += @" AND [Transaction].[Employee] = ?";
                    // The text parameter's size is set to the value's own length, e.g. "105" gives
                    // size 3.
                    command.Parameters.Add("EmployeeNo", OleDbType.VarChar, this.EmployeeNo.Length).Value = this.EmployeeNo;
                }
                
                command.CommandText = sql;

                using (OleDbDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Same mapping as the benefits reader, but Cash here is expenses plus
                        // notional, e.g. 40 and null give 40.
                        rows.Add(new BenefitsDataRow()
                        {
                            FullName = GetDBStringValue(dr, 0),
                            Description = GetDBStringValue(dr, 1),
                            Cash = GetDBDecimalValue(dr, 2) + GetDBDecimalValue(dr, 8),
                            TransactionDate = GetDBDateValue(dr, 3),
                            TransactionDescription = GetDBStringValue(dr, 4),
                            WorkNumber = GetDBStringValue(dr, 5),
                            TransactionType = GetDBStringValue(dr, 6),
                            EmployeeId = GetDBIntValue(dr, 7),
                            TransactionId = GetDBIntValue(dr, 9)
                        });
                    }
                }
            }

            this.Tracer.AddInfo(string.Format("{0} rows returned from query", rows.Count));

            return rows;
        }

        /// <summary>
        /// Adds one parameter per value of a comma separated list and returns the placeholders
        /// </summary>
        private static string AddListParameters(OleDbCommand command, string name, string list)
        {
            // Parses the list the same way as the other report classes: ", 5,,'x'" adds Benefit0
            // as Integer 5 and Benefit1 as VarChar "x", and returns "?, ?".
            List<string> placeholders = new List<string>();
            string text = list ?? string.Empty;
            int pos = 0;
            while (pos < text.Length)
            {
                char c = text[pos];
                if (c == ',' || char.IsWhiteSpace(c))
                {
                    pos++;
                    continue;
                }

                string paramName = name + placeholders.Count.ToString(CultureInfo.InvariantCulture);
                if (c == '\'' || c == '"')
                {
                    StringBuilder value = new StringBuilder();
                    pos++;
                    while (true)
                    {
                        if (pos >= text.Length)
                        {
                            // An opening quote with no closing one, as in 'abc, throws before any
                            // query runs.
                            throw new ArgumentException("Unterminated value in list", name);
                        }

                        if (text[pos] == c)
                        {
                            if (pos + 1 < text.Length && text[pos + 1] == c)
                            {
                                value.Append(c);
                                pos += 2;
                                continue;
                            }

                            pos++;
                            break;
                        }

                        value.Append(text[pos]);
                        pos++;
                    }

                    command.Parameters.Add(paramName, OleDbType.VarChar).Value = value.ToString();
                }
                else
                {
                    int end = text.IndexOf(',', pos);
                    if (end < 0)
                    {
                        end = text.Length;
                    }

                    string token = text.Substring(pos, end - pos).Trim();
                    pos = end;
                    int intValue;
                    decimal decimalValue;
                    if (int.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue))
                    {
                        command.Parameters.Add(paramName, OleDbType.Integer).Value = intValue;
                    }
                    else if (decimal.TryParse(token, NumberStyles.Number, CultureInfo.InvariantCulture, out decimalValue))
                    {
                        command.Parameters.Add(paramName, OleDbType.Decimal).Value = decimalValue;
                    }
                    else
                    {
                        // A bare word such as abc is neither integer nor decimal, so it must be
                        // quoted to be sent as text.
                        throw new ArgumentException("Invalid value in list: " + token, name);
                    }
                }

                placeholders.Add("?");
            }

            return string.Join(", ", placeholders);
        }
    }
}
