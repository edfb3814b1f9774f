/*
 * A credit tied to a return number and identified by a code; IsActive is true only while the
 * balance is above zero.
 */
namespace CommerceDeDetail.Models;

public sealed class StoreCredit
{
    public string Code { get; init; } = string.Empty;

    public decimal OriginalAmount { get; init; }

    public decimal Balance { get; init; }

    public string SourceReturnNumber { get; init; } = string.Empty;

    public DateTime CreatedAt { get; init; }

    public bool IsActive => Balance > 0;
}
