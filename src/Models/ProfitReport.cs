/*
 * Holds profit figures: raw per-entry amounts and per-period summaries, with a total summary
 * beside the list of periods. Net revenue, profit and margin are computed from the stored totals
 * on each read instead of being stored.
 */
namespace CommerceDeDetail.Models;

public sealed record ProfitEntry(
    DateTime OccurredAt,
    decimal GrossSales,
    decimal Discount,
    decimal Returns,
    decimal Cost,
    int SalesCount,
    int MissingCostLines);

public sealed class ProfitPeriodSummary
{
    public string Label { get; init; } = string.Empty;

    public DateTime Start { get; init; }

    public int SalesCount { get; init; }

    public decimal GrossSales { get; init; }

    public decimal Discounts { get; init; }

    public decimal Returns { get; init; }

    public decimal CostOfGoods { get; init; }

    public int MissingCostLines { get; init; }

    public decimal NetRevenue => GrossSales - Discounts - Returns;

    public decimal Profit => NetRevenue - CostOfGoods;

    /// <summary>
    /// Profit as a percentage of net revenue, rounded to one decimal; for example, gross 1000 with
    /// 50 discount and 50 returns gives net 900, and cost 600 then gives profit 300 and 33.3. Zero
    /// net revenue yields 0 instead of dividing by zero.
    /// </summary>
    public decimal MarginRate => NetRevenue == 0
        ? 0m
        : Math.Round(Profit * 100m / NetRevenue, 1);
}

public sealed class ProfitReport
{
    public ProfitPeriodSummary Total { get; init; } = new();

    public IReadOnlyList<ProfitPeriodSummary> Periods { get; init; } = Array.Empty<ProfitPeriodSummary>();
}
