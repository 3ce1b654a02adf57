/*
 * Runs each report properties class against the SQLite sample database and checks the rows, title,
 * parameters and report name it produces. Each test builds its properties object from a host-style
 * argument string through SampleDatabase.Arguments, which puts datapath and company in front. Rows
 * then calls ValidateProperties before ReportDataSource, so data is read only after validation has
 * passed. The expected rows, amounts and names depend on the sample data.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Reporting.WinForms;
using Xunit;

namespace EvveVex.Tests
{
    /// <summary>
    /// Each report on the sample database, as Program joins the classes: construct from the
    /// arguments, ValidateProperties, then ReportDataSource, ReportParameters and the title.
    /// </summary>
    public class ReportTests
    {
        /// <summary>
        /// The tax year 2024-04-06 to 2025-04-05 in ISO form. Several tests append it to their
        /// arguments, and the NIC title takes its years from it.
        /// </summary>
        private const string TaxYear = "startdate 2024-04-06 enddate 2025-04-05";

        [Fact]
        public void BenefitsRowsAddNotionalWithinDatesAndDepartments()
        {
            // Arguments splits at spaces, so a list such as 'A','M' or 1,2 must be written without
            // spaces to stay one argument. A bare "pagebreak" with no value after it still counts.
            using (BenefitsReportProperties rp = new BenefitsReportProperties(new ReportServerTracer(), SampleDatabase.Arguments("reportgroupid 1 reportid benemptr benefits 'A','M' departments 1 pagebreak " + TaxYear)))
            {
                List<BenefitsDataRow> rows = Rows<BenefitsDataRow>(rp);

                // Brown is in department 2 and the old laptop is dated before the range.
                Assert.Equal(new[] { "Laptop", "Health cover", "Phone" }, rows.Select(r => r.TransactionDescription));
                // The asserted sequences are in row order, so a change to the query's ordering
                // fails these checks even when the same rows come back.
                Assert.Equal(new[] { 125m, 200m, 60.5m }, rows.Select(r => r.Cash));
                Assert.Equal(new[] { "Smith, John", "Smith, John", "Jones, Mary" }, rows.Select(r => r.FullName));
                Assert.Equal("Assets transferred", rows[0].Description);
                Assert.Equal("Benefits by Employee and Transaction", rp.ReportTitle);
                // A bare "pagebreak" gives the parameter "True".
                // PaymentTypeKeepsRowsOfTheTaxableCode omits it and expects "False".
                Assert.Equal("True", Parameter(rp, "PageBreak"));
                // The report id "benemptr" becomes the manifest name
                // EvveVex.BenefitsReports.benemptr.rdlc.
                Assert.Equal("EvveVex.BenefitsReports.benemptr.rdlc", rp.FullReportName);
            }
        }

        [Fact]
        public void TaxReturnReadsEveryRow()
        {
            using (BenefitsReportProperties rp = new BenefitsReportProperties(new ReportServerTracer(), SampleDatabase.Arguments("reportgroupid 1 reportid emptax customvar 2024")))
            {
                List<BenefitsTaxReturnDataRow> rows = Rows<BenefitsTaxReturnDataRow>(rp);

                // Each NameId is the full name with a number appended directly, with no separator.
                Assert.Equal(new[] { "Smith, John1", "Jones, Mary2" }, rows.Select(r => r.NameId));
                Assert.Equal(new[] { 125m, 60.5m }, rows.Select(r => r.Amount));
                // The customvar value 2024 is appended to the title.
                Assert.Equal("Employee by Benefit for Tax Return 2024", rp.ReportTitle);
            }
        }

        [Fact]
        public void ExpensesAddNotionalForOneEmployeeOnBenefitsDefinition()
        {
            using (ExpensesReportProperties rp = new ExpensesReportProperties(new ReportServerTracer(), SampleDatabase.Arguments("reportgroupid 2 reportid empexp benefits 'N' departments 1,2 employeeno 1")))
            {
                BenefitsDataRow row = Assert.Single(Rows<BenefitsDataRow>(rp));

                Assert.Equal("Train fares", row.TransactionDescription);
                Assert.Equal(50m, row.Cash);
                Assert.Equal("Employee by Expenses", rp.ReportTitle);
                // Report id "empexp" still resolves to the empben definition, not to one named
                // after itself.
                Assert.Equal("EvveVex.BenefitsReports.empben.rdlc", rp.FullReportName);
                // The expenses report sends exactly these three parameters, in this order.
                Assert.Equal(new[] { "CompanyName", "DateRange", "ReportTitle" }, rp.ReportParameters().Select(p => p.Name));
                // With no startdate or enddate given, DateRange reads "All dates".
                Assert.Equal("All dates", Parameter(rp, "DateRange"));
            }
        }

        [Theory]
        [InlineData("nic", false)]
        [InlineData("nice", true)]
        public void NicAtRateWithVanCapNotification(string report, bool onAllTheEmployeesRows)
        {
            using (NICReportProperties rp = new NICReportProperties(new ReportServerTracer(), SampleDatabase.Arguments("reportgroupid 3 reportid " + report + " nicrate 13.8 vanlowerlimit 3960 vanupperlimit 4717 " + TaxYear)))
            {
                // Keying the rows by TransactionId makes the checks below independent of row
                // order.
                Dictionary<int, NICDataRow> rows = Rows<NICDataRow>(rp).ToDictionary(r => r.TransactionId);

                // The car on the P9D and the travel expenses are not Class 1A types.
                Assert.Equal(new[] { 1, 2, 3, 4, 6, 7, 8 }, rows.Keys.OrderBy(id => id));
                Assert.Equal(13.80m, rows[1].NIC);
                Assert.Equal(6.97m, rows[3].NIC);
                // Smith's vans (without fuel) total 4000, over the lower cap; Jones's van with fuel
                // is over the upper cap.
                Assert.Contains("cap of £3,960.00", rows[6].Notification);
                // The capped figure is the lower van limit times the rate: 3960 × 13.8% = 546.48.
                Assert.Contains("NIC to £546.48", rows[7].Notification);
                Assert.Contains("cap of £4,717.00", rows[8].Notification);
                // Only the "nice" report puts a notification on row 1. Row 4 carries none under
                // either report.
                Assert.Equal(onAllTheEmployeesRows, rows[1].Notification != null);
                Assert.Null(rows[4].Notification);
                // The years come from the startdate and enddate of TaxYear.
                Assert.Equal("Class 1A NIC for 2024/2025", rp.ReportTitle);
            }
        }

        [Fact]
        public void CostsNegateReimbursementsAndNameEmployees()
        {
            using (CostReportProperties rp = new CostReportProperties(new ReportServerTracer(), SampleDatabase.Arguments("reportgroupid 4 reportid costs benefits C departments 1,2 " + TaxYear)))
            {
                List<CostsDataRow> rows = Rows<CostsDataRow>(rp);

                // The reimbursement row comes back negated, as −50, and the two other rows stay
                // positive.
                Assert.Equal(new[] { 60m, -50m, 120m }, rows.Select(r => r.Amount));
                Assert.Equal(new[] { "Smith, John1", "Smith, John1", "Brown, Peter3" }, rows.Select(r => r.NameId));
                Assert.True(rows[1].Reinbursement);
                Assert.Equal("Cost Incurred against Cars", rp.ReportTitle);
            }
        }

        [Fact]
        public void PaymentTypeKeepsRowsOfTheTaxableCode()
        {
            using (PaymentTypeProperties rp = new PaymentTypeProperties(new ReportServerTracer(), SampleDatabase.Arguments("reportgroupid 5 reportid paymenttype customvar T benefits 'A','M','N' departments 1,2 " + TaxYear)))
            {
                List<BenefitsDataRow> rows = Rows<BenefitsDataRow>(rp);

                // With customvar T, only transactions 1 and 2 are kept, and the title reads
                // "Taxable".
                Assert.Equal(new[] { 1, 2 }, rows.Select(r => r.TransactionId));
                Assert.Equal("Taxable", rp.ReportTitle);
                Assert.Equal("False", Parameter(rp, "PageBreak"));
            }
        }

        /// <summary>
        /// A data source whose items are not T fails the cast with InvalidCastException rather than
        /// an assertion.
        /// </summary>
        private static List<T> Rows<T>(ReportPropertiesBase rp)
        {
            Assert.True(rp.ValidateProperties());
            return ((IEnumerable<T>)rp.ReportDataSource().Value).ToList();
        }

        private static string Parameter(ReportPropertiesBase rp, string name)
        {
            // Only the first value is read. Single throws when the name is absent or appears
            // twice.
            return rp.ReportParameters().Single(p => p.Name == name).Values[0];
        }
    }
}
