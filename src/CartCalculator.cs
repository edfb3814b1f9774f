using CommerceDeDetail.Models;

namespace CommerceDeDetail;

/// <summary>
/// Basket arithmetic for the checkout: a discount is either a fixed amount or a percentage, and the
/// amount actually deducted is rounded to a whole number, and never more than the subtotal.
/// </summary>
public static class CartCalculator
{
    public static decimal Subtotal(IEnumerable<CartItem> items) => items.Sum(item => item.LineTotal);

    public static (decimal Amount, decimal Percent) ComputeDiscount(decimal subtotal, decimal? amountOverride, string? percentText)
    {
        if (amountOverride is decimal amount)
        {
            // A fixed amount is rounded, then kept between zero and the subtotal, so the total
            // never goes negative; the percent is then derived, e.g. 25 off 200 gives 12.5.
            var clamped = Math.Clamp(Math.Round(amount, 0), 0m, subtotal);
            return (clamped, subtotal == 0 ? 0 : clamped * 100 / subtotal);
        }

        // Unparsable or missing text leaves parsed at zero, meaning no discount.
        decimal.TryParse(percentText?.Trim(), out var parsed);
        parsed = Math.Clamp(parsed, 0m, 100m);
        // Rounds the amount only: 15% of 333 is 49.95, deducted as 50; 100% of 10.6 stays 10.6.
        return (Math.Min(Math.Round(subtotal * parsed / 100m, 0), subtotal), parsed);
    }

    public static decimal Total(IEnumerable<CartItem> items, decimal? amountOverride, string? percentText)
    {
        var subtotal = Subtotal(items);
        return subtotal - ComputeDiscount(subtotal, amountOverride, percentText).Amount;
    }

    public static CartItem? FindLine(IEnumerable<CartItem> items, string productSku, string variantSku)
        => items.FirstOrDefault(item => item.ProductSku == productSku && item.VariantSku == variantSku);

    public static CartItem Clone(CartItem item) => new()
    {
        ProductSku = item.ProductSku,
        PhotoData = item.PhotoData,
        VariantSku = item.VariantSku,
        Name = item.Name,
        UnitPrice = item.UnitPrice,
        Quantity = item.Quantity
    };

    public static List<CartItem> CloneAll(IEnumerable<CartItem> items) => items.Select(Clone).ToList();

    public static SuspendedCart BuildSuspendedCart(IReadOnlyCollection<CartItem> items, string? customerPhone, string? percentText, string? reason, DateTime now)
    {
        // Only the percentage is kept with a set-aside basket; a fixed amount is not stored.
        decimal.TryParse(percentText?.Trim(), out var percent);
        return new SuspendedCart
        {
            Label = $"Panier {now:HH:mm} — {items.Count} article(s)",
            Items = CloneAll(items),
            CustomerPhone = customerPhone,
            DiscountPercent = Math.Clamp(percent, 0m, 100m),
            DiscountReason = reason?.Trim() ?? string.Empty
        };
    }
}
