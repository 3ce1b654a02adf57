/*
 * Supplies the payment-type report. ReportParameters returns the company name, a date-range
 * caption, a page-break flag and a title. ReportDataSource queries transactions, filtered by the
 * Benefits type list, the Departments list, a Taxable flag equal to CustomVar and, unless AllDates
 * is set, the date range. It returns one BenefitsDataRow per transaction. The title is chosen from
 * the CustomVar code.
 */
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;

namespace EvveVex
{
    public class PaymentTypeProperties : ReportPropertiesBase
    {
        /// <summary>
        /// Initializes a new instance of the PaymentTypeProperties class.
        /// </summary>
        /// <param name="tracer">Tracer object created in main()</param>
        /// <param name="args">Command line arguments passed by Tax Expense</param>
        public PaymentTypeProperties(ReportServerTracer tracer, string[] args)
            : base(tracer, args)
        {

        }

        /// <summary>
        /// Build a list of ReportParameter objects
        /// </summary>
        /// <returns>List of ReportParameters</returns>
        public override List<ReportParameter> ReportParameters()
        {
            List<ReportParameter> rp = new List<ReportParameter>();
            rp.Add(new ReportParameter("CompanyName", CompanyName));
            // With AllDates set, the caption reads "All dates". Otherwise it shows both bounds as
            // short dates in the current culture.
            if (AllDates)
            {
                rp.Add(new ReportParameter("DateRange", "All dates"));
            }
            else
            {
                rp.Add(new ReportParameter("DateRange", string.Format("From {0} To {1}", DateRangeStart.ToShortDateString(), DateRangeEnd.ToShortDateString())));
            }
            // bool.ToString yields "True" or "False", and the report receives that text.
            rp.Add(new ReportParameter("PageBreak", InsertPageBreaks.ToString()));
            rp.Add(new ReportParameter("ReportTitle", ReportTitle));
            return rp;
        }

        /// <summary>
        /// Implement abstract method to define the DataSource that the report will use
        /// </summary>
        /// <returns>ReportDataSource object with a list - BenefitsDataRow</returns>
        public override ReportDataSource ReportDataSource()
        {
            return new ReportDataSource("ReportDataSource", GetRowData());
        }

        public override string ReportTitle
        {
            get
            {
                string result = string.Empty;
                // A null or unlisted CustomVar leaves the title empty, so ToString then yields
                // just " [CompanyName]".
                switch (CustomVar)
                {
                    case "N":
                        result = "NonTaxable No Dispensation";
                        break;
                    case "D":
                        result = "Dispensation";
                        break;
                    case "P":
                        result = "PAYE Settlement Agreement";
                        break;
                    case "T":
                        result = "Taxable";
                        break;
                    case "S":
                        result = "Taxable and S336 et seq";
                        break;
                }
                return result;
            }
        }


        /// <summary>
        /// Run query and build list of BenefitsDataRow objects
        /// </summary>
        /// <returns>List of BenefitsDataRow objects</returns>
        private List<BenefitsDataRow> GetRowData()
        {
            List<BenefitsDataRow> vl = new List<BenefitsDataRow>();

            using (OleDbCommand cmd = new OleDbCommand())
            {
                cmd.Connection = _connection;
                // Benefits and Departments are pasted as text into the IN lists, so they must
                // already be valid SQL list contents. Taxable=? is the first positional parameter.
                cmd.CommandText = string.Format("SELECT Trim(Employee.Surname) & ', ' & Trim(Employee.Forenames) AS FullName, Expense.Description, [Transaction].Cash, [Transaction].[Date], [Transaction].Description, [Employee].[Works Number], [Transaction].Type, [Transaction].Employee, [Transaction].Notional, [Transaction].ID FROM ([Transaction] LEFT JOIN Expense ON Transaction.Type = Expense.Type) INNER JOIN Employee ON Transaction.Employee = Employee.Employee WHERE [Transaction].Type IN ({0}) AND [Employee].Department IN ({1}) AND Taxable=?", Benefits, Departments);
                // A null CustomVar binds as an empty string, which still satisfies the Taxable=?
                // placeholder.
                cmd.Parameters.AddWithValue("Taxable", CustomVar ?? string.Empty);
                // The date clause is appended after the Taxable clause, so the positional
                // parameters stay in order: Taxable, then DateStart, then DateEnd.
                if (!AllDates)
                {
                    cmd.CommandText += " AND [Transaction].[Date] BETWEEN ? AND ?";
                    cmd.Parameters.Add("DateStart", OleDbType.Date).Value = DateRangeStart;
                    cmd.Parameters.Add("DateEnd", OleDbType.Date).Value = DateRangeEnd;
                }

                using (OleDbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Cash adds column 2 (Cash) and column 8 (Notional). Example: 120.50 cash
                        // plus 30.00 notional gives 150.50. Index 8 is read out of order because
                        // Notional sits after Employee in the SELECT.
                        BenefitsDataRow rw = new BenefitsDataRow()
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
                        };

                        vl.Add(rw);
                    }
                }
            }
            Tracer.AddInfo(string.Format("{0} rows returned from query", vl.Count));
            return vl;
        }

        public override string ToString()
        {
            // Program uses this text as the print job name.
            return string.Format("{0} [{1}]", ReportTitle, CompanyName);
        }
    }
}
