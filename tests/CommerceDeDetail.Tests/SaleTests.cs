/*
 * Checks recording sales and what they leave behind: lines with their unit cost, payment rows,
 * stock and movements, receipts, parked carts, customer search and saved category preferences.
 * Draft builds the ticket the other test classes reuse: customer 0700, 2 × R1 at 5000 and 1 × R1-M
 * at 5500 (subtotal 15500), a fixed 500 discount with its percent and reason, total 15000, paid by
 * whatever payments are passed. Stock must run first on the same store so that R1 and R1-M exist
 * with 10 and 4 units.
 */
using CommerceDeDetail.Models;
using CommerceDeDetail.Services;

namespace CommerceDeDetail.Tests;

public class SaleTests
{
    /// <summary>
    /// 3.23 is 500 / 15500 expressed as a percent and rounded to two places.
    /// </summary>
    internal static SaleDraft Draft(params SalePayment[] payments) => new(
        "awa", "0700",
        [
            new CartItem { ProductSku = "R1", Name = "Robe", UnitPrice = 5000, Quantity = 2 },
            new CartItem { ProductSku = "R1", VariantSku = "R1-M", Name = "Robe (M)", UnitPrice = 5500, Quantity = 1 },
        ],
        500, 3.23m, "fidèle", payments);

    internal static void Stock(StoreDataService store)
    {
        store.SaveProduct(ProductTests.Robe());
        // The variant keeps its own stock, separate from the product's 10 units.
        store.AddVariant(new ProductVariant { ProductSku = "R1", Size = "M", Sku = "R1-M", Stock = 4, PriceAdjustment = 500 });
    }

    [Fact]
    public void SaleIsRecordedWithLinesPaymentsStockAndMovements()
    {
        using var folder = new TestFolder();
        var store = folder.Store;
        Stock(store);

        // Cash of 20000 is stored as 15000, the ticket total, so the change is not kept as a
        // payment.
        var first = store.RecordSale(Draft(new SalePayment("Espèces", 20000)));
        var second = store.RecordSale(Draft(new SalePayment("Carte", 15000, "TPE-77")));

        Assert.Equal(15000m, first.Total);
        // Later sales get receipt numbers that sort after earlier ones.
        Assert.True(string.CompareOrdinal(first.ReceiptNumber, second.ReceiptNumber) < 0);
        var items = store.LoadSaleItems(first.ReceiptNumber);
        // Each line stores the product's purchase price of 3000 as its unit cost, the variant line
        // included.
        Assert.Equal([(2, 5000m, 3000m), (1, 5500m, 3000m)], items.Select(i => (i.Quantity, i.UnitPrice, i.UnitCost)));
        Assert.Equal(new SalePayment("Espèces", 15000), Assert.Single(store.LoadSalePayments(first.ReceiptNumber)));
        Assert.Equal(new SalePayment("Carte", 15000, "TPE-77"), Assert.Single(store.LoadSalePayments(second.ReceiptNumber)));
        // After two sales, R1 is 10 − 2 × 2 = 6 and R1-M is 4 − 2 × 1 = 2: a variant line takes
        // stock from the variant only. Each line writes one Vente movement.
        Assert.Equal(6, store.LoadProducts(false)[0].Stock);
        Assert.Equal(2, store.LoadVariants("R1")[0].Stock);
        Assert.Equal(4, store.LoadStockMovements().Count(m => m.MovementType == "Vente"));
        Assert.Equal(("0700", false), (store.LoadSale(first.ReceiptNumber)?.CustomerPhone, store.LoadSale(first.ReceiptNumber)!.IsCancelled));
    }

    [Fact]
    public void MixedPaymentKeepsOneRowPerMethodAndRefusesTooLittleOrChangeOnCard()
    {
        using var folder = new TestFolder();
        Stock(folder.Store);

        // 16000 is paid for a 15000 total. The extra 1000 comes off the cash row (6000 → 5000),
        // and the Avoir of 0 writes no row.
        var sale = folder.Store.RecordSale(Draft(new SalePayment("Espèces", 6000), new("Carte", 5000, "TPE-1"), new("Mobile Money", 5000, "MM-9"), new("Avoir", 0)));

        Assert.Equal("Mixte", sale.PaymentMethod);
        Assert.Equal([("Espèces", 5000m), ("Carte", 5000m), ("Mobile Money", 5000m)], folder.Store.LoadSalePayments(sale.ReceiptNumber).Select(p => (p.Method, p.Amount)));
        // Paying too little in total throws, and so does paying 17000 with only 1000 in cash,
        // where the change would have to come off the card.
        Assert.Throws<InvalidOperationException>(() => folder.Store.RecordSale(Draft(new SalePayment("Espèces", 10000), new("Carte", 4000))));
        Assert.Throws<InvalidOperationException>(() => folder.Store.RecordSale(Draft(new SalePayment("Espèces", 1000), new("Carte", 16000))));
    }

    [Fact]
    public void ReceiptTextHoldsCompanyLinesDiscountPaymentsAndChange()
    {
        using var folder = new TestFolder();
        Stock(folder.Store);
        var sale = folder.Store.RecordSale(Draft(new SalePayment("Espèces", 20000)));
        var receipts = new ReceiptService(folder.File("Receipts"));

        // The last argument, 5000, comes out as the change line, since the stored cash payment
        // holds only 15000.
        var text = receipts.BuildReceipt(sale, folder.Store.LoadSaleItems(sale.ReceiptNumber), folder.Store.LoadSalePayments(sale.ReceiptNumber),
            new CompanyProfile { Name = "Boutique Awa", TaxIdentificationNumber = "NIF-1" }, new BillingDetails { TaxIdentificationNumber = "NIF-2" }, 5000);
        var path = receipts.Save(sale, text);

        // The billing details' tax number replaces the company's on the receipt.
        foreach (var part in new[] { "Boutique Awa", "NIF : NIF-2", sale.ReceiptNumber, "2 x 5000 = 10000", "Remise : -500", "TOTAL : 15000", "Espèces : 15000", "Monnaie rendue : 5000" })
            Assert.Contains(part, text);
        Assert.DoesNotContain("NIF-1", text);
        // Save writes the same text to a file and returns its path.
        Assert.Equal(text, File.ReadAllText(path));
    }

    [Fact]
    public void ParkedCartIsSavedLoadedAndDeleted()
    {
        using var folder = new TestFolder();
        // Draft() is called with no payments here; only its lines are used.
        var cart = CartCalculator.BuildSuspendedCart(Draft().Items.ToList(), "0700", "10", "fidèle", DateTime.Now);

        var id = folder.Store.SaveSuspendedCart(cart, "awa");
        var loaded = Assert.Single(folder.Store.LoadSuspendedCarts());

        Assert.Equal((id, "0700", 10m, "awa"), (loaded.Id, loaded.CustomerPhone, loaded.DiscountPercent, loaded.Cashier));
        // A line without a variant comes back with an empty VariantSku, not null.
        Assert.Equal([("R1", "", 2), ("R1", "R1-M", 1)], loaded.Items.Select(i => (i.ProductSku, i.VariantSku, i.Quantity)));
        folder.Store.DeleteSuspendedCart(id);
        Assert.Empty(folder.Store.LoadSuspendedCarts());
    }

    [Fact]
    public void CustomersAreFoundByPhoneOrName()
    {
        using var folder = new TestFolder();
        folder.Store.AddCustomer(new Customer { FullName = "Fatou Diallo", Phone = "0701020304", Segment = "Standard" });
        folder.Store.AddCustomer(new Customer { FullName = "Moussa Kone", Phone = "0505", Segment = "VIP" });

        // A phone query matches any part of the number and a name query ignores case; a blank
        // query returns nothing.
        Assert.Equal("Fatou Diallo", Assert.Single(folder.Store.FindCustomers("0102")).FullName);
        Assert.Equal("0505", Assert.Single(folder.Store.FindCustomers("kone")).Phone);
        Assert.Empty(folder.Store.FindCustomers(" "));
    }

    [Fact]
    public void CategoryPreferencesAreNullBeforeAnySaveThenWhatWasSaved()
    {
        using var folder = new TestFolder();
        var preferences = new CaisseCategoryPreferencesService(folder.Path);
        // Load returns null before any save, which tells "never saved" apart from an empty
        // selection.
        Assert.Null(preferences.Load());

        preferences.Save(["Robes", "Jupes"]);
        // Categories compare without regard to case.
        Assert.True(preferences.Load()!.SetEquals(["robes", "JUPES"]));
        preferences.Save([]);
        Assert.Empty(preferences.Load()!);
    }
}
