namespace CommerceDeDetail.Models;

/// <summary>
/// Who did what, and when: ticket cancellations, returns, approved discounts, account changes,
/// restores and resets.
/// </summary>
public sealed class AuditLogEntry
{
    public DateTime OccurredAt { get; init; }

    public string Username { get; init; } = string.Empty;

    public string Action { get; init; } = string.Empty;

    public string Details { get; init; } = string.Empty;
}
