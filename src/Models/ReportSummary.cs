/*
 * A read-only snapshot of dashboard figures: today's sales amount and transaction count, the
 * low-stock count, two inventory valuations, and counts of products, customers, suppliers,
 * purchases, pending purchases and stock movements.
 */
namespace CommerceDeDetail.Models;

public sealed class ReportSummary
{
    public decimal TodaySalesAmount { get; init; }

    public int TransactionsToday { get; init; }

    public int LowStockCount { get; init; }

    public decimal InventoryValue { get; init; }

    public decimal InventorySaleValue { get; init; }

    public int ProductsCount { get; init; }

    public int CustomersCount { get; init; }

    public int SuppliersCount { get; init; }

    public int PurchasesCount { get; init; }

    public int PendingPurchasesCount { get; init; }

    public int StockMovementsCount { get; init; }
}
