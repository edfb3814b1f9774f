namespace CommerceDeDetail.Models;

/// <summary>
/// A till session from its opening float to its count; the amounts are null while it is open.
/// </summary>
public sealed class CashSession
{
    public int Id { get; init; }

    public DateTime OpenedAt { get; init; }

    public string OpenedBy { get; init; } = string.Empty;

    public decimal OpeningFloat { get; init; }

    public DateTime? ClosedAt { get; init; }

    public decimal? ClosingAmount { get; init; }

    public decimal? ExpectedAmount { get; init; }

    public decimal? Difference => ClosingAmount - ExpectedAmount;
}

/// <summary>
/// Cash put in or taken out of the drawer: Type is "Dépôt", "Retrait" or "Remboursement".
/// </summary>
public sealed class CashMovement
{
    public string Type { get; init; } = string.Empty;

    public decimal Amount { get; init; }

    public string Reason { get; init; } = string.Empty;

    public string Cashier { get; init; } = string.Empty;

    public DateTime OccurredAt { get; init; }
}
