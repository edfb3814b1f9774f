/*
 * A held cart with its items, optional customer phone, discount percent and reason, cashier and
 * creation time.
 */
namespace CommerceDeDetail.Models;

public sealed class SuspendedCart
{
    public int Id { get; init; }

    public string Label { get; init; } = string.Empty;

    public string? CustomerPhone { get; init; }

    public decimal DiscountPercent { get; init; }

    public string DiscountReason { get; init; } = string.Empty;

    public string Cashier { get; init; } = string.Empty;

    public DateTime CreatedAt { get; init; }

    public IReadOnlyList<CartItem> Items { get; init; } = Array.Empty<CartItem>();
}
