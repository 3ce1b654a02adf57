/*
 * Supplies the benefits report family with its parameters, title and rows. The report name picks
 * the data path: "emptax" reads the whole EmployeeTaxReturn table into tax-return rows. Every
 * other name builds a transaction query filtered by benefit types, departments and, unless all
 * dates are chosen, a date range. Filter lists arrive as comma separated text and become one
 * positional OLE DB parameter per value, so values are not pasted into the SQL text. The shared
 * connection must already be open, which the base class's ValidateProperties does, before the data
 * source is requested.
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
    /// Settings specific for Benefits reports
    /// </summary>
    public class BenefitsReportProperties : ReportPropertiesBase        
    {
        public BenefitsReportProperties(ReportServerTracer tracer, string[] args)
            : base(tracer, args)
        {
        }

        /// <summary>
        /// Builds the parameters the benefits report files read by name: company, date range text,
        /// title and the page break flag.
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
                // ToShortDateString follows the current culture's short date pattern, so the
                // wording of the range depends on the machine's settings.
                reportParameters.Add(new ReportParameter("DateRange", string.Format("From {0} To {1}", this.DateRangeStart.ToShortDateString(), this.DateRangeEnd.ToShortDateString())));
            }

            reportParameters.Add(new ReportParameter("ReportTitle", this.ReportTitle));
            // The bool is passed in its string form, "True" or "False".
            reportParameters.Add(new ReportParameter("PageBreak", this.InsertPageBreaks.ToString()));
            return reportParameters;
        }       

        /// <summary>
        /// Build the datasource 
        /// </summary>
        public override ReportDataSource ReportDataSource()
        {
            // ReportName is lowercased when parsed from the arguments, so this exact compare
            // matches "emptax" given in any case on the command line.
            if (this.ReportName.Equals("emptax"))
            {
                // Generate typed objects
                return new ReportDataSource("ReportDataSource", GetTaxReturnRowData());
            }

            // Every other report name, including unknown ones, gets the transaction rows under the
            // same data source name.
            return new ReportDataSource("ReportDataSource", GetRowData()); 
        }

        /// <summary>
        /// Gets the report title
        /// </summary>
        public override string ReportTitle
        {
            get
            {
                // An unmatched report name leaves the title empty.
                string reportTitle = string.Empty;

                switch (ReportName)
                {
                    case "bentotal":
                        reportTitle = "Benefits - Totals Only";
                        break;
                    case "benemp":
                        reportTitle = "Benefits by Employee";
                        break;
                    case "benemptr":
                        reportTitle = "Benefits by Employee and Transaction";
                        break;
                    case "emptotal":
                        reportTitle = "Employees - Benefits Totals Only";
                        break;
                    case "empben":
                        reportTitle = "Employee by Benefit";
                        break;
                    case "empbentr":
                        reportTitle = "Employee by Benefit and Transaction";
                        break;
                    case "emptax":
                        // CustomVar appears only in this title; the tax-return query does not
                        // filter by it.
                        reportTitle = string.Format("Employee by Benefit for Tax Return {0}", this.CustomVar);
                        break;
                }

                return reportTitle;
            }
        }

        /// <summary>
        /// Gets the report rows
        /// </summary>
        private List<BenefitsDataRow> GetRowData()
        {
            // Runs one query on the shared connection and maps each row to a BenefitsDataRow. OLE
            // DB binds ? marks by position, so parameters must be added in the order their marks
            // appear in the final SQL.
            List<BenefitsDataRow> rows = new List<BenefitsDataRow>();

            using (OleDbCommand command = new OleDbCommand())
            {
                command.Connection = this._connection;
                // The benefit parameters are added first because their IN list is the first ?
                // group in the WHERE clause; the department list comes next.
                string benefitsList = AddListParameters(command, "Benefit", this.Benefits);
                string departmentsList = AddListParameters(command, "Department", this.Departments);
                // The reader below depends on these column positions: 0 name, 1 expense
                // description, 2 cash, 3 date, 4 transaction description, 5 works number, 6 type,
                // 7 employee, 8 notional, 9 id. The LEFT JOIN keeps transactions with no matching
                // expense type, and their description then reads as empty.
                string sql = string.Format(@"SELECT Trim(Employee.Surname) & ', ' & Trim(Employee.Forenames) AS FullName, Expense.Description, [Transaction].Cash, [Transaction].[Date], [Transaction].Description, [Employee].[Works Number], [Transaction].Type, [Transaction].Employee,
[Transaction].Notional, [Transaction].ID FROM 
([Transaction] LEFT JOIN Expense ON Transaction.Type = Expense.Type)
INNER JOIN Employee ON Transaction.Employee = Employee.Employee WHERE [Transaction].Type IN ({0}) AND [Employee].Department IN ({1})", benefitsList, departmentsList);

                // The date clause is appended after both IN lists, so its two parameters are added
                // last to keep positional binding aligned; BETWEEN includes both end dates.
                if (!this.AllDates)
                {
                    sql += @" AND [Transaction].[Date] BETWEEN ? AND ?";
                    command.Parameters.Add("DateStart", OleDbType.Date).Value = this.DateRangeStart;
                    command.Parameters.Add("DateEnd", OleDbType.Date).Value = this.DateRangeEnd;
                }

                command.CommandText = sql;
  
                // The reader is closed before the command is disposed. The connection stays open
                // for later queries and is closed by Dispose in the base class.
                using (OleDbDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Nulls become defaults through the base helpers, e.g. a transaction with
                        // no expense match gets an empty Description.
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
            // Walks the list one character at a time and produces one parameter and one ? per
            // value. For example, name "Benefit" and "'A''B', 12, 3000000000" give Benefit0 as
            // VarChar "A'B", Benefit1 as Integer 12, and Benefit2 as Decimal 3000000000 because it
            // overflows int. The result is "?, ?, ?". A null or empty list, or one holding only
            // commas and spaces, adds nothing and returns an empty string.
            List<string> placeholders = new List<string>();
            string text = list ?? string.Empty;
            int pos = 0;
            while (pos < text.Length)
            {
                char c = text[pos];
                // Commas and whitespace between values are skipped, so repeated or trailing commas
                // produce no empty values.
                if (c == ',' || char.IsWhiteSpace(c))
                {
                    pos++;
                    continue;
                }

                // The number of values so far gives distinct names such as Department0 and
                // Department1 within one list; binding still goes by position.
                string paramName = name + placeholders.Count.ToString(CultureInfo.InvariantCulture);
                // A value opening with a single or double quote is read as text up to the matching
                // quote, and the other quote character may appear inside freely.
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
                            // A doubled quote inside the value stands for one literal quote, e.g.
                            // 'it''s' gives it's.
                            if (pos + 1 < text.Length && text[pos + 1] == c)
                            {
                                value.Append(c);
                                pos += 2;
                                continue;
                            }

                            // Reading resumes right after the closing quote, so text directly
                            // after it, as in 'a'b, starts a new unquoted value.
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
                    // An unquoted value runs to the next comma or the end and is trimmed, so inner
                    // spaces stay: "1 2" fails both parses and throws.
                    int end = text.IndexOf(',', pos);
                    if (end < 0)
                    {
                        end = text.Length;
                    }

                    string token = text.Substring(pos, end - pos).Trim();
                    pos = end;
                    int intValue;
                    decimal decimalValue;
                    // Integers are tried first, then decimals, both with the invariant culture so
                    // "." is the decimal point. A value like 2.5, or digits beyond the int range,
                    // becomes a Decimal parameter.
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

                // Each value, quoted or not, adds exactly one placeholder, so the placeholder
                // count always equals the number of parameters added.
                placeholders.Add("?");
            }

            return string.Join(", ", placeholders);
        }

        /// <summary>
        /// Gets the tax return report rows
        /// </summary>
        private List<BenefitsTaxReturnDataRow> GetTaxReturnRowData()
        {
            // Reads every row of EmployeeTaxReturn with no filter. All columns except Amount are
            // read as strings, so each must hold text or null in the database.
            List<BenefitsTaxReturnDataRow> rows = new List<BenefitsTaxReturnDataRow>();

            using (OleDbCommand command = new OleDbCommand())
            {
                command.Connection = this._connection;
                command.CommandText = "SELECT NameID, Name, WorksNumber, Description, BoxNumber, Amount FROM EmployeeTaxReturn ";

                using (OleDbDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        rows.Add(new BenefitsTaxReturnDataRow()
                        {
                            NameId = GetDBStringValue(dr, 0),
                            Name = GetDBStringValue(dr, 1),
                            WorksNumber = GetDBStringValue(dr, 2),
                            Description = GetDBStringValue(dr, 3),
                            BoxNumber = GetDBStringValue(dr, 4),
                            Amount = GetDBDecimalValue(dr, 5)
                        });
                    }
                }
            }

            this.Tracer.AddInfo(string.Format("{0} rows returned from query", rows.Count));

            return rows;
        }
        #region System methods - overriden

        public override string ToString()
        {
            // Used as the viewer window caption, e.g. "Benefits by Employee [Company]".
            return string.Format("{0} [{1}]", this.ReportTitle, this.CompanyName);
        }

        #endregion
    }
}
