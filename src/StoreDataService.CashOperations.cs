/*
 * Handles the till's cash: sessions, cash movements, partial returns and whole-ticket
 * cancellations. The open session is the latest row with no ClosedAt, and movements attach to it
 * by Id. Returns and cancellations put stock back through ChangeStock and write their rows in one
 * transaction. After commit they record any cash refund and an audit entry, each on its own
 * connection. Amounts are decimals in memory and are stored as whole units through long casts.
 */
using System.Security.Cryptography;
using CommerceDeDetail.Models;
using Microsoft.Data.Sqlite;

namespace CommerceDeDetail;

public sealed partial class StoreDataService
{
    /// <summary>
    /// CloseCashSession sums movements by these exact type strings.
    /// </summary>
    public const string DepositMovement = "Dépôt";
    public const string WithdrawalMovement = "Retrait";
    public const string RefundMovement = "Remboursement";

    public CashSession? LoadOpenCashSession() => Query(
        "SELECT Id, OpenedAt, OpenedBy, OpeningFloat FROM CashSessions WHERE ClosedAt IS NULL ORDER BY Id DESC LIMIT 1;",
        r => new CashSession { Id = r.GetInt32(0), OpenedAt = DateTime.Parse(r.GetString(1)), OpenedBy = r.GetString(2), OpeningFloat = r.GetInt64(3) }).FirstOrDefault();

    public CashSession OpenCashSession(string cashier, decimal openingFloat)
    {
        // A second open session is refused, and the opening float is cut to whole units by the
        // cast.
        if (LoadOpenCashSession() is not null) throw new InvalidOperationException("Une session de caisse est déjà ouverte.");
        Execute("INSERT INTO CashSessions (OpenedAt, OpenedBy, OpeningFloat) VALUES ($openedAt, $cashier, $float);",
            ("$openedAt", DateTime.Now.ToString("s")), ("$cashier", cashier), ("$float", (long)openingFloat));
        // Reads back the row just inserted to obtain its Id.
        return LoadOpenCashSession()!;
    }

    /// <summary>
    /// A deposit, withdrawal or cash refund; a refund made while no session is open is kept with session 0.
    /// </summary>
    public void AddCashMovement(string type, decimal amount, string reason, string cashier)
    {
        // Zero and negative amounts are refused; the movement's direction comes from its type, not
        // from its sign.
        if (amount <= 0) throw new InvalidOperationException("Le montant doit être positif.");
        Execute("INSERT INTO CashMovements (SessionId, Type, Amount, Reason, Cashier, OccurredAt) VALUES ($session, $type, $amount, $reason, $cashier, $occurredAt);",
            ("$session", LoadOpenCashSession()?.Id ?? 0), ("$type", type), ("$amount", (long)amount), ("$reason", reason.Trim()),
            ("$cashier", cashier), ("$occurredAt", DateTime.Now.ToString("s")));
    }

    public IReadOnlyList<CashMovement> LoadCashMovements(int sessionId) => Query(
        "SELECT Type, Amount, Reason, Cashier, OccurredAt FROM CashMovements WHERE SessionId = $session ORDER BY Id;",
        r => new CashMovement { Type = r.GetString(0), Amount = r.GetInt64(1), Reason = r.GetString(2), Cashier = r.GetString(3), OccurredAt = DateTime.Parse(r.GetString(4)) },
        ("$session", sessionId));

    /// <summary>
    /// Closes the open session: expected = float + cash taken by sales since it opened - cash
    /// refunded + deposits - withdrawals; the difference is counted - expected.
    /// </summary>
    public CashSession CloseCashSession(decimal countedAmount)
    {
        var session = LoadOpenCashSession() ?? throw new InvalidOperationException("Aucune session de caisse ouverte.");
        // Cash sales are found by payment method and by a sale time at or after the session
        // opened, compared as ISO text.
        var cashTaken = Query(
            "SELECT COALESCE(SUM(p.Amount), 0) FROM SalePayments p JOIN Sales s ON s.ReceiptNumber = p.ReceiptNumber WHERE p.Method = $cash AND s.SoldAt >= $openedAt;",
            r => r.GetInt64(0), ("$cash", CashMethod), ("$openedAt", session.OpenedAt.ToString("s")))[0];
        var movements = LoadCashMovements(session.Id);
        decimal Sum(string type) => movements.Where(m => m.Type == type).Sum(m => m.Amount);
        // Example: float 100, cash sales 450, refund 30, deposit 50 and withdrawal 200 give an
        // expected 370; counting 365 would mean a difference of -5.
        var expected = session.OpeningFloat + cashTaken - Sum(RefundMovement) + Sum(DepositMovement) - Sum(WithdrawalMovement);
        var closedAt = DateTime.Now;
        // Counted and expected are stored as whole units, while the returned session keeps the
        // decimal values.
        Execute("UPDATE CashSessions SET ClosedAt = $closedAt, ClosingAmount = $counted, ExpectedAmount = $expected WHERE Id = $id;",
            ("$closedAt", closedAt.ToString("s")), ("$counted", (long)countedAmount), ("$expected", (long)expected), ("$id", session.Id));
        return new CashSession
        {
            Id = session.Id, OpenedAt = session.OpenedAt, OpenedBy = session.OpenedBy, OpeningFloat = session.OpeningFloat,
            ClosedAt = closedAt, ClosingAmount = countedAmount, ExpectedAmount = expected
        };
    }

    /// <summary>
    /// Returns a quantity of one line of a receipt (found by SKU or variant SKU), no more than was
    /// sold less what was already returned: the stock is put back and the line's share of what was
    /// paid, after the ticket's discount and no more than what its earlier returns left of the
    /// total, refunded in cash or given as a store credit, which is returned with it.
    /// </summary>
    public (SaleReturn Return, StoreCredit? Credit) ReturnSale(string receiptNumber, string sku, int quantity, bool asStoreCredit, string reason, string cashier)
    {
        var sale = LoadSale(receiptNumber) ?? throw new InvalidOperationException("Ticket introuvable.");
        if (sale.IsCancelled) throw new InvalidOperationException("Ce ticket est annulé.");
        // A line matches on its variant SKU when it has one, else on its product SKU, ignoring
        // case and trimming the input; the first match is taken.
        var item = LoadSaleItems(receiptNumber).FirstOrDefault(i => string.Equals(i.VariantSku.Length > 0 ? i.VariantSku : i.Sku, sku.Trim(), StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException("Cet article n’est pas sur le ticket.");
        var earlier = LoadSalesReturns().Where(r => r.ReceiptNumber == sale.ReceiptNumber).ToList();
        // Earlier returns of this exact line must match both SKU and variant SKU. Example: with 5
        // sold and 2 returned, at most 3 may come back, and asking for 4 throws.
        var returned = earlier.Where(r => r.Sku == item.Sku && r.VariantSku == item.VariantSku).Sum(r => r.Quantity);
        if (quantity <= 0 || quantity > item.Quantity - returned)
            throw new InvalidOperationException($"Quantité invalide : {item.Quantity - returned} au plus peut être retournée.");

        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using var transaction = connection.BeginTransaction();
        var now = DateTime.Now;
        // The return number is R, the day as yyyyMMdd and the next SalesReturns Id padded to six
        // digits, read inside the transaction. The refund is price times quantity, scaled by
        // Total/(Total+Discount) when the ticket had a discount. Example: total 900 after a 100
        // discount, returning 2 at 250 gives 500 x 900/1000 = 450, capped at 900 minus earlier
        // refunds.
        var saleReturn = new SaleReturn
        {
            ReturnNumber = $"R{now:yyyyMMdd}-{(long)Command(transaction, "SELECT COALESCE(MAX(Id), 0) + 1 FROM SalesReturns;").ExecuteScalar()!:D6}",
            ReceiptNumber = sale.ReceiptNumber, Sku = item.Sku, VariantSku = item.VariantSku, Quantity = quantity,
            Amount = Math.Min(sale.Total - earlier.Sum(r => r.Amount), sale.DiscountAmount == 0 ? item.UnitPrice * quantity : Math.Round(item.UnitPrice * quantity * sale.Total / (sale.Total + sale.DiscountAmount))),
            Type = asStoreCredit ? StoreCreditMethod : CashMethod, Reason = reason.Trim(),
            Cashier = cashier, OccurredAt = now
        };
        Command(transaction,
            """
            INSERT INTO SalesReturns (ReturnNumber, ReceiptNumber, Sku, VariantSku, Quantity, Amount, Type, Reason, Cashier, OccurredAt)
            VALUES ($number, $receipt, $sku, $variantSku, $quantity, $amount, $type, $reason, $cashier, $occurredAt);
            """,
            ("$number", saleReturn.ReturnNumber), ("$receipt", sale.ReceiptNumber), ("$sku", item.Sku), ("$variantSku", item.VariantSku),
            ("$quantity", quantity), ("$amount", (long)saleReturn.Amount), ("$type", saleReturn.Type), ("$reason", saleReturn.Reason),
            ("$cashier", cashier), ("$occurredAt", now.ToString("s"))).ExecuteNonQuery();
        // Stock goes back for the returned quantity with movement type Retour and the return
        // number as reference.
        ChangeStock(transaction, item.Sku, item.VariantSku, quantity, item.ProductName, "Retour", saleReturn.ReturnNumber);
        StoreCredit? credit = null;
        if (asStoreCredit)
        {
            // The code is AV- plus 8 random characters from an alphabet without I, O, 0 and 1.
            // Code is UNIQUE, so a repeated code makes the insert throw and the whole return is
            // left uncommitted.
            credit = new StoreCredit
            {
                Code = "AV-" + RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTUVWXYZ23456789", 8),
                OriginalAmount = saleReturn.Amount, Balance = saleReturn.Amount, SourceReturnNumber = saleReturn.ReturnNumber, CreatedAt = now
            };
            Command(transaction,
                "INSERT INTO StoreCredits (Code, OriginalAmount, Balance, SourceReturnNumber, CreatedAt) VALUES ($code, $amount, $amount, $source, $createdAt);",
                ("$code", credit.Code), ("$amount", (long)credit.OriginalAmount), ("$source", credit.SourceReturnNumber), ("$createdAt", now.ToString("s"))).ExecuteNonQuery();
        }

        transaction.Commit();
        // The cash refund is recorded only after commit and opens its own connection, landing in
        // the open session or in session 0.
        if (!asStoreCredit) AddCashMovement(RefundMovement, saleReturn.Amount, $"Retour {saleReturn.ReturnNumber}", cashier);
        AddAuditLog(cashier, "Retour", $"{saleReturn.ReturnNumber} : {quantity} x {item.ProductName} du ticket {sale.ReceiptNumber}, {saleReturn.Amount:0} en {saleReturn.Type}");
        return (saleReturn, credit);
    }

    public StoreCredit? LoadStoreCredit(string code) => Query(
        "SELECT Code, OriginalAmount, Balance, SourceReturnNumber, CreatedAt FROM StoreCredits WHERE Code = $code;",
        r => new StoreCredit { Code = r.GetString(0), OriginalAmount = r.GetInt64(1), Balance = r.GetInt64(2), SourceReturnNumber = r.GetString(3), CreatedAt = DateTime.Parse(r.GetString(4)) },
        ("$code", code.Trim())).FirstOrDefault();

    /// <summary>
    /// Cancels a whole ticket: every line not yet returned goes back to stock, and what was not yet
    /// refunded is refunded, cash first up to what was paid in cash, the rest by the original means
    /// of payment: store credits it was paid with get their part back on their balance.
    /// </summary>
    public TicketCancellation CancelTicket(string receiptNumber, string cashier)
    {
        var sale = LoadSale(receiptNumber) ?? throw new InvalidOperationException("Ticket introuvable.");
        if (sale.IsCancelled) throw new InvalidOperationException("Ce ticket est déjà annulé.");
        var returns = LoadSalesReturns().Where(r => r.ReceiptNumber == sale.ReceiptNumber).ToList();
        // Example: total 1000, earlier returns 200, paid 300 cash and 700 store credit. Refundable
        // is 800, cash 300, and the store credits get 500 back.
        var refundable = sale.Total - returns.Sum(r => r.Amount);
        var payments = LoadSalePayments(sale.ReceiptNumber);
        var cash = Math.Min(refundable, payments.Where(p => p.Method == CashMethod).Sum(p => p.Amount));
        var restocked = 0;
        var credited = 0m;

        using (var connection = new SqliteConnection(ConnectionString))
        {
            connection.Open();
            using var transaction = connection.BeginTransaction();
            // The ticket is marked cancelled in the same transaction as the restock and the credit
            // top-ups.
            Command(transaction, "UPDATE Sales SET IsCancelled = 1 WHERE ReceiptNumber = $receipt;", ("$receipt", sale.ReceiptNumber)).ExecuteNonQuery();
            // Only unreturned quantities go back, so goods already returned are not restocked
            // twice.
            foreach (var (item, quantity) in LoadUnreturnedSaleItems(sale.ReceiptNumber))
            {
                ChangeStock(transaction, item.Sku, item.VariantSku, quantity, item.ProductName, "Annulation", sale.ReceiptNumber);
                restocked += quantity;
            }

            // Store-credit payments are topped up in payment order until refundable minus cash is
            // used up. Any remainder is only reported as ExternalRefundAmount.
            foreach (var payment in payments.Where(p => p.Method == StoreCreditMethod))
            {
                var amount = Math.Min(refundable - cash - credited, payment.Amount);
                if (amount <= 0) break;
                Command(transaction, "UPDATE StoreCredits SET Balance = Balance + $amount WHERE Code = $code;", ("$amount", (long)amount), ("$code", payment.Reference)).ExecuteNonQuery();
                credited += amount;
            }

            transaction.Commit();
        }

        // A cash movement is written only when some cash goes out.
        if (cash > 0) AddCashMovement(RefundMovement, cash, $"Annulation {sale.ReceiptNumber}", cashier);
        AddAuditLog(cashier, "Annulation de ticket", $"{sale.ReceiptNumber} : {refundable:0} remboursé ({cash:0} en espèces)");
        return new TicketCancellation
        {
            ReceiptNumber = sale.ReceiptNumber, TotalAmount = refundable, CashRefundAmount = cash,
            ExternalRefundAmount = refundable - cash, RestockedItemsCount = restocked, CancelledAt = DateTime.Now
        };
    }

    /// <summary>
    /// What the till takes back to edit a ticket (its lines through LoadUnreturnedSaleItems);
    /// confirming the new sale cancels this one.
    /// </summary>
    public SaleEditData LoadSaleEditData(string receiptNumber)
    {
        var sale = LoadSale(receiptNumber) ?? throw new InvalidOperationException("Ticket introuvable.");
        if (sale.IsCancelled) throw new InvalidOperationException("Ce ticket est annulé.");
        // Reads DiscountPercent, a REAL column and hence GetDouble, and DiscountReason from the
        // same Sales row; [0] relies on the row LoadSale has just found.
        return Query(
            "SELECT DiscountPercent, DiscountReason FROM Sales WHERE ReceiptNumber = $receipt;",
            r => new SaleEditData
            {
                ReceiptNumber = sale.ReceiptNumber, CustomerPhone = sale.CustomerPhone, DiscountAmount = sale.DiscountAmount,
                DiscountPercent = (decimal)r.GetDouble(0), DiscountReason = r.GetString(1)
            },
            ("$receipt", sale.ReceiptNumber))[0];
    }

    /// <summary>
    /// Each line of a receipt with its quantity less what was returned; lines returned in full are
    /// left out.
    /// </summary>
    public IReadOnlyList<(SaleItem Item, int Quantity)> LoadUnreturnedSaleItems(string receiptNumber)
    {
        // The receipt number is trimmed to match returns, but it is passed to LoadSaleItems as
        // given.
        var returns = LoadSalesReturns().Where(r => r.ReceiptNumber == receiptNumber.Trim()).ToList();
        // Example: 3 sold with 1 returned yields quantity 2, while 2 sold with 2 returned is
        // dropped.
        return LoadSaleItems(receiptNumber)
            .Select(i => (i, i.Quantity - returns.Where(r => r.Sku == i.Sku && r.VariantSku == i.VariantSku).Sum(r => r.Quantity)))
            .Where(line => line.Item2 > 0).ToList();
    }
}
