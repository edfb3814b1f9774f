/*
 * A product name with the quantity sold and the revenue earned.
 */
namespace CommerceDeDetail.Models;

public sealed class TopProduct
{
    public string ProductName { get; init; } = string.Empty;

    public int QuantitySold { get; init; }

    public decimal Revenue { get; init; }
}
