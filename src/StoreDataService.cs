/*
 * Reads and writes the store's SQLite tables, opening a fresh connection in each method. Each Load
 * method runs one SELECT, maps each row by column position into a model object, and returns the
 * rows in the query's order. Flags are stored as integers and dates as text parsed with
 * DateTime.Parse. Accounts, promotions and loyalty cards also get insert, update and delete
 * methods, and each update is keyed by the row's previous key value, so the key itself can be
 * changed. Sign-in and discount authorization are built on LoadUserAccounts rather than on a query
 * by name.
 */
using CommerceDeDetail.Models;
using Microsoft.Data.Sqlite;

namespace CommerceDeDetail;

public sealed partial class StoreDataService
{
    /// <summary>
    /// Returns every sale, newest first, cancelled ones included. The reader indexes must match the
    /// SELECT column order, so adding or moving a column means changing both.
    /// </summary>
    public IReadOnlyList<Sale> LoadAllSales()
    {
        var sales = new List<Sale>();
        // Each using declaration disposes its object when the method exits, in reverse order:
        // reader, then command, then connection.
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        command.CommandText = """
        SELECT ReceiptNumber, SoldAt, Cashier, PaymentMethod, Total, IsCancelled, DiscountAmount FROM Sales ORDER BY SoldAt DESC;
        """;

        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            sales.Add(new Sale
            {
                ReceiptNumber = reader.GetString(0),
                SoldAt = DateTime.Parse(reader.GetString(1)),
                Cashier = reader.GetString(2),
                PaymentMethod = reader.GetString(3),
                Total = reader.GetInt64(4),
                IsCancelled = reader.GetInt32(5) == 1,
                DiscountAmount = reader.GetInt64(6),
            });
        }

        return sales;
    }

    /// <summary>
    /// Sorted by Id rather than OccurredAt, so the row with the highest Id comes first whatever its
    /// timestamp.
    /// </summary>
    public IReadOnlyList<SaleReturn> LoadSalesReturns()
    {
        var returns = new List<SaleReturn>();
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        command.CommandText = """
        SELECT ReturnNumber, ReceiptNumber, Sku, VariantSku, Quantity, Amount, Type, Reason, Cashier, OccurredAt
        FROM SalesReturns
        ORDER BY Id DESC;
        """;

        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            returns.Add(new SaleReturn
            {
                ReturnNumber = reader.GetString(0),
                ReceiptNumber = reader.GetString(1),
                Sku = reader.GetString(2),
                VariantSku = reader.GetString(3),
                Quantity = reader.GetInt32(4),
                Amount = reader.GetInt64(5),
                Type = reader.GetString(6),
                Reason = reader.GetString(7),
                Cashier = reader.GetString(8),
                OccurredAt = DateTime.Parse(reader.GetString(9))
            });
        }

        return returns;
    }

    /// <summary>
    /// Returns all customers ordered by FullName as SQLite compares it.
    /// </summary>
    public IReadOnlyList<Customer> LoadCustomers()
    {
        var customers = new List<Customer>();
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        command.CommandText = """
        SELECT FullName, Phone, LoyaltyPoints, LastVisit, Segment
        FROM Customers
        ORDER BY FullName;
        """;

        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            customers.Add(new Customer
            {
                FullName = reader.GetString(0),
                Phone = reader.GetString(1),
                LoyaltyPoints = reader.GetInt32(2),
                LastVisit = DateTime.Parse(reader.GetString(3)),
                Segment = reader.GetString(4),
            });
        }

        return customers;
    }

    /// <summary>
    /// Returns all suppliers ordered by Name. Each object initializer runs the notifying setters,
    /// but no handler is attached yet, so nothing is raised.
    /// </summary>
    public IReadOnlyList<Supplier> LoadSuppliers()
    {
        var suppliers = new List<Supplier>();
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        command.CommandText = """
        SELECT Name, Phone, Contact, Email, Address, PaymentTerms
        FROM Suppliers
        ORDER BY Name;
        """;

        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            suppliers.Add(new Supplier
            {
                Name = reader.GetString(0),
                Phone = reader.GetString(1),
                Contact = reader.GetString(2),
                Email = reader.GetString(3),
                Address = reader.GetString(4),
                PaymentTerms = reader.GetString(5),
            });
        }

        return suppliers;
    }

    /// <summary>
    /// LIMIT 10 keeps only the ten purchases with the latest PurchasedAt. Id, SupplierId and
    /// Details are not selected and keep their default values.
    /// </summary>
    public IReadOnlyList<Purchase> LoadPurchases()
    {
        var purchases = new List<Purchase>();
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        command.CommandText = """
        SELECT Reference, SupplierName, PurchasedAt, TotalAmount, Status
        FROM Purchases
        ORDER BY PurchasedAt DESC
        LIMIT 10;
        """;

        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            purchases.Add(new Purchase
            {
                Reference = reader.GetString(0),
                SupplierName = reader.GetString(1),
                PurchasedAt = DateTime.Parse(reader.GetString(2)),
                TotalAmount = reader.GetInt64(3),
                Status = reader.GetString(4),
            });
        }

        return purchases;
    }

    /// <summary>
    /// Returns at most the twenty latest movements by OccurredAt.
    /// </summary>
    public IReadOnlyList<StockMovement> LoadStockMovements()
    {
        var movements = new List<StockMovement>();
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        command.CommandText = """
        SELECT ProductName, MovementType, Quantity, OccurredAt, Reference
        FROM StockMovements
        ORDER BY OccurredAt DESC
        LIMIT 20;
        """;

        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            movements.Add(new StockMovement
            {
                ProductName = reader.GetString(0),
                MovementType = reader.GetString(1),
                Quantity = reader.GetInt32(2),
                OccurredAt = DateTime.Parse(reader.GetString(3)),
                Reference = reader.GetString(4),
            });
        }

        return movements;
    }

    /// <summary>
    /// PasswordHash comes back exactly as stored, which is the value AuthenticateUser verifies
    /// against.
    /// </summary>
    public IReadOnlyList<UserAccount> LoadUserAccounts()
    {
        var userAccounts = new List<UserAccount>();
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        command.CommandText = """
        SELECT Username, Role, PasswordHash, IsActive, MustChangePassword
        FROM UserAccounts
        ORDER BY Username;
        """;

        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            userAccounts.Add(new UserAccount
            {
                Username = reader.GetString(0),
                Role = reader.GetString(1),
                PasswordHash = reader.GetString(2),
                IsActive = reader.GetInt32(3) == 1,
                MustChangePassword = reader.GetInt32(4) == 1,
            });
        }

        return userAccounts;
    }

    /// <summary>
    /// Dates were written as yyyy-MM-dd text, so StartDate and EndDate parse back at midnight.
    /// </summary>
    public IReadOnlyList<Promotion> LoadPromotions()
    {
        var promotions = new List<Promotion>();
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        command.CommandText = """
        SELECT Code, Description, DiscountPercent, StartDate, EndDate, IsActive
        FROM Promotions
        ORDER BY Code;
        """;

        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            promotions.Add(new Promotion
            {
                Code = reader.GetString(0),
                Description = reader.GetString(1),
                DiscountPercent = reader.GetInt32(2),
                StartDate = DateTime.Parse(reader.GetString(3)),
                EndDate = DateTime.Parse(reader.GetString(4)),
                IsActive = reader.GetInt32(5) == 1,
            });
        }

        return promotions;
    }

    /// <summary>
    /// Returns all cards ordered by CustomerPhone text; DiscountPercent is read as an int and
    /// widened to decimal.
    /// </summary>
    public IReadOnlyList<LoyaltyCard> LoadLoyaltyCards()
    {
        var cards = new List<LoyaltyCard>();
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        command.CommandText = """
        SELECT CustomerPhone, Points, DiscountPercent, IsActive
        FROM LoyaltyCards
        ORDER BY CustomerPhone;
        """;

        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            cards.Add(new LoyaltyCard
            {
                CustomerPhone = reader.GetString(0),
                Points = reader.GetInt32(1),
                DiscountPercent = reader.GetInt32(2),
                IsActive = reader.GetInt32(3) == 1,
            });
        }

        return cards;
    }

    public void AddUserAccount(UserAccount userAccount)
    {
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        // MustChangePassword is not in the column list, so its value on the object is not written
        // here.
        command.CommandText = """
        INSERT INTO UserAccounts (Username, Role, PasswordHash, IsActive)
        VALUES ($username, $role, $passwordHash, $isActive);
        """;
        // The argument's PasswordHash may hold either a plain password or an existing hash. If
        // PasswordHasher.IsHashed accepts it, it is written unchanged; otherwise HashPassword's
        // output is written.
        var hashedPassword = PasswordHasher.IsHashed(userAccount.PasswordHash)
            ? userAccount.PasswordHash
            : PasswordHasher.HashPassword(userAccount.PasswordHash);

        command.Parameters.AddWithValue("$username", userAccount.Username);
        command.Parameters.AddWithValue("$role", userAccount.Role);
        command.Parameters.AddWithValue("$passwordHash", hashedPassword);
        command.Parameters.AddWithValue("$isActive", userAccount.IsActive ? 1 : 0);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Matches on originalUsername, so a rename and the other edits happen in one statement. If no
    /// row has that name, nothing changes and no error is raised. Passing back the hash loaded by
    /// LoadUserAccounts keeps the password through the same keep-or-hash rule used by
    /// AddUserAccount.
    /// </summary>
    public void UpdateUserAccount(string originalUsername, UserAccount userAccount)
    {
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        command.CommandText = """
        UPDATE UserAccounts
        SET Username = $username,
            Role = $role,
            PasswordHash = $passwordHash,
            IsActive = $isActive
        WHERE Username = $originalUsername;
        """;
        var hashedPassword = PasswordHasher.IsHashed(userAccount.PasswordHash)
            ? userAccount.PasswordHash
            : PasswordHasher.HashPassword(userAccount.PasswordHash);

        command.Parameters.AddWithValue("$username", userAccount.Username);
        command.Parameters.AddWithValue("$role", userAccount.Role);
        command.Parameters.AddWithValue("$passwordHash", hashedPassword);
        command.Parameters.AddWithValue("$isActive", userAccount.IsActive ? 1 : 0);
        command.Parameters.AddWithValue("$originalUsername", originalUsername);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// A name with no matching row affects nothing and does not throw.
    /// </summary>
    public void DeleteUserAccount(string username)
    {
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        command.CommandText = "DELETE FROM UserAccounts WHERE Username = $username;";
        command.Parameters.AddWithValue("$username", username);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Loads every account and takes the first whose name matches ignoring case, so "Admin" and
    /// "admin" find the same row. An unknown name, an inactive account and a wrong password all
    /// return null, so callers cannot tell which check failed. The password is verified only after
    /// the active check passes.
    /// </summary>
    public UserAccount? AuthenticateUser(string username, string password)
    {
        var user = LoadUserAccounts()
            .FirstOrDefault(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase));
        if (user is null || !user.IsActive)
        {
            return null;
        }

        if (!PasswordHasher.VerifyPassword(password, user.PasswordHash))
        {
            return null;
        }

        return user;
    }

    /// <summary>
    /// Takes the same credentials as AuthenticateUser, plus a role that
    /// RolePermissions.CanAuthorizeDiscount accepts. Failing either check returns null; otherwise
    /// the authorizing account is returned.
    /// </summary>
    public UserAccount? AuthorizeDiscount(string username, string password)
    {
        var user = AuthenticateUser(username, password);
        if (user is null || !RolePermissions.CanAuthorizeDiscount(user.Role))
        {
            return null;
        }

        return user;
    }

    /// <summary>
    /// A password under 8 characters throws InvalidOperationException before any connection is
    /// opened: 7 characters fails, 8 passes. The new value is always hashed, with no IsHashed
    /// check, and the same UPDATE resets MustChangePassword to 0. An unknown username updates
    /// nothing and raises no error.
    /// </summary>
    public void ChangePassword(string username, string password)
    {
        if (password.Length < 8)
        {
            throw new InvalidOperationException("Le mot de passe doit contenir au moins 8 caractères.");
        }

        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        command.CommandText = "UPDATE UserAccounts SET PasswordHash = $passwordHash, MustChangePassword = 0 WHERE Username = $username;";
        command.Parameters.AddWithValue("$passwordHash", PasswordHasher.HashPassword(password));
        command.Parameters.AddWithValue("$username", username);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// The cast to long drops any fraction of DiscountPercent, so 12.9 is stored as 12. The dates
    /// are written as yyyy-MM-dd text, which drops the time of day.
    /// </summary>
    public void AddPromotion(Promotion promotion)
    {
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        command.CommandText = """
        INSERT INTO Promotions (Code, Description, DiscountPercent, StartDate, EndDate, IsActive)
        VALUES ($code, $description, $discountPercent, $startDate, $endDate, $isActive);
        """;

        command.Parameters.AddWithValue("$code", promotion.Code);
        command.Parameters.AddWithValue("$description", promotion.Description);
        command.Parameters.AddWithValue("$discountPercent", (long)promotion.DiscountPercent);
        command.Parameters.AddWithValue("$startDate", promotion.StartDate.ToString("yyyy-MM-dd"));
        command.Parameters.AddWithValue("$endDate", promotion.EndDate.ToString("yyyy-MM-dd"));
        command.Parameters.AddWithValue("$isActive", promotion.IsActive ? 1 : 0);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Matched on originalCode so the code itself can be renamed, with the same percent and date
    /// conversions as AddPromotion. An unmatched code changes nothing.
    /// </summary>
    public void UpdatePromotion(string originalCode, Promotion promotion)
    {
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        command.CommandText = """
        UPDATE Promotions
        SET Code = $code,
            Description = $description,
            DiscountPercent = $discountPercent,
            StartDate = $startDate,
            EndDate = $endDate,
            IsActive = $isActive
        WHERE Code = $originalCode;
        """;

        command.Parameters.AddWithValue("$code", promotion.Code);
        command.Parameters.AddWithValue("$description", promotion.Description);
        command.Parameters.AddWithValue("$discountPercent", (long)promotion.DiscountPercent);
        command.Parameters.AddWithValue("$startDate", promotion.StartDate.ToString("yyyy-MM-dd"));
        command.Parameters.AddWithValue("$endDate", promotion.EndDate.ToString("yyyy-MM-dd"));
        command.Parameters.AddWithValue("$isActive", promotion.IsActive ? 1 : 0);
        command.Parameters.AddWithValue("$originalCode", originalCode);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// A code with no matching row affects nothing and does not throw.
    /// </summary>
    public void DeletePromotion(string code)
    {
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        command.CommandText = "DELETE FROM Promotions WHERE Code = $code;";
        command.Parameters.AddWithValue("$code", code);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Flags are written as 1 or 0 to match the "== 1" test in LoadLoyaltyCards. DiscountPercent is
    /// cast to long, so any fraction is dropped.
    /// </summary>
    public void AddLoyaltyCard(LoyaltyCard loyaltyCard)
    {
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        command.CommandText = """
        INSERT INTO LoyaltyCards (CustomerPhone, Points, DiscountPercent, IsActive)
        VALUES ($customerPhone, $points, $discountPercent, $isActive);
        """;

        command.Parameters.AddWithValue("$customerPhone", loyaltyCard.CustomerPhone);
        command.Parameters.AddWithValue("$points", loyaltyCard.Points);
        command.Parameters.AddWithValue("$discountPercent", (long)loyaltyCard.DiscountPercent);
        command.Parameters.AddWithValue("$isActive", loyaltyCard.IsActive ? 1 : 0);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Keyed on originalCustomerPhone, so a card can move to a new phone number in the same
    /// statement that edits its points and discount.
    /// </summary>
    public void UpdateLoyaltyCard(string originalCustomerPhone, LoyaltyCard loyaltyCard)
    {
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        command.CommandText = """
        UPDATE LoyaltyCards
        SET CustomerPhone = $customerPhone,
            Points = $points,
            DiscountPercent = $discountPercent,
            IsActive = $isActive
        WHERE CustomerPhone = $originalCustomerPhone;
        """;

        command.Parameters.AddWithValue("$customerPhone", loyaltyCard.CustomerPhone);
        command.Parameters.AddWithValue("$points", loyaltyCard.Points);
        command.Parameters.AddWithValue("$discountPercent", (long)loyaltyCard.DiscountPercent);
        command.Parameters.AddWithValue("$isActive", loyaltyCard.IsActive ? 1 : 0);
        command.Parameters.AddWithValue("$originalCustomerPhone", originalCustomerPhone);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Deletes by exact phone text; a number with no matching card affects nothing.
    /// </summary>
    public void DeleteLoyaltyCard(string customerPhone)
    {
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        command.CommandText = "DELETE FROM LoyaltyCards WHERE CustomerPhone = $customerPhone;";
        command.Parameters.AddWithValue("$customerPhone", customerPhone);
        command.ExecuteNonQuery();
    }
}
