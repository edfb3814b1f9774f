namespace CommerceDeDetail.Models;

/// <summary>
/// Supplier purchase; Status is free text with no fixed set of values here.
/// </summary>
public sealed class Purchase
{
    public DateTime PurchasedAt { get; init; } = DateTime.Today;

    public string Reference { get; init; } = string.Empty;

    public string SupplierName { get; init; } = string.Empty;

    public decimal TotalAmount { get; init; }

    public string Status { get; init; } = string.Empty;
}
