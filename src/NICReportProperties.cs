/*
 * Builds the Class 1A NIC report's parameters and its rows. ReportDataSource runs one query over
 * transactions in the date range, joined to expense descriptions and employees, and maps each
 * result into an NICDataRow whose NIC is Cash times NICRate percent. BuildNotificationMessages
 * then groups the loaded rows by employee. Where both van limits are positive and an employee's
 * qualifying van cash exceeds the limit that applies, it writes a cap message onto that employee's
 * rows. The title and ToString are built from the years of the date range and from CompanyName.
 */
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;

namespace EvveVex
{
    public class NICReportProperties : ReportPropertiesBase
    {
        public NICReportProperties(ReportServerTracer tracer, string[] args)
            : base(tracer, args)
        {

        }
        public override List<ReportParameter> ReportParameters()
        {
            // Sends only the company name and the computed title to the report; no date range or
            // page-break parameters are passed here.
            return new List<ReportParameter>
            {
                new ReportParameter("CompanyName", CompanyName),
                new ReportParameter("ReportTitle", ReportTitle)
            };
        }
        public override ReportDataSource ReportDataSource()
        {
            return new ReportDataSource("ReportDataSource", GetRowData());
        }

        public override string ReportTitle
        {
            get
            {
                // Both years are shown, so a range that starts in one year and ends in the next
                // reads as "start/end". A range within a single year repeats that year.
                return string.Format("Class 1A NIC for {0}/{1}", DateRangeStart.Year, DateRangeEnd.Year);
            }
        }
        private List<NICDataRow> GetRowData()
        {
            List<NICDataRow> vl = new List<NICDataRow>();

            // This text is pasted directly into the SQL IN (...) clause. The spaces after some
            // commas do no harm inside the list.
            string validTypes = "'A','D','F','G','H', 'J','K','L', 'M', 'O1'";
            // When the range ends before 2001, only type 'F' is selected.
            if (DateRangeEnd.Year < 2001)
            {
                validTypes = "'F'";
            }

            using (OleDbCommand cmd = new OleDbCommand())
            {
                cmd.Connection = _connection;
                // The LEFT JOIN keeps transactions that have no Expense row, leaving Description
                // null. The INNER JOIN drops any transaction whose employee is missing from
                // Employee. Only rows with positive Cash and P9D false are returned.
                cmd.CommandText = string.Format("SELECT Trim(Employee.Surname) & ', ' & Trim(Employee.Forenames) AS FullName, Expense.Description, [Transaction].Cash, [Transaction].Type, [Transaction].Employee, [Transaction].ID, [Transaction].Option00 FROM ([Transaction] LEFT JOIN Expense ON Transaction.Type = Expense.Type) INNER JOIN Employee ON Transaction.Employee = Employee.Employee WHERE [Transaction].Type IN ({0}) AND ([Transaction].[Date] BETWEEN ? AND ?) AND [Transaction].Cash>0 AND [Transaction].P9D=False", validTypes);                
                // OleDb binds parameters by position, not by name, so DateStart must be added
                // before DateEnd to match the first and second '?'.
                cmd.Parameters.Add("DateStart", OleDbType.Date).Value = DateRangeStart;
                cmd.Parameters.Add("DateEnd", OleDbType.Date).Value = DateRangeEnd;
                using (OleDbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Reader indexes follow the SELECT column order: 0 FullName through 6
                        // Option00.
                        NICDataRow rw = new NICDataRow()
                        {
                            FullName = GetDBStringValue(dr, 0),
                            Description = GetDBStringValue(dr, 1),
                            Cash = GetDBDecimalValue(dr, 2),
                            TransactionType = GetDBStringValue(dr, 3),
                            EmployeeId = GetDBIntValue(dr, 4),
                            TransactionId = GetDBIntValue(dr, 5),
                            Option00 = GetDBShortIntValue(dr,6)                            
                        };
                        // Example: Cash 1000 with NICRate 13.8 gives 1000 × 0.138 = 138.00.
                        // decimal.Round with no mode rounds halves to even, so 0.125 becomes 0.12.
                        rw.NIC = decimal.Round((rw.Cash * (NICRate / 100)), 2);
                        vl.Add(rw);                        
                    }
                }
            }

            // Runs only after every row is loaded, because it groups across the whole list and
            // sets Notification on the same row objects that are returned.
            BuildNotificationMessages(vl);

            Tracer.AddInfo(string.Format("{0} rows returned from query", vl.Count));
            return vl;
        }

        public void BuildNotificationMessages(List<NICDataRow> data)
        {
            // Any exception raised while building messages is caught and ignored. The rows are
            // still returned, keeping any notifications set before the failure.
            try
            {
                // If either van limit is zero or negative, no notifications are produced.
                if (VanUpperLimit > 0 && VanLowerLimit > 0)
                {
                    List<IGrouping<int, NICDataRow>> byEmployee = (from x in data
                                                                   group x by x.EmployeeId).ToList();

                    foreach (IGrouping<int, NICDataRow> g in byEmployee)
                    {
                        // Van rows are those of type "G" with Option00 above zero. Other rows in
                        // the group only affect the outcome in the "nice" report.
                        List<NICDataRow> vans = (from x in g
                                                 where x.TransactionType.Equals("G") && x.Option00 > 0
                                                 select x).ToList();

                        decimal cashTotal = vans.Sum(x => x.Cash);

                        decimal limitedValue = 0;

                        // A group with no qualifying van rows sums to 0 and is skipped.
                        if (cashTotal > 0)
                        {
                            // If any van row has Option00 above 1, the upper limit applies;
                            // otherwise the lower one does. Example: total 5000 with upper limit
                            // 3500 gives limitedValue 3500. A total of 3000 leaves limitedValue at
                            // 0, so no message is written.
                            if (vans.Where(x => x.Option00 > 1).Any())
                            {
                                if (cashTotal > VanUpperLimit)
                                {
                                    limitedValue = VanUpperLimit;
                                }
                            }
                            else
                            {
                                if (cashTotal > VanLowerLimit)
                                {
                                    limitedValue = VanLowerLimit;
                                }
                            }

                            if (limitedValue > 0)
                            {
                                // The pound sign is literal; the group and decimal separators come
                                // from the current culture.
                                string fShort = "£#,###,##0.00";
                                // The capped NIC uses the same rate and rounding as the per-row
                                // NIC, but it is applied to the limit rather than to the cash.
                                decimal newNIC = decimal.Round((limitedValue * (NICRate / 100)), 2);
                                string message = string.Format("Vans including fuel where provided benefit restricted to cap of {0} on the P11D/P11D(b) and Class 1A NIC to {1} on P11D(b)", limitedValue.ToString(fShort), newNIC.ToString(fShort));

                                // For ReportName "nice", every row of the employee carries the
                                // message. Otherwise only that employee's van rows do.
                                if (ReportName.Equals("nice"))
                                {
                                    g.ToList().ForEach(x => x.Notification = message);
                                }
                                else
                                {
                                    vans.ForEach(x => x.Notification = message);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }
        }

        public override string ToString()
        {
            // Only the end year is shown. Program passes this string as the print job name.
            return string.Format("Class 1A NIC for {0} [{1}]", DateRangeEnd.Year, CompanyName);
        }

    }

    /// <summary>
    /// Holds one transaction row for the NIC report. Notification stays null unless
    /// BuildNotificationMessages sets it.
    /// </summary>
    public class NICDataRow
    {
        public string FullName { get; set; }
        public string Description { get; set; }
        public decimal Cash { get; set; }
        public decimal NIC { get; set; }
        public string TransactionType { get; set; }
        public int EmployeeId { get; set; }
        public int TransactionId { get; set; }
        public string Notification { get; set; }
        /// <summary>
        /// Filled from the query's Option00 column. A value of 1 makes a row a van row under the
        /// lower limit; values above 1 switch the employee to the upper limit.
        /// </summary>
        public int Option00 { get; set; }
    }
}
