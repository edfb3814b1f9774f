namespace CommerceDeDetail.Models;

/// <summary>
/// A returned line of a receipt; Type says how it was refunded ("Espèces" or "Avoir").
/// </summary>
public sealed class SaleReturn
{
    public string ReturnNumber { get; init; } = string.Empty;

    public string ReceiptNumber { get; init; } = string.Empty;

    public string Sku { get; init; } = string.Empty;

    public string VariantSku { get; init; } = string.Empty;

    public int Quantity { get; init; }

    public decimal Amount { get; init; }

    public string Type { get; init; } = string.Empty;

    public string Reason { get; init; } = string.Empty;

    public string Cashier { get; init; } = string.Empty;

    public DateTime OccurredAt { get; init; }
}
