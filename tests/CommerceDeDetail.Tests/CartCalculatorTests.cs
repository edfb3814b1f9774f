/*
 * Checks CartCalculator's pure discount, total and parked-cart helpers on a single line of 3 × 111
 * = 333, with no store involved.
 */
using CommerceDeDetail.Models;

namespace CommerceDeDetail.Tests;

public class CartCalculatorTests
{
    private static readonly CartItem[] Items =
    [
        new() { ProductSku = "A", Name = "Robe", UnitPrice = 111, Quantity = 3 },
    ];

    [Fact]
    public void FixedAmountIsClampedToTheSubtotalAndRounded()
    {
        // ComputeDiscount returns (amount, percent). A fixed 500 on 333 is cut to 333, i.e. 100 %,
        // and a negative amount gives 0.
        Assert.Equal((333m, 100m), CartCalculator.ComputeDiscount(333, 500, null));
        Assert.Equal(0m, CartCalculator.ComputeDiscount(333, -4, null).Amount);
        // An amount equal to a non-whole subtotal stays at 10.6 instead of rounding past it.
        Assert.Equal(10.6m, CartCalculator.ComputeDiscount(10.6m, 10.6m, null).Amount);
        // A fixed amount takes priority over the percent text: 24.6 rounds to 25, and the "50" has
        // no effect.
        Assert.Equal(25m, CartCalculator.ComputeDiscount(200, 24.6m, "50").Amount);
        Assert.Equal(308m, CartCalculator.Total(Items, 25, null));
    }

    [Fact]
    public void PercentIsParsedClampedAndRoundedOnlyInTheAmount()
    {
        // Percent text is trimmed first. 15 % of 333 is 49.95, which becomes an amount of 50 while
        // the percent stays 15.
        Assert.Equal((50m, 15m), CartCalculator.ComputeDiscount(333, null, " 15 "));
        Assert.Equal((333m, 100m), CartCalculator.ComputeDiscount(333, null, "150"));
        Assert.Equal(10.6m, CartCalculator.ComputeDiscount(10.6m, null, "100").Amount);
        // Negative or unparseable percent text gives no discount at all.
        Assert.Equal((0m, 0m), CartCalculator.ComputeDiscount(333, null, "-5"));
        Assert.Equal((0m, 0m), CartCalculator.ComputeDiscount(333, null, "dix"));
        Assert.Equal(283m, CartCalculator.Total(Items, null, "15"));
    }

    [Fact]
    public void ParkedCartKeepsThePercentOnlyAndCopiesItsLines()
    {
        // "120" is clamped to 100 and the reason is trimmed. The label counts lines, not units:
        // one line of 3 reads "1 article(s)".
        var cart = CartCalculator.BuildSuspendedCart(Items, "0700", "120", " fidèle ", new DateTime(2026, 12, 13, 9, 5, 0));

        Assert.Equal(100m, cart.DiscountPercent);
        Assert.Equal("fidèle", cart.DiscountReason);
        Assert.Equal("Panier 09:05 — 1 article(s)", cart.Label);
        // The parked cart holds copies of the lines, not the same objects.
        Assert.NotSame(Items[0], cart.Items[0]);
        Assert.Equal(333m, cart.Items[0].LineTotal);
    }
}
