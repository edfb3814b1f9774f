/*
 * Back-office reads and writes: the dashboard summary, best sellers, suppliers, purchases and
 * their receipt into stock, manual stock movements and the profit report. A purchase counts as
 * pending until its status is Reçue or Facturée. MarkPurchaseReceived books each parsed line into
 * stock through ChangeStock inside one transaction, and manual movements go through the same
 * ChangeStock path. LoadProfitReport builds one entry per sale in SQL, then BuildProfitReport
 * groups and sums those entries in memory.
 */
using System.Globalization;
using CommerceDeDetail.Models;
using Microsoft.Data.Sqlite;

namespace CommerceDeDetail;

public sealed partial class StoreDataService
{
    /// <summary>
    /// These status strings are compared by exact text, both in SQL and in MarkPurchaseReceived.
    /// </summary>
    public const string PurchaseReceived = "Reçue";
    public const string PurchaseInvoiced = "Facturée";
    /// <summary>
    /// These are the exact strings that RecordStockMovement's switch accepts.
    /// </summary>
    public static readonly string[] StockMovementTypes = ["Entrée", "Sortie", "Ajustement"];

    /// <summary>
    /// The query is a single row of scalar subqueries, so [0] always finds a row. Today's sales
    /// compare SoldAt text with today's midnight in the same "s" format, which sorts like the date
    /// itself. COALESCE turns empty sums into 0, and low stock means stock at or below the
    /// product's threshold.
    /// </summary>
    public ReportSummary LoadReportSummary() => Query(
        """
        SELECT
            (SELECT COALESCE(SUM(Total), 0) FROM Sales WHERE IsCancelled = 0 AND SoldAt >= $today),
            (SELECT COUNT(*) FROM Sales WHERE IsCancelled = 0 AND SoldAt >= $today),
            (SELECT COUNT(*) FROM Products WHERE IsArchived = 0 AND Stock <= Threshold),
            (SELECT COALESCE(SUM(Stock * PurchasePrice), 0) FROM Products WHERE IsArchived = 0),
            (SELECT COALESCE(SUM(Stock * UnitPrice), 0) FROM Products WHERE IsArchived = 0),
            (SELECT COUNT(*) FROM Products), (SELECT COUNT(*) FROM Customers), (SELECT COUNT(*) FROM Suppliers),
            (SELECT COUNT(*) FROM Purchases), (SELECT COUNT(*) FROM Purchases WHERE Status NOT IN ($received, $invoiced)),
            (SELECT COUNT(*) FROM StockMovements);
        """,
        r => new ReportSummary
        {
            TodaySalesAmount = r.GetInt64(0), TransactionsToday = r.GetInt32(1), LowStockCount = r.GetInt32(2),
            InventoryValue = r.GetInt64(3), InventorySaleValue = r.GetInt64(4), ProductsCount = r.GetInt32(5),
            CustomersCount = r.GetInt32(6), SuppliersCount = r.GetInt32(7), PurchasesCount = r.GetInt32(8),
            PendingPurchasesCount = r.GetInt32(9), StockMovementsCount = r.GetInt32(10)
        },
        ("$today", DateTime.Today.ToString("s")), ("$received", PurchaseReceived), ("$invoiced", PurchaseInvoiced))[0];

    /// <summary>
    /// Groups by product name, not SKU, over tickets that are not cancelled, without subtracting
    /// returns. Products are ranked by units sold, and ties are broken by revenue.
    /// </summary>
    public IReadOnlyList<TopProduct> LoadTopProducts(int count = 5) => Query(
        """
        SELECT i.ProductName, SUM(i.Quantity), SUM(i.Quantity * i.UnitPrice)
        FROM SaleItems i JOIN Sales s ON s.ReceiptNumber = i.ReceiptNumber
        WHERE s.IsCancelled = 0 GROUP BY i.ProductName ORDER BY 2 DESC, 3 DESC LIMIT $count;
        """,
        r => new TopProduct { ProductName = r.GetString(0), QuantitySold = r.GetInt32(1), Revenue = r.GetInt64(2) },
        ("$count", count));

    /// <summary>
    /// A null originalName inserts a new supplier. Otherwise the row whose Name equals originalName
    /// is updated, which lets the name itself change. $originalName is always bound, as an empty
    /// string when inserting.
    /// </summary>
    public void SaveSupplier(string? originalName, Supplier supplier)
    {
        Execute(
            originalName is null
                ? "INSERT INTO Suppliers (Name, Phone, Contact, Email, Address, PaymentTerms) VALUES ($name, $phone, $contact, $email, $address, $terms);"
                : "UPDATE Suppliers SET Name = $name, Phone = $phone, Contact = $contact, Email = $email, Address = $address, PaymentTerms = $terms WHERE Name = $originalName;",
            ("$name", supplier.Name.Trim()), ("$phone", supplier.Phone), ("$contact", supplier.Contact), ("$email", supplier.Email),
            ("$address", supplier.Address), ("$terms", supplier.PaymentTerms), ("$originalName", originalName ?? string.Empty));
    }

    public void DeleteSupplier(string name) => Execute("DELETE FROM Suppliers WHERE Name = $name;", ("$name", name));

    /// <summary>
    /// Adds the purchase, or updates the one with its reference; its total is the sum of its lines
    /// when it has any.
    /// </summary>
    public void SavePurchase(Purchase purchase)
    {
        // Details is parsed only to derive the total. With lines whose totals are 600 and 50,
        // TotalAmount becomes 650; with no lines, the typed total is kept, cut to whole units by
        // the long cast.
        var lines = PurchaseLine.Parse(purchase.Details);
        // Upsert keyed on Reference, with an unknown supplier name giving SupplierId 0. On
        // conflict every field is replaced except PurchasedAt, which keeps its first saved value.
        Execute(
            """
            INSERT INTO Purchases (Reference, SupplierId, SupplierName, PurchasedAt, TotalAmount, Status, Details)
            VALUES ($reference, COALESCE((SELECT Id FROM Suppliers WHERE Name = $supplier), 0), $supplier, $purchasedAt, $total, $status, $details)
            ON CONFLICT(Reference) DO UPDATE SET SupplierId = excluded.SupplierId, SupplierName = excluded.SupplierName,
                TotalAmount = excluded.TotalAmount, Status = excluded.Status, Details = excluded.Details;
            """,
            ("$reference", purchase.Reference.Trim()), ("$supplier", purchase.SupplierName.Trim()), ("$purchasedAt", purchase.PurchasedAt.ToString("s")),
            ("$total", (long)(lines.Count > 0 ? lines.Sum(l => l.Total) : purchase.TotalAmount)), ("$status", purchase.Status ?? string.Empty),
            ("$details", purchase.Details ?? string.Empty));
    }

    /// <summary>
    /// An unknown reference yields an empty string rather than null.
    /// </summary>
    public string LoadPurchaseDetails(string reference) =>
        Query("SELECT Details FROM Purchases WHERE Reference = $reference;", r => r.GetString(0), ("$reference", reference)).FirstOrDefault() ?? string.Empty;

    /// <summary>
    /// Adds each line's quantity to its product's (or variant's) stock, with a movement, once.
    /// </summary>
    public void MarkPurchaseReceived(string reference)
    {
        var status = Query("SELECT Status FROM Purchases WHERE Reference = $reference;", r => r.GetString(0), ("$reference", reference)).FirstOrDefault()
            ?? throw new InvalidOperationException("Achat introuvable.");
        // Receiving a purchase twice would add its stock twice, so both later statuses are refused
        // before any connection opens.
        if (status is PurchaseReceived or PurchaseInvoiced) throw new InvalidOperationException("Cet achat a déjà été reçu.");
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using var transaction = connection.BeginTransaction();
        // Lines are re-parsed from the stored Details, not from the caller's copy. An unknown code
        // throws before Commit, so the transaction is disposed uncommitted and no stock changes.
        foreach (var line in PurchaseLine.Parse(LoadPurchaseDetails(reference)))
        {
            var (product, variant) = FindProductByCode(line.Sku) ?? throw new InvalidOperationException($"Article inconnu : {line.Sku}.");
            ChangeStock(transaction, product.Sku, variant?.Sku ?? string.Empty, line.Quantity, product.Name, "Entrée", reference);
        }

        // The status update shares the transaction, so stock and status change together or not at
        // all.
        Command(transaction, "UPDATE Purchases SET Status = $status WHERE Reference = $reference;", ("$status", PurchaseReceived), ("$reference", reference)).ExecuteNonQuery();
        transaction.Commit();
    }

    public void MarkPurchaseInvoiced(string reference) =>
        Execute("UPDATE Purchases SET Status = $status WHERE Reference = $reference;", ("$status", PurchaseInvoiced), ("$reference", reference));

    public void DeletePurchase(string reference) => Execute("DELETE FROM Purchases WHERE Reference = $reference;", ("$reference", reference));

    /// <summary>
    /// Entrée adds the quantity to the stock, Sortie takes it off, Ajustement sets the stock to it.
    /// </summary>
    public void RecordStockMovement(string code, string type, int quantity, string reference)
    {
        var (product, variant) = FindProductByCode(code) ?? throw new InvalidOperationException($"Article inconnu : {code}.");
        // Takes the variant's stock when the code names a variant, else the product's; only
        // Ajustement uses it. Example: stock 12 with Ajustement 10 gives a delta of -2, while
        // Sortie 10 gives -10.
        var current = variant?.Stock ?? product.Stock;
        var delta = type switch
        {
            "Entrée" => quantity,
            "Sortie" => -quantity,
            "Ajustement" => quantity - current,
            _ => throw new InvalidOperationException("Type de mouvement inconnu : Entrée, Sortie ou Ajustement.")
        };
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using var transaction = connection.BeginTransaction();
        ChangeStock(transaction, product.Sku, variant?.Sku ?? string.Empty, delta, product.Name, type, reference.Trim());
        transaction.Commit();
    }

    /// <summary>
    /// Gross sales, discounts, returns and cost of the sales between the two days (cancelled tickets
    /// left out), grouped by "Jour", "Semaine" or "Mois". Returned goods carry no cost; lines without
    /// a cost are counted in MissingCostLines.
    /// </summary>
    public ProfitReport LoadProfitReport(DateTime from, DateTime to, string grouping)
    {
        // Returns one ProfitEntry per sale in [from's day, the day after to's day), so the last
        // day is included. Cost is unit cost times the quantity kept after returns of the same SKU
        // and variant: 4 sold at cost 30 with 1 returned adds 90. Each entry carries SalesCount 1,
        // so summing entries counts sales.
        var entries = Query(
            """
            SELECT s.SoldAt,
                   (SELECT COALESCE(SUM(i.Quantity * i.UnitPrice), 0) FROM SaleItems i WHERE i.ReceiptNumber = s.ReceiptNumber),
                   s.DiscountAmount,
                   (SELECT COALESCE(SUM(r.Amount), 0) FROM SalesReturns r WHERE r.ReceiptNumber = s.ReceiptNumber),
                   (SELECT COALESCE(SUM(i.UnitCost * (i.Quantity - (SELECT COALESCE(SUM(r.Quantity), 0) FROM SalesReturns r
                        WHERE r.ReceiptNumber = i.ReceiptNumber AND r.Sku = i.Sku AND r.VariantSku = i.VariantSku))), 0)
                    FROM SaleItems i WHERE i.ReceiptNumber = s.ReceiptNumber),
                   (SELECT COUNT(*) FROM SaleItems i WHERE i.ReceiptNumber = s.ReceiptNumber AND i.UnitCost <= 0)
            FROM Sales s WHERE s.IsCancelled = 0 AND s.SoldAt >= $from AND s.SoldAt < $to;
            """,
            r => new ProfitEntry(DateTime.Parse(r.GetString(0)), r.GetInt64(1), r.GetInt64(2), r.GetInt64(3), r.GetInt64(4), 1, r.GetInt32(5)),
            ("$from", from.Date.ToString("s")), ("$to", to.Date.AddDays(1).ToString("s")));
        return BuildProfitReport(entries, grouping);
    }

    /// <summary>
    /// Needs no database; it only groups and sums the entries it is given.
    /// </summary>
    public static ProfitReport BuildProfitReport(IEnumerable<ProfitEntry> entries, string grouping)
    {
        static ProfitPeriodSummary Sum(string label, DateTime start, IEnumerable<ProfitEntry> group) => new()
        {
            Label = label, Start = start, SalesCount = group.Sum(e => e.SalesCount), GrossSales = group.Sum(e => e.GrossSales),
            Discounts = group.Sum(e => e.Discount), Returns = group.Sum(e => e.Returns), CostOfGoods = group.Sum(e => e.Cost),
            MissingCostLines = group.Sum(e => e.MissingCostLines)
        };
        // Weeks start on Monday. Sunday (0) becomes (0+6)%7 = 6 days back and Wednesday (3)
        // becomes 2 days back. Any grouping other than Semaine or Mois falls back to single days.
        DateTime Start(DateTime day) => grouping switch
        {
            "Semaine" => day.Date.AddDays(-(((int)day.DayOfWeek + 6) % 7)),
            "Mois" => new DateTime(day.Year, day.Month, 1),
            _ => day.Date
        };
        var french = CultureInfo.GetCultureInfo("fr-FR");
        var list = entries.ToList();
        // The total starts at the earliest entry's day, or at today when there are no entries.
        // Periods are ordered by start, and months are labelled with the fr-FR month name and
        // year.
        return new ProfitReport
        {
            Total = Sum("Total", list.Count == 0 ? DateTime.Today : list.Min(e => e.OccurredAt).Date, list),
            Periods = list.GroupBy(e => Start(e.OccurredAt)).OrderBy(g => g.Key)
                .Select(g => Sum(grouping switch
                {
                    "Semaine" => $"Semaine du {g.Key:dd/MM/yyyy}",
                    "Mois" => g.Key.ToString("MMMM yyyy", french),
                    _ => g.Key.ToString("dd/MM/yyyy")
                }, g.Key, g)).ToList()
        };
    }
}
