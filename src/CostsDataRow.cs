/*
 * Carries one cost transaction for the cost report. CostReportProperties fills one per query row,
 * builds NameId from the name and employee number, and sets Amount with its sign already flipped
 * for reimbursements.
 */
using System;

namespace EvveVex
{
    /// <summary>
    /// Represents data row for cost reports
    /// </summary>
    public class CostsDataRow
    {
        public string FullName
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the name followed directly by the employee number, e.g. "Surname, Forenames42".
        /// </summary>
        public string NameId
        {
            get;
            set;
        }

        public string ExpenseDescription
        {
            get;
            set;
        }

        public decimal Amount
        {
            get;
            set;
        }       

        public string TransactionType
        {
            get;
            set;
        }

        public DateTime TransactionDate
        {
            get;
            set;
        }

        public string CategoryType
        {
            get;
            set;
        }

        public string CategoryDescription
        {
            get;
            set;
        }

        public bool Reinbursement
        {
            get;
            set;
        }

        /// <summary>
        /// Filled from the cost transaction ID column.
        /// </summary>
        public int WorkSheetId
        {
            get;
            set;
        }

        public string CategoryTransDescription
        {
            get;
            set;
        }
    }
}
