/*
 * Back-office checks on a fresh store per test: each builds data through StoreDataService calls
 * (products, customers, suppliers, purchases, sales, returns, cancellations) and reads it back
 * through the report, supplier, purchase and stock-movement loaders. SaleTests.Stock seeds product
 * R1 with 10 units at cost 3000 and price 5000, plus variant R1-M with 4 units. SaleTests.Draft
 * builds the same 15000 ticket each time. The profit test also calls the static BuildProfitReport
 * directly to check grouping by day, week and month with no database.
 */
using CommerceDeDetail.Models;

namespace CommerceDeDetail.Tests;

public class BackOfficeTests
{
    [Fact]
    public void ReportSummaryCountsTodaysSalesStockAndRecords()
    {
        using var folder = new TestFolder();
        var store = folder.Store;
        SaleTests.Stock(store);
        store.SaveProduct(new Product { Sku = "B1", Name = "Bonnet", Stock = 1, Threshold = 3, PurchasePrice = 100, UnitPrice = 300 });
        store.AddCustomer(new Customer { FullName = "Fatou", Phone = "0700", Segment = "Standard" });
        store.SaveSupplier(null, new Supplier { Name = "Textiles SA" });
        store.SavePurchase(new Purchase { Reference = "A1", SupplierName = "Textiles SA", Status = "Commandée", Details = "B1;2;100" });
        store.RecordSale(SaleTests.Draft(new SalePayment("Espèces", 15000)));
        // The second ticket is cancelled at once, so the figures below count only the first sale,
        // and its two units go back to stock.
        var cancelled = store.RecordSale(SaleTests.Draft(new SalePayment("Espèces", 15000)));
        store.CancelTicket(cancelled.ReceiptNumber, "awa");

        var summary = store.LoadReportSummary();

        // B1 is the only product below its threshold (1 against 3). R1 ends at 8 because the
        // cancellation put back the two units it took.
        Assert.Equal((15000m, 1, 1), (summary.TodaySalesAmount, summary.TransactionsToday, summary.LowStockCount));
        // Worked value: 8 R1 at cost 3000 plus 1 B1 at 100 gives 24100, and at sale price 8 × 5000
        // + 300 gives 40300. The variant's stock appears in neither sum.
        Assert.Equal((8 * 3000m + 100, 8 * 5000m + 300), (summary.InventoryValue, summary.InventorySaleValue));
        // The purchase is still at status Commandée, so it counts as pending and has not changed
        // B1's stock.
        Assert.Equal((2, 1, 1, 1, 1), (summary.ProductsCount, summary.CustomersCount, summary.SuppliersCount, summary.PurchasesCount, summary.PendingPurchasesCount));
        // Six movements: two lines for each of the two sales, plus two from the cancellation.
        Assert.Equal(6, summary.StockMovementsCount);
        var top = store.LoadTopProducts();
        // Robe shows quantity 2 and revenue 10000 (2 × 5000, before the ticket discount). The
        // cancelled ticket is left out, and the R1-M line is not added to this entry.
        Assert.Equal(("Robe", 2, 10000m), (top[0].ProductName, top[0].QuantitySold, top[0].Revenue));
    }

    [Fact]
    public void SupplierIsSavedUpdatedAndDeleted()
    {
        using var folder = new TestFolder();
        folder.Store.SaveSupplier(null, new Supplier { Name = "Textiles SA", Phone = "0101" });
        // Passing a name as the first argument updates the supplier saved under that name,
        // renaming it; null adds a new one. The single row afterwards shows no copy is left.
        folder.Store.SaveSupplier("Textiles SA", new Supplier { Name = "Textiles SARL", Phone = "0202", PaymentTerms = "30 jours" });

        var supplier = Assert.Single(folder.Store.LoadSuppliers());
        Assert.Equal(("Textiles SARL", "0202", "30 jours"), (supplier.Name, supplier.Phone, supplier.PaymentTerms));
        folder.Store.DeleteSupplier("Textiles SARL");
        Assert.Empty(folder.Store.LoadSuppliers());
    }

    [Fact]
    public void PurchaseIsSavedReceivedOnceIntoStockAndInvoiced()
    {
        using var folder = new TestFolder();
        var store = folder.Store;
        SaleTests.Stock(store);
        // Details accepts lines split by semicolons or by spaces as sku, quantity and unit cost.
        // The unreadable third line is skipped and does not make the save fail.
        store.SavePurchase(new Purchase { Reference = "A1", SupplierName = "Textiles SA", Status = "Commandée", Details = "R1;5;2800\nR1-M 2 2900\nligne illisible" });

        var saved = Assert.Single(store.LoadPurchases());
        // The total comes from the two readable lines: 5 × 2800 + 2 × 2900 = 19800.
        Assert.Equal(5 * 2800m + 2 * 2900m, saved.TotalAmount);
        store.MarkPurchaseReceived("A1");
        // Receiving adds 5 to R1 (10 → 15) and 2 to variant R1-M (4 → 6), with one Entrée movement
        // per line under the purchase reference.
        Assert.Equal((15, 6), (store.LoadProducts(false)[0].Stock, store.LoadVariants("R1")[0].Stock));
        Assert.Equal(2, store.LoadStockMovements().Count(m => m.MovementType == "Entrée" && m.Reference == "A1"));
        // A purchase can be received only once: the second call throws instead of adding the stock
        // again.
        Assert.Throws<InvalidOperationException>(() => store.MarkPurchaseReceived("A1"));
        store.MarkPurchaseInvoiced("A1");
        Assert.Equal(StoreDataService.PurchaseInvoiced, store.LoadPurchases()[0].Status);
        store.DeletePurchase("A1");
        Assert.Empty(store.LoadPurchases());
    }

    [Fact]
    public void StockMovementAddsTakesOffOrSetsTheStock()
    {
        using var folder = new TestFolder();
        var store = folder.Store;
        SaleTests.Stock(store);

        // The code may be a SKU, a barcode (377R1) or a variant SKU. Entrée adds and Sortie
        // removes, so R1 goes 10 → 15 → 12.
        store.RecordStockMovement("R1", "Entrée", 5, "livraison");
        store.RecordStockMovement("377R1", "Sortie", 3, "casse");
        // Ajustement sets the stock instead of adding to it: R1-M goes from 4 to 9, and the
        // movement is logged with quantity 5, the difference.
        store.RecordStockMovement("R1-M", "Ajustement", 9, "inventaire");

        Assert.Equal((12, 9), (store.LoadProducts(false)[0].Stock, store.LoadVariants("R1")[0].Stock));
        Assert.Equal([("Ajustement", 5), ("Entrée", 5), ("Sortie", 3)], store.LoadStockMovements().Select(m => (m.MovementType, m.Quantity)).OrderBy(m => m.MovementType, StringComparer.Ordinal));
        // An unknown movement type or an unknown product code throws.
        Assert.Throws<InvalidOperationException>(() => store.RecordStockMovement("R1", "Vol", 1, ""));
        Assert.Throws<InvalidOperationException>(() => store.RecordStockMovement("inconnu", "Entrée", 1, ""));
    }

    [Fact]
    public void ProfitReportTotalsGroupsAndCountsLinesWithoutCost()
    {
        using var folder = new TestFolder();
        var store = folder.Store;
        SaleTests.Stock(store);
        // Product X has no purchase price, so its sale line has no cost and is counted in
        // MissingCostLines.
        store.SaveProduct(new Product { Sku = "X", Name = "Sans coût", UnitPrice = 1000, Stock = 5 });
        var sale = store.RecordSale(SaleTests.Draft(new SalePayment("Espèces", 15000)));
        store.ReturnSale(sale.ReceiptNumber, "R1", 1, false, "", "awa");
        store.RecordSale(new SaleDraft("awa", null, [new CartItem { ProductSku = "X", Name = "Sans coût", UnitPrice = 1000, Quantity = 1 }], 0, 0, "", [new("Espèces", 1000)]));
        var cancelled = store.RecordSale(SaleTests.Draft(new SalePayment("Espèces", 15000)));
        store.CancelTicket(cancelled.ReceiptNumber, "awa");

        var total = store.LoadProfitReport(DateTime.Today, DateTime.Today, "Jour").Total;

        // Worked totals: gross 15500 + 1000 = 16500, then the 500 discount and the 4839 refund.
        // Cost is 3 × 3000 for the first ticket less 3000 for the returned unit, giving 6000; X
        // adds nothing and the cancelled ticket counts nowhere.
        Assert.Equal((2, 16500m, 500m, 4839m, 6000m, 1), (total.SalesCount, total.GrossSales, total.Discounts, total.Returns, total.CostOfGoods, total.MissingCostLines));
        // Net revenue is 16500 − 500 − 4839 = 11161, and profit is 11161 − 6000 = 5161.
        Assert.Equal((11161m, 5161m), (total.NetRevenue, total.Profit));

        var entries = new[]
        {
            new ProfitEntry(new DateTime(2026, 12, 7, 10, 0, 0), 100, 0, 0, 40, 1, 0),
            new ProfitEntry(new DateTime(2026, 12, 13, 18, 0, 0), 200, 10, 0, 80, 1, 0),
            new ProfitEntry(new DateTime(2026, 12, 14, 9, 0, 0), 300, 0, 0, 100, 1, 0),
        };
        // 7 December 2026 is a Monday and the 13th a Sunday, so the first two entries share one
        // week labelled by its Monday, and the 14th starts the next week. Gross is summed per
        // period, 100 + 200 = 300, with the discount left out.
        Assert.Equal([("Semaine du 07/12/2026", 300m), ("Semaine du 14/12/2026", 300m)], StoreDataService.BuildProfitReport(entries, "Semaine").Periods.Select(p => (p.Label, p.GrossSales)));
        // By day each entry is its own period; by month all three fall into one period, with 100 +
        // 200 + 300 = 600.
        Assert.Equal(3, StoreDataService.BuildProfitReport(entries, "Jour").Periods.Count);
        Assert.Equal(600m, Assert.Single(StoreDataService.BuildProfitReport(entries, "Mois").Periods).GrossSales);
    }
}
