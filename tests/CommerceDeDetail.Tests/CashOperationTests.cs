using CommerceDeDetail.Models;

namespace CommerceDeDetail.Tests;

public class CashOperationTests
{
    [Fact]
    public void ClosedSessionExpectsFloatPlusCashSalesAndDepositsLessWithdrawals()
    {
        using var folder = new TestFolder();
        var store = folder.Store;
        SaleTests.Stock(store);
        store.OpenCashSession("awa", 10000);
        // Only one session can be open at a time, so a second open throws.
        Assert.Throws<InvalidOperationException>(() => store.OpenCashSession("awa", 1));
        store.AddCashMovement(StoreDataService.DepositMovement, 2000, "monnaie", "awa");
        store.AddCashMovement(StoreDataService.WithdrawalMovement, 500, "achat café", "awa");
        store.RecordSale(SaleTests.Draft(new SalePayment("Espèces", 20000)));
        store.RecordSale(SaleTests.Draft(new SalePayment("Carte", 15000)));

        // Expected cash: float 10000 + deposit 2000 − withdrawal 500 + 15000 from the cash sale,
        // where the 20000 handed over is kept as 15000. The card sale adds nothing. Counting 26000
        // leaves a difference of −500.
        var closed = store.CloseCashSession(26000);

        Assert.Equal((26500m, -500m), (closed.ExpectedAmount, closed.Difference));
        Assert.Null(store.LoadOpenCashSession());
        // Closing again with no open session throws.
        Assert.Throws<InvalidOperationException>(() => store.CloseCashSession(0));
    }

    [Fact]
    public void ReturnsRefundCashOrStoreCreditAndRefuseMoreThanRemains()
    {
        using var folder = new TestFolder();
        var store = folder.Store;
        SaleTests.Stock(store);
        store.OpenCashSession("awa", 0);
        var sale = store.RecordSale(SaleTests.Draft(new SalePayment("Espèces", 15000)));

        // Refund for one R1: 5000 × 15000 / 15500 = 4838.7, rounded to 4839 and paid in cash, so
        // no credit is created.
        var (cash, noCredit) = store.ReturnSale(sale.ReceiptNumber, "R1", 1, false, "taille", "awa");
        // Variant SKUs match without regard to case. One R1-M refunds 5500 × 15000 / 15500 =
        // 5322.6, rounded to 5323, issued as a store credit whose starting balance is that full
        // amount and which refers back to the return.
        var (asCredit, credit) = store.ReturnSale(sale.ReceiptNumber, "r1-m", 1, true, "couleur", "awa");

        Assert.Null(noCredit);
        Assert.Equal((4839m, "Espèces"), (cash.Amount, cash.Type));
        Assert.Equal((5323m, 5323m, asCredit.ReturnNumber), (credit!.OriginalAmount, store.LoadStoreCredit(credit.Code)!.Balance, credit.SourceReturnNumber));
        // Each return puts its unit back on the stock it came from, R1 8 → 9 and R1-M 3 → 4, with
        // one Retour movement each.
        Assert.Equal(9, store.LoadProducts(false)[0].Stock);
        Assert.Equal(4, store.LoadVariants("R1")[0].Stock);
        Assert.Equal(2, store.LoadSalesReturns().Count);
        Assert.Equal(2, store.LoadStockMovements().Count(m => m.MovementType == "Retour"));
        // Only the cash refund leaves the drawer: 0 + 15000 − 4839 = 10161. The credit return does
        // not count.
        Assert.Equal(10161m, store.CloseCashSession(10000).ExpectedAmount);
        // One of the two R1 sold is left to return and no R1-M, so asking for more throws.
        Assert.Throws<InvalidOperationException>(() => store.ReturnSale(sale.ReceiptNumber, "R1", 2, false, "", "awa"));
        Assert.Throws<InvalidOperationException>(() => store.ReturnSale(sale.ReceiptNumber, "R1-M", 1, false, "", "awa"));
        // The last R1 refunds 4838, one less than the first. The two refunds therefore add up to
        // 9677, which is 10000 × 15000 / 15500 rounded once.
        Assert.Equal(4838m, store.ReturnSale(sale.ReceiptNumber, "R1", 1, false, "", "awa").Return.Amount);
    }

    [Fact]
    public void StoreCreditPaymentLowersItsBalanceRefusesUnknownCodesOrTooLittleAndCancelGivesItBack()
    {
        using var folder = new TestFolder();
        var store = folder.Store;
        SaleTests.Stock(store);
        var first = store.RecordSale(SaleTests.Draft(new SalePayment("Espèces", 15000)));
        // Returning both R1 as credit creates a credit of 9677.
        var credit = store.ReturnSale(first.ReceiptNumber, "R1", 2, true, "", "awa").Credit!;

        // Paying 6000 with the credit code leaves 9677 − 6000 = 3677.
        var paid = store.RecordSale(SaleTests.Draft(new("Avoir", 6000, credit.Code), new("Espèces", 9000)));
        Assert.Equal(3677m, store.LoadStoreCredit(credit.Code)!.Balance);

        // An unknown code, or a code whose balance is below the amount asked, makes the whole sale
        // throw, and the balance stays untouched.
        Assert.Throws<InvalidOperationException>(() => store.RecordSale(SaleTests.Draft(new SalePayment("Avoir", 15000, "AV-INCONNU"))));
        Assert.Throws<InvalidOperationException>(() => store.RecordSale(SaleTests.Draft(new SalePayment("Avoir", 15000, credit.Code))));
        Assert.Equal(3677m, store.LoadStoreCredit(credit.Code)!.Balance);
        // Cancelling pays back 9000 in cash and 6000 to the credit, whose balance returns to 9677.
        // The credit part is reported in ExternalRefundAmount.
        var cancellation = store.CancelTicket(paid.ReceiptNumber, "gérant");
        Assert.Equal((9000m, 6000m, 9677m), (cancellation.CashRefundAmount, cancellation.ExternalRefundAmount, store.LoadStoreCredit(credit.Code)!.Balance));
    }

    [Fact]
    public void CancelledTicketIsRestockedAndItsRefundSplit()
    {
        using var folder = new TestFolder();
        var store = folder.Store;
        SaleTests.Stock(store);
        var sale = store.RecordSale(SaleTests.Draft(new SalePayment("Espèces", 5000), new("Carte", 10000)));
        // The returned R1 (4839, taken as credit) is deducted from what the cancellation refunds.
        store.ReturnSale(sale.ReceiptNumber, "R1", 1, true, "", "awa");

        var cancellation = store.CancelTicket(sale.ReceiptNumber, "gérant");

        // Worked split: 15000 − 4839 = 10161 still to refund. The 5000 paid in cash comes back as
        // cash and the other 5161 is external. Only the two units not yet returned are restocked.
        Assert.Equal((10161m, 5000m, 5161m, 2), (cancellation.TotalAmount, cancellation.CashRefundAmount, cancellation.ExternalRefundAmount, cancellation.RestockedItemsCount));
        Assert.True(store.LoadSale(sale.ReceiptNumber)!.IsCancelled);
        // Stock is back where it started: R1 8 + 1 returned + 1 cancelled = 10, and R1-M 3 + 1 =
        // 4.
        Assert.Equal((10, 4), (store.LoadProducts(false)[0].Stock, store.LoadVariants("R1")[0].Stock));
        // A ticket cannot be cancelled twice. The cancellation is logged under the user who made
        // it, with the receipt number in the details.
        Assert.Throws<InvalidOperationException>(() => store.CancelTicket(sale.ReceiptNumber, "gérant"));
        Assert.Contains(store.LoadAuditLogs(), a => a.Action == "Annulation de ticket" && a.Username == "gérant" && a.Details.Contains(sale.ReceiptNumber));
    }

    [Fact]
    public void TicketIsReopenedForEditWithItsCustomerDiscountAndLinesLessReturns()
    {
        using var folder = new TestFolder();
        var store = folder.Store;
        SaleTests.Stock(store);
        var sale = store.RecordSale(SaleTests.Draft(new SalePayment("Espèces", 15000)));

        store.ReturnSale(sale.ReceiptNumber, "R1", 1, false, "", "awa");
        store.ReturnSale(sale.ReceiptNumber, "R1-M", 1, false, "", "awa");
        // The edit data keeps the customer and the three discount fields of the original draft.
        var data = store.LoadSaleEditData(sale.ReceiptNumber);

        Assert.Equal((sale.ReceiptNumber, "0700", 500m, 3.23m, "fidèle"), (data.ReceiptNumber, data.CustomerPhone, data.DiscountAmount, data.DiscountPercent, data.DiscountReason));
        // Only quantities not yet returned come back: one R1 of the two, and no R1-M line at all.
        // An empty VariantSku marks a line without a variant.
        var (item, quantity) = Assert.Single(store.LoadUnreturnedSaleItems(sale.ReceiptNumber));
        Assert.Equal(("R1", "", 1), (item.Sku, item.VariantSku, quantity));
        store.CancelTicket(sale.ReceiptNumber, "awa");
        // A cancelled ticket can no longer be opened for editing.
        Assert.Throws<InvalidOperationException>(() => store.LoadSaleEditData(sale.ReceiptNumber));
    }
}
