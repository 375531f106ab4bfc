using System;
using System.Collections.Generic;
using SdlUtils;
using TorteBex;
using TorteBex.Month_End;
using Xunit;

namespace Lordalia.Tests.Reports2
{
    [Collection("Program")]
    public class MonthEndTests
    {
        [Fact]
        public void CashflowSummaryTotalsPaymentsDepositsAndRefunds()
        {
            Db.Execute("INSERT INTO SdlMonthEnds (MonthEndID, MonthEndDate, OpenBalance) VALUES (9101, '2031-01-31', 0)");
            Db.Execute("INSERT INTO SdlExpenseTypes (ExpenseTypeID, Name, Description, IsActive, ShowRefund) VALUES (9101, 'Refund', 'Refund', 1, 1)");
            Db.Execute("INSERT INTO SdTransactions (TransactionID, MonthEndID, PaymentTypeID, Amount, DateEffective) VALUES (910101, 9101, 1, 500, '2031-01-10')");
            Db.Execute("INSERT INTO SdTransactions (TransactionID, MonthEndID, PaymentTypeID, ReservationID, Amount, DateEffective) VALUES (910102, 9101, 1, 7, 200, '2031-02-15')");
            Db.Execute("INSERT INTO SdTransactions (TransactionID, MonthEndID, ExpenseTypeID, Amount, DateEffective) VALUES (910103, 9101, 9101, -50, '2031-01-12')");

            List<string[]> lSheet = Sheet.Rows(new MonthEndCashflowSummary().GetMonthEndCashflowSummaryReport(9101));

            Assert.Equal(700m, Sheet.Number(lSheet, "Total payments received", 1));
            Assert.Equal(200m, Sheet.Number(lSheet, "Future dated deposits received", 1));
            Assert.Equal(-50m, Sheet.Number(lSheet, "Refunds paid", 1));
            Assert.Equal(650m, Sheet.Number(lSheet, "Total as reflected in the bank", 1));
        }
    }
}
