/*
 * The header of one sale receipt, with its time, total, discount amount, cashier, payment method,
 * customer phone and a cancelled flag.
 */
namespace CommerceDeDetail.Models;

public sealed class Sale
{
    public string ReceiptNumber { get; init; } = string.Empty;

    public DateTime SoldAt { get; init; }

    public decimal Total { get; init; }

    public decimal DiscountAmount { get; init; }

    public string Cashier { get; init; } = string.Empty;

    public string PaymentMethod { get; init; } = string.Empty;

    public string CustomerPhone { get; init; } = string.Empty;

    public bool IsCancelled { get; init; }
}
