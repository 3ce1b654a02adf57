/*
 * Carries one transaction row for the benefits and expenses reports. The row readers fill one per
 * query row from a joined transaction, expense and employee query, and the list becomes the
 * report's data source.
 */
using System;

namespace EvveVex
{
    /// <summary>
    /// Represents data row for benefits reports
    /// </summary>
    public class BenefitsDataRow
    {
        public int EmployeeId
        {
            get;
            set;
        }

        public string FullName
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the transaction amount column plus the notional column, each null read as zero,
        /// e.g. 10.50 and null give 10.50.
        /// </summary>
        public decimal Cash
        {
            get;
            set;
        }

        public DateTime TransactionDate
        {
            get;
            set;
        }

        public string TransactionDescription
        {
            get;
            set;
        }

        public string WorkNumber
        {
            get;
            set;
        }

        public string TransactionType
        {
            get;
            set;
        }

        public Decimal Notional
        {
            get;
            set;
        }

        public int TransactionId
        {
            get;
            set;
        }
    }
}
