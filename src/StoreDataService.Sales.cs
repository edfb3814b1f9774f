/*
 * Records sales and reads them back, keeping store credits and stock in step with each sale, and
 * also finds customers and stores suspended carts. RecordSale checks the cart and the payments
 * before opening anything. It then makes every write through one transaction, using the static
 * Command overload that takes its connection from that transaction. UseStoreCredit and ChangeStock
 * run inside the same transaction, so an exception before Commit leaves the transaction
 * uncommitted and it is rolled back on dispose. Suspended carts keep their items as JSON text.
 */
using System.Text.Json;
using CommerceDeDetail.Models;
using Microsoft.Data.Sqlite;

namespace CommerceDeDetail;

public sealed partial class StoreDataService
{
    /// <summary>
    /// These texts are stored in Sales.PaymentMethod and SalePayments.Method and compared exactly,
    /// so changing one stops it matching rows already written.
    /// </summary>
    public const string CashMethod = "Espèces";
    public const string CardMethod = "Carte";
    public const string MobileMoneyMethod = "Mobile Money";
    public const string StoreCreditMethod = "Avoir";
    public const string MixedMethod = "Mixte";

    /// <summary>
    /// Records the sale in one transaction: its row, its lines with their unit cost, one payment row
    /// per method used (cash net of the change), store credits lowered, stock lowered with a
    /// movement per line. The receipt number sorts in the order of the sales.
    /// </summary>
    public Sale RecordSale(SaleDraft draft)
    {
        // An empty cart throws before any connection is opened.
        if (draft.Items.Count == 0)
        {
            throw new InvalidOperationException("Le panier est vide.");
        }

        // Example: a subtotal of 10000 with a discount of 1000 gives a total of 9000.
        var total = CartCalculator.Subtotal(draft.Items) - draft.DiscountAmount;
        var given = draft.Payments.Sum(p => p.Amount);
        // Paying 5000 in cash and 5000 by card against 9000 gives change of 1000. A negative
        // result means underpayment.
        var change = given - total;
        if (change < 0)
        {
            throw new InvalidOperationException($"Paiement insuffisant : {given:0} reçu pour {total:0} à payer.");
        }

        // Change may not exceed the cash given. Paying 10000 by card alone against 9000 leaves
        // 1000 change with 0 cash, so it throws. The 5000 cash, 5000 card case passes.
        if (change > draft.Payments.Where(p => p.Method == CashMethod).Sum(p => p.Amount))
        {
            throw new InvalidOperationException("Seules les espèces peuvent dépasser le montant à payer.");
        }

        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using var transaction = connection.BeginTransaction();
        var now = DateTime.Now;
        // "T", the date as yyyyMMdd, and the next number after the largest Sales.Id, padded to six
        // digits. With MAX(Id) 41 the suffix is "-000042", and an empty table gives "-000001".
        var receiptNumber = $"T{now:yyyyMMdd}-{(long)Command(transaction, "SELECT COALESCE(MAX(Id), 0) + 1 FROM Sales;").ExecuteScalar()!:D6}";
        // Payments of zero are ignored. One method gives its own name. Two or more methods, or
        // none at all (a zero total paid with nothing), give Mixte.
        var methods = draft.Payments.Where(p => p.Amount > 0).Select(p => p.Method).Distinct().ToList();
        var sale = new Sale
        {
            ReceiptNumber = receiptNumber,
            SoldAt = now,
            Total = total,
            DiscountAmount = draft.DiscountAmount,
            Cashier = draft.Cashier,
            PaymentMethod = methods.Count == 1 ? methods[0] : MixedMethod,
            CustomerPhone = draft.CustomerPhone ?? string.Empty,
        };
        // SoldAt is written in the sortable "s" format, which LoadSale reads back with
        // DateTime.Parse.
        Command(
            transaction,
            """
            INSERT INTO Sales (ReceiptNumber, SoldAt, Cashier, CustomerPhone, PaymentMethod, Total, DiscountAmount, DiscountPercent, DiscountReason)
            VALUES ($receipt, $soldAt, $cashier, $customerPhone, $paymentMethod, $total, $discountAmount, $discountPercent, $discountReason);
            """,
            ("$receipt", receiptNumber), ("$soldAt", now.ToString("s")), ("$cashier", sale.Cashier),
            ("$customerPhone", sale.CustomerPhone), ("$paymentMethod", sale.PaymentMethod), ("$total", (long)total),
            ("$discountAmount", (long)draft.DiscountAmount), ("$discountPercent", (double)draft.DiscountPercent),
            ("$discountReason", draft.DiscountReason)).ExecuteNonQuery();

        foreach (var item in draft.Items)
        {
            // The unit cost is copied from the product's purchase price at the moment of sale, and
            // is 0 when no product has that SKU. Later price edits therefore do not change past
            // lines.
            Command(
                transaction,
                """
                INSERT INTO SaleItems (ReceiptNumber, Sku, VariantSku, ProductName, Quantity, UnitPrice, UnitCost)
                VALUES ($receipt, $sku, $variantSku, $name, $quantity, $unitPrice,
                        COALESCE((SELECT PurchasePrice FROM Products WHERE Sku = $sku), 0));
                """,
                ("$receipt", receiptNumber), ("$sku", item.ProductSku), ("$variantSku", item.VariantSku),
                ("$name", item.Name), ("$quantity", item.Quantity), ("$unitPrice", (long)item.UnitPrice)).ExecuteNonQuery();
            // The negative quantity lowers the variant's stock when VariantSku is set, otherwise
            // the product's stock. The movement is recorded as "Vente" with the receipt number.
            ChangeStock(transaction, item.ProductSku, item.VariantSku, -item.Quantity, item.Name, "Vente", receiptNumber);
        }

        foreach (var payment in draft.Payments.Where(p => p.Amount > 0))
        {
            // Change comes off the cash payment: 5000 cash with 1000 change is stored as 4000.
            var amount = payment.Method == CashMethod ? payment.Amount - change : payment.Amount;
            if (payment.Method == StoreCreditMethod)
            {
                // The payment reference is the credit code. An unknown code or a short balance
                // throws here, and the whole sale is abandoned.
                UseStoreCredit(transaction, payment.Reference.Trim(), amount);
            }

            Command(
                transaction,
                "INSERT INTO SalePayments (ReceiptNumber, Method, Amount, Reference) VALUES ($receipt, $method, $amount, $reference);",
                ("$receipt", receiptNumber), ("$method", payment.Method), ("$amount", (long)amount),
                ("$reference", payment.Reference.Trim())).ExecuteNonQuery();
        }

        transaction.Commit();
        // The returned sale is the object built in memory, not one read back from the table.
        return sale;
    }

    /// <summary>
    /// The receipt number is trimmed. Null when no sale has it.
    /// </summary>
    public Sale? LoadSale(string receiptNumber) => Query(
        """
        SELECT ReceiptNumber, SoldAt, Cashier, PaymentMethod, Total, IsCancelled, DiscountAmount, CustomerPhone
        FROM Sales WHERE ReceiptNumber = $receipt;
        """,
        r => new Sale
        {
            ReceiptNumber = r.GetString(0), SoldAt = DateTime.Parse(r.GetString(1)), Cashier = r.GetString(2), PaymentMethod = r.GetString(3),
            Total = r.GetInt64(4), IsCancelled = r.GetInt32(5) == 1, DiscountAmount = r.GetInt64(6), CustomerPhone = r.GetString(7),
        },
        ("$receipt", receiptNumber.Trim())).FirstOrDefault();

    /// <summary>
    /// Ordering by Id returns the lines in the order RecordSale inserted them.
    /// </summary>
    public IReadOnlyList<SaleItem> LoadSaleItems(string receiptNumber) => Query(
        "SELECT ReceiptNumber, Sku, VariantSku, ProductName, Quantity, UnitPrice, UnitCost FROM SaleItems WHERE ReceiptNumber = $receipt ORDER BY Id;",
        r => new SaleItem
        {
            ReceiptNumber = r.GetString(0), Sku = r.GetString(1), VariantSku = r.GetString(2), ProductName = r.GetString(3),
            Quantity = r.GetInt32(4), UnitPrice = r.GetInt64(5), UnitCost = r.GetInt64(6),
        },
        ("$receipt", receiptNumber.Trim()));

    public IReadOnlyList<SalePayment> LoadSalePayments(string receiptNumber) => Query(
        "SELECT Method, Amount, Reference FROM SalePayments WHERE ReceiptNumber = $receipt ORDER BY Id;",
        r => new SalePayment(r.GetString(0), r.GetInt64(1), r.GetString(2)),
        ("$receipt", receiptNumber.Trim()));

    /// <summary>
    /// Customers whose phone holds the text or whose name holds it, ignoring case.
    /// </summary>
    public IReadOnlyList<Customer> FindCustomers(string text)
    {
        // All customers are loaded and filtered in memory. Empty text returns no one. The phone
        // must contain the text exactly, while the name match ignores case under the current
        // culture.
        text = text.Trim();
        return LoadCustomers()
            .Where(c => text.Length > 0 && (c.Phone.Contains(text) || c.FullName.Contains(text, StringComparison.CurrentCultureIgnoreCase)))
            .ToList();
    }

    /// <summary>
    /// Builds its own command so the INSERT and last_insert_rowid run together and the new Id comes
    /// back. ExecuteScalar returns a boxed long, which must be unboxed to long before narrowing to
    /// int.
    /// </summary>
    public int SaveSuspendedCart(SuspendedCart cart, string cashier)
    {
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        command.CommandText = """
        INSERT INTO SuspendedCarts (Label, CustomerPhone, DiscountPercent, DiscountReason, Cashier, CreatedAt, Items)
        VALUES ($label, $customerPhone, $discountPercent, $discountReason, $cashier, $createdAt, $items);
        SELECT last_insert_rowid();
        """;
        command.Parameters.AddWithValue("$label", cart.Label);
        command.Parameters.AddWithValue("$customerPhone", (object?)cart.CustomerPhone ?? DBNull.Value);
        command.Parameters.AddWithValue("$discountPercent", (double)cart.DiscountPercent);
        command.Parameters.AddWithValue("$discountReason", cart.DiscountReason);
        command.Parameters.AddWithValue("$cashier", cashier);
        command.Parameters.AddWithValue("$createdAt", DateTime.Now.ToString("s"));
        command.Parameters.AddWithValue("$items", JsonSerializer.Serialize(cart.Items));
        return (int)(long)command.ExecuteScalar()!;
    }

    /// <summary>
    /// The Items JSON "null" deserializes to null, which becomes an empty list.
    /// </summary>
    public IReadOnlyList<SuspendedCart> LoadSuspendedCarts() => Query(
        "SELECT Id, Label, CustomerPhone, DiscountPercent, DiscountReason, Cashier, CreatedAt, Items FROM SuspendedCarts ORDER BY Id;",
        r => new SuspendedCart
        {
            Id = r.GetInt32(0), Label = r.GetString(1), CustomerPhone = r.IsDBNull(2) ? null : r.GetString(2),
            DiscountPercent = (decimal)r.GetDouble(3), DiscountReason = r.GetString(4), Cashier = r.GetString(5),
            CreatedAt = DateTime.Parse(r.GetString(6)), Items = JsonSerializer.Deserialize<List<CartItem>>(r.GetString(7)) ?? [],
        });

    /// <summary>
    /// An unknown id deletes nothing.
    /// </summary>
    public void DeleteSuspendedCart(int id)
    {
        Execute("DELETE FROM SuspendedCarts WHERE Id = $id;", ("$id", id));
    }

    /// <summary>
    /// Pays with a store credit: its code must exist and its balance cover the amount, which is
    /// taken off the balance.
    /// </summary>
    private static void UseStoreCredit(SqliteTransaction transaction, string code, decimal amount)
    {
        // No row gives null, so the type test below reports an unknown code.
        var balance = Command(transaction, "SELECT Balance FROM StoreCredits WHERE Code = $code;", ("$code", code)).ExecuteScalar();
        if (balance is not long available)
        {
            throw new InvalidOperationException($"Avoir inconnu : {code}.");
        }

        // Example: a balance of 3000 against an amount of 4000 throws.
        if (available < amount)
        {
            throw new InvalidOperationException($"Solde de l’avoir {code} insuffisant : {available} disponible.");
        }

        Command(transaction, "UPDATE StoreCredits SET Balance = Balance - $amount WHERE Code = $code;", ("$amount", (long)amount), ("$code", code)).ExecuteNonQuery();
    }

    /// <summary>
    /// Changes the stock of the variant, or of the product when no variant is given, and writes the
    /// movement (its quantity as a positive number).
    /// </summary>
    private static void ChangeStock(SqliteTransaction transaction, string sku, string variantSku, int delta, string productName, string movementType, string reference)
    {
        // An empty VariantSku selects the product statement. A SKU with no row updates nothing,
        // but the movement below is still written.
        Command(
            transaction,
            variantSku.Length > 0
                ? "UPDATE ProductVariants SET Stock = Stock + $delta WHERE Sku = $variantSku;"
                : "UPDATE Products SET Stock = Stock + $delta WHERE Sku = $sku;",
            ("$delta", delta), ("$sku", sku), ("$variantSku", variantSku)).ExecuteNonQuery();
        // The stored quantity is the absolute delta, so a sale of 2 is recorded as 2. The time is
        // read again here rather than taken from the sale.
        Command(
            transaction,
            """
            INSERT INTO StockMovements (ProductName, MovementType, Quantity, OccurredAt, Reference)
            VALUES ($name, $type, $quantity, $occurredAt, $reference);
            """,
            ("$name", productName), ("$type", movementType), ("$quantity", Math.Abs(delta)),
            ("$occurredAt", DateTime.Now.ToString("s")), ("$reference", reference)).ExecuteNonQuery();
    }

    /// <summary>
    /// Uses the transaction's own connection, so every command in a sale shares one connection and
    /// one transaction.
    /// </summary>
    private static SqliteCommand Command(SqliteTransaction transaction, string sql, params (string Name, object Value)[] parameters) =>
        Command(transaction.Connection!, transaction, sql, parameters);
}
