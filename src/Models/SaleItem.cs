/*
 * One receipt line, linked to its sale by ReceiptNumber, with product and variant SKUs, name,
 * quantity, unit price and unit cost.
 */
namespace CommerceDeDetail.Models;

public sealed class SaleItem
{
    public string ReceiptNumber { get; init; } = string.Empty;

    public string Sku { get; init; } = string.Empty;

    public string VariantSku { get; init; } = string.Empty;

    public string ProductName { get; init; } = string.Empty;

    public int Quantity { get; init; }

    public decimal UnitPrice { get; init; }

    public decimal UnitCost { get; init; }

    /// <summary>
    /// Price times quantity with no discount applied; for example, 3 at 2.50 gives 7.50.
    /// </summary>
    public decimal LineTotal => UnitPrice * Quantity;
}
