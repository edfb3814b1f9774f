/*
 * The editable fields of an existing receipt: customer phone, a discount given both as a percent
 * and as an amount, and a reason.
 */
namespace CommerceDeDetail.Models;

public sealed class SaleEditData
{
    public string ReceiptNumber { get; init; } = string.Empty;

    public string CustomerPhone { get; init; } = string.Empty;

    public decimal DiscountPercent { get; init; }

    public decimal DiscountAmount { get; init; }

    public string DiscountReason { get; init; } = string.Empty;
}
