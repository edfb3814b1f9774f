namespace CommerceDeDetail.Models;

/// <summary>
/// One payment of a sale: Method is "Espèces", "Carte", "Mobile Money" or "Avoir"; Reference holds
/// the TPE or mobile money reference, or the store credit code.
/// </summary>
public sealed record SalePayment(string Method, decimal Amount, string Reference = "");

/// <summary>
/// What the till hands over to record a sale; Payments are the amounts given, cash included.
/// </summary>
public sealed record SaleDraft(
    string Cashier,
    string? CustomerPhone,
    IReadOnlyList<CartItem> Items,
    decimal DiscountAmount,
    decimal DiscountPercent,
    string DiscountReason,
    IReadOnlyList<SalePayment> Payments);
