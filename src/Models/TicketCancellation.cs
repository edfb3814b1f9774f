/*
 * The outcome of cancelling a receipt: total amount, cash and external refund amounts, restocked
 * item count and time of cancellation.
 */
namespace CommerceDeDetail.Models;

public sealed class TicketCancellation
{
    public string ReceiptNumber { get; init; } = string.Empty;

    public decimal TotalAmount { get; init; }

    public decimal CashRefundAmount { get; init; }

    public decimal ExternalRefundAmount { get; init; }

    public int RestockedItemsCount { get; init; }

    public DateTime CancelledAt { get; init; }
}
