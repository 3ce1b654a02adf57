/*
 * Carries one row of the tax-return benefits report. BenefitsReportProperties fills it from the
 * EmployeeTaxReturn table, reading every column as text except Amount, where null becomes zero.
 */
namespace EvveVex
{
    /// <summary>
    /// Represents data row for the tax return benefits report
    /// </summary>
    public class BenefitsTaxReturnDataRow
    {
        public string NameId
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string WorksNumber
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public string BoxNumber
        {
            get;
            set;
        }

        public decimal Amount
        {
            get;
            set;
        }       
    }
}
