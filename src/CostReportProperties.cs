/*
 * Supplies the cost report with its parameters, title and rows. The rows are cost transactions of
 * one expense type, taken from the Benefits value. They are joined to employees and categories and
 * filtered by a department list and an optional date range. Reading the rows also records the
 * expense description the title is built from. The title therefore depends on whether the data
 * source has been built yet: FReportViewer reads ToString before the data source and the
 * parameters after it. ValidateProperties must open the shared connection first.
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
    /// Settings specific for Cost reports
    /// </summary>
    public class CostReportProperties : ReportPropertiesBase        
    {
        /// <summary>
        /// Set while rows are read, so it ends as the last row's expense description; it stays
        /// empty when the query returns nothing.
        /// </summary>
        private string _expenseDescription = string.Empty;

        public CostReportProperties(ReportServerTracer tracer, string[] args)
            : base(tracer, args)
        {
        }

        /// <summary>
        /// Unlike the benefits reports, no PageBreak parameter is passed.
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
        /// Build the datasource 
        /// </summary>
        public override ReportDataSource ReportDataSource()
        {
            // Building the rows also updates the title through _expenseDescription.
            return new ReportDataSource("ReportDataSource", GetRowData());            
        }

        /// <summary>
        /// Gets the report title
        /// </summary>
        public override string ReportTitle
        {
            get
            {
                string reportTitle = string.Empty;

                // Before rows are read, or after an empty result, the title is a single space
                // rather than an empty string.
                if (String.IsNullOrEmpty(_expenseDescription))
                {
                    reportTitle = " ";
                }
                else
                {
                    // For example, expense description "Fuel" gives "Cost Incurred against Fuel".
                    reportTitle = "Cost Incurred against " + _expenseDescription;
                }

                return reportTitle;
            }
        }

        /// <summary>
        /// Gets the report rows
        /// </summary>
        private List<CostsDataRow> GetRowData()
        {
            // Parameters are added in the order their ? marks appear: the type, the department
            // list, then the two dates.
            List<CostsDataRow> rows = new List<CostsDataRow>();

            using (OleDbCommand command = new OleDbCommand())
            {
                command.Connection = this._connection;
                // Benefits is bound as one text value compared with =, not split as a list, so
                // "a,b" matches only a type literally equal to "a,b"; null is sent as an empty
                // string.
                command.Parameters.Add("Type", OleDbType.VarChar).Value = this.Benefits ?? string.Empty;
                string departmentsList = AddListParameters(command, "Department", this.Departments);
                // Column positions are 0 name, 1 employee number, 2 type, 3 category, 4 category
                // description, 5 amount, 6 date, 7 expense description, 8 reimbursement flag, 9
                // id, 10 transaction description. Only the expense join is LEFT, so rows with no
                // matching employee or category are dropped.
                string sql = string.Format(
@"SELECT Trim(Employee.Surname) & ', ' & Trim(Employee.Forenames) AS FullName, Employee.Employee, CostTransactions.Type, CostTransactions.Category, Category.Description, CostTransactions.Amount, CostTransactions.Date, Expense.Description, Category.Reinbursement, CostTransactions.ID, CostTransactions.Description
FROM ((CostTransactions LEFT JOIN Expense ON CostTransactions.Type = Expense.Type)
INNER JOIN Employee ON CostTransactions.Employee = Employee.Employee)
INNER JOIN Category ON CostTransactions.Category = Category.Category
WHERE [CostTransactions].Type = ? AND [Employee].Department IN ({0})", departmentsList);
                // The date parameters follow the department ones because the BETWEEN clause is
                // appended at the end.
                if (!this.AllDates)
                {
                    sql += @" AND [CostTransactions].[Date] BETWEEN ? AND ?";
                    command.Parameters.Add("DateStart", OleDbType.Date).Value = this.DateRangeStart;
                    command.Parameters.Add("DateEnd", OleDbType.Date).Value = this.DateRangeEnd;
                }
                command.CommandText = sql;

                using (OleDbDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        CostsDataRow row = new CostsDataRow() 
                        { 
                            FullName = GetDBStringValue(dr, 0),                                                     
                            TransactionType = GetDBStringValue(dr,2),
                            CategoryType = GetDBStringValue(dr,3),
                            CategoryDescription = GetDBStringValue(dr, 4),
                            TransactionDate = GetDBDateValue(dr,6),
                            ExpenseDescription = GetDBStringValue(dr, 7),
                            Reinbursement = GetDBBoolValue(dr,8),
                            WorkSheetId = GetDBIntValue(dr, 9),
                            CategoryTransDescription = GetDBStringValue(dr, 10)
                        };

                        // The employee number is appended straight onto the name with no
                        // separator: "Surname, Forenames" and 42 give "Surname, Forenames42", and
                        // a null number adds "0".
                        row.NameId = row.FullName + GetDBIntValue(dr, 1);
                        // Rows flagged as reimbursements have their amount negated, e.g. a stored
                        // 25.00 becomes -25.00. A null flag reads as false and keeps the sign.
                        if (row.Reinbursement)
                        {
                            row.Amount = Decimal.Negate(GetDBDecimalValue(dr, 5));
                        }
                        else
                        {
                            row.Amount = GetDBDecimalValue(dr, 5);
                        }

                        rows.Add(row);

                        // Overwritten on every row, so the title reflects the last row read.
                        _expenseDescription = row.ExpenseDescription;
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
            // Parses the list the same way as the benefits report version: "3, '7'" adds
            // Department0 as Integer 3 and Department1 as VarChar "7", and returns "?, ?".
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
                        throw new ArgumentException("Invalid value in list: " + token, name);
                    }
                }

                placeholders.Add("?");
            }

            return string.Join(", ", placeholders);
        }
        #region System methods - overriden

        public override string ToString()
        {
            // The viewer reads this before the data source is built, so at that point the caption
            // starts with the single-space title.
            return string.Format("{0} [{1}]", this.ReportTitle, this.CompanyName);
        }

        #endregion
    }
}
