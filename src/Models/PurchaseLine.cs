namespace CommerceDeDetail.Models;

/// <summary>
/// One article of a purchase, written "SKU;quantity;unit cost" on a line of Purchase.Details
/// (spaces or tabs also separate the three).
/// </summary>
public sealed record PurchaseLine(string Sku, int Quantity, decimal UnitCost)
{
    public decimal Total => Quantity * UnitCost;

    /// <summary>
    /// The lines that hold a SKU, a whole quantity and a cost; the others are left out.
    /// </summary>
    public static IReadOnlyList<PurchaseLine> Parse(string? details) =>
        (details ?? string.Empty).Split('\n')
            .Select(line => line.Split([';', '\t', ' '], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            .Where(parts => parts.Length == 3 && int.TryParse(parts[1], out _) && decimal.TryParse(parts[2], out _))
            .Select(parts => new PurchaseLine(parts[0], int.Parse(parts[1]), decimal.Parse(parts[2])))
            .ToList();
}
