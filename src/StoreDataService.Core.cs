/*
 * Owns the SQLite database. The constructor picks the file, builds the connection string and runs
 * EnsureSchema, and the other methods here open their own connections from that string. Tables are
 * created only when missing, so existing data survives restarts. An administrator account is
 * seeded only while UserAccounts is empty and is flagged to change its password. Customers are
 * updated and deleted by phone. Settings is a key/value table of JSON, used for the company
 * profile and billing details through LoadSetting and SaveSetting.
 */
using System.Text.Json;
using CommerceDeDetail.Models;
using Microsoft.Data.Sqlite;

namespace CommerceDeDetail;

/// <summary>
/// The database file, its schema and the first account. Money is stored as whole units in INTEGER
/// columns and dates as ISO text, as the readers expect.
/// </summary>
public sealed partial class StoreDataService
{
    /// <summary>
    /// These are the seeded account's credentials; EnsureSchema stores only the hash of the
    /// password.
    /// </summary>
    public const string InitialAdminUsername = "admin";
    public const string InitialAdminPassword = "admin1234";

    /// <summary>
    /// Every statement uses IF NOT EXISTS, so running the schema again on an existing file changes
    /// nothing, and a column added here never reaches a table that already exists. Sku and Username
    /// use NOCASE, so lookups on them ignore case. Money columns are INTEGER, while VatRate and the
    /// DiscountPercent of Sales and SuspendedCarts are REAL.
    /// </summary>
    private const string Schema = """
    CREATE TABLE IF NOT EXISTS Settings (Key TEXT PRIMARY KEY, Value TEXT NOT NULL);
    CREATE TABLE IF NOT EXISTS UserAccounts (Id INTEGER PRIMARY KEY, Username TEXT NOT NULL UNIQUE COLLATE NOCASE, Role TEXT NOT NULL, PasswordHash TEXT NOT NULL, IsActive INTEGER NOT NULL DEFAULT 1, MustChangePassword INTEGER NOT NULL DEFAULT 0);
    CREATE TABLE IF NOT EXISTS Promotions (Id INTEGER PRIMARY KEY, Code TEXT NOT NULL UNIQUE, Description TEXT NOT NULL DEFAULT '', DiscountPercent INTEGER NOT NULL DEFAULT 0, StartDate TEXT NOT NULL, EndDate TEXT NOT NULL, IsActive INTEGER NOT NULL DEFAULT 1);
    CREATE TABLE IF NOT EXISTS LoyaltyCards (Id INTEGER PRIMARY KEY, CustomerPhone TEXT NOT NULL UNIQUE, Points INTEGER NOT NULL DEFAULT 0, DiscountPercent INTEGER NOT NULL DEFAULT 0, IsActive INTEGER NOT NULL DEFAULT 1);
    CREATE TABLE IF NOT EXISTS Customers (Id INTEGER PRIMARY KEY, FullName TEXT NOT NULL, Phone TEXT NOT NULL UNIQUE, LoyaltyPoints INTEGER NOT NULL DEFAULT 0, LastVisit TEXT NOT NULL, Segment TEXT NOT NULL DEFAULT 'Standard');
    CREATE TABLE IF NOT EXISTS Suppliers (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL UNIQUE, Phone TEXT NOT NULL DEFAULT '', Contact TEXT NOT NULL DEFAULT '', Email TEXT NOT NULL DEFAULT '', Address TEXT NOT NULL DEFAULT '', PaymentTerms TEXT NOT NULL DEFAULT '');
    CREATE TABLE IF NOT EXISTS Purchases (Id INTEGER PRIMARY KEY, Reference TEXT NOT NULL UNIQUE, SupplierId INTEGER NOT NULL DEFAULT 0, SupplierName TEXT NOT NULL, PurchasedAt TEXT NOT NULL, TotalAmount INTEGER NOT NULL DEFAULT 0, Status TEXT NOT NULL DEFAULT '', Details TEXT NOT NULL DEFAULT '');
    CREATE TABLE IF NOT EXISTS StockMovements (Id INTEGER PRIMARY KEY, ProductName TEXT NOT NULL, MovementType TEXT NOT NULL, Quantity INTEGER NOT NULL, OccurredAt TEXT NOT NULL, Reference TEXT NOT NULL DEFAULT '');
    CREATE TABLE IF NOT EXISTS Products (Id INTEGER PRIMARY KEY, Sku TEXT NOT NULL UNIQUE COLLATE NOCASE, Name TEXT NOT NULL, Barcode TEXT NOT NULL DEFAULT '', Category TEXT NOT NULL DEFAULT '', Brand TEXT NOT NULL DEFAULT '', Gender TEXT NOT NULL DEFAULT '', Age TEXT NOT NULL DEFAULT '', Size TEXT NOT NULL DEFAULT '', Unit TEXT NOT NULL DEFAULT '', Stock INTEGER NOT NULL DEFAULT 0, Threshold INTEGER NOT NULL DEFAULT 0, PurchasePrice INTEGER NOT NULL DEFAULT 0, UnitPrice INTEGER NOT NULL DEFAULT 0, WholesalePrice INTEGER NOT NULL DEFAULT 0, VatRate REAL NOT NULL DEFAULT 0, PhotoData BLOB, IsArchived INTEGER NOT NULL DEFAULT 0);
    CREATE TABLE IF NOT EXISTS ProductVariants (Id INTEGER PRIMARY KEY, ProductSku TEXT NOT NULL, Size TEXT NOT NULL DEFAULT '', Color TEXT NOT NULL DEFAULT '', Sku TEXT NOT NULL UNIQUE COLLATE NOCASE, Stock INTEGER NOT NULL DEFAULT 0, PriceAdjustment INTEGER NOT NULL DEFAULT 0);
    CREATE TABLE IF NOT EXISTS Sales (Id INTEGER PRIMARY KEY, ReceiptNumber TEXT NOT NULL UNIQUE, SoldAt TEXT NOT NULL, Cashier TEXT NOT NULL, CustomerPhone TEXT NOT NULL DEFAULT '', PaymentMethod TEXT NOT NULL, Total INTEGER NOT NULL, DiscountAmount INTEGER NOT NULL DEFAULT 0, DiscountPercent REAL NOT NULL DEFAULT 0, DiscountReason TEXT NOT NULL DEFAULT '', IsCancelled INTEGER NOT NULL DEFAULT 0);
    CREATE TABLE IF NOT EXISTS SaleItems (Id INTEGER PRIMARY KEY, ReceiptNumber TEXT NOT NULL, Sku TEXT NOT NULL, VariantSku TEXT NOT NULL DEFAULT '', ProductName TEXT NOT NULL, Quantity INTEGER NOT NULL, UnitPrice INTEGER NOT NULL, UnitCost INTEGER NOT NULL DEFAULT 0);
    CREATE TABLE IF NOT EXISTS SalePayments (Id INTEGER PRIMARY KEY, ReceiptNumber TEXT NOT NULL, Method TEXT NOT NULL, Amount INTEGER NOT NULL, Reference TEXT NOT NULL DEFAULT '');
    CREATE TABLE IF NOT EXISTS SalesReturns (Id INTEGER PRIMARY KEY, ReturnNumber TEXT NOT NULL UNIQUE, ReceiptNumber TEXT NOT NULL, Sku TEXT NOT NULL, VariantSku TEXT NOT NULL DEFAULT '', Quantity INTEGER NOT NULL, Amount INTEGER NOT NULL, Type TEXT NOT NULL, Reason TEXT NOT NULL DEFAULT '', Cashier TEXT NOT NULL, OccurredAt TEXT NOT NULL);
    CREATE TABLE IF NOT EXISTS StoreCredits (Id INTEGER PRIMARY KEY, Code TEXT NOT NULL UNIQUE, OriginalAmount INTEGER NOT NULL, Balance INTEGER NOT NULL, SourceReturnNumber TEXT NOT NULL, CreatedAt TEXT NOT NULL);
    CREATE TABLE IF NOT EXISTS SuspendedCarts (Id INTEGER PRIMARY KEY, Label TEXT NOT NULL, CustomerPhone TEXT, DiscountPercent REAL NOT NULL DEFAULT 0, DiscountReason TEXT NOT NULL DEFAULT '', Cashier TEXT NOT NULL DEFAULT '', CreatedAt TEXT NOT NULL, Items TEXT NOT NULL);
    CREATE TABLE IF NOT EXISTS CashSessions (Id INTEGER PRIMARY KEY, OpenedAt TEXT NOT NULL, OpenedBy TEXT NOT NULL, OpeningFloat INTEGER NOT NULL, ClosedAt TEXT, ClosingAmount INTEGER, ExpectedAmount INTEGER);
    CREATE TABLE IF NOT EXISTS CashMovements (Id INTEGER PRIMARY KEY, SessionId INTEGER NOT NULL, Type TEXT NOT NULL, Amount INTEGER NOT NULL, Reason TEXT NOT NULL DEFAULT '', Cashier TEXT NOT NULL DEFAULT '', OccurredAt TEXT NOT NULL);
    CREATE TABLE IF NOT EXISTS AuditLogs (Id INTEGER PRIMARY KEY, OccurredAt TEXT NOT NULL, Username TEXT NOT NULL, Action TEXT NOT NULL, Details TEXT NOT NULL DEFAULT '');
    """;

    private readonly string databaseFilePath;
    /// <summary>
    /// Shared by every part of the class; each method opens and disposes its own connection from
    /// it.
    /// </summary>
    private string ConnectionString { get; }

    /// <summary>
    /// With no folder given, uses CommerceDeDetail under the per-user local application data folder.
    /// </summary>
    public StoreDataService(string? dataDirectory = null)
    {
        dataDirectory ??= Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "CommerceDeDetail");
        // Makes sure the chosen or default folder exists, since CreateDirectory does nothing when
        // it is already there.
        Directory.CreateDirectory(dataDirectory);
        databaseFilePath = Path.Combine(dataDirectory, "commerce.db");
        // The builder sets only DataSource, so the default read-write-create mode makes the file
        // on first open.
        ConnectionString = new SqliteConnectionStringBuilder { DataSource = databaseFilePath }.ToString();
        EnsureSchema();
    }

    public string GetDatabaseFilePath() => databaseFilePath;

    /// <summary>
    /// Creates the missing tables, and the first account when there is none, so that the program
    /// can always be entered.
    /// </summary>
    public void EnsureSchema()
    {
        // One command object is reused: first for the schema text, then for the seed insert with
        // its parameters.
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();

        using var command = connection.CreateCommand();
        command.CommandText = Schema;
        command.ExecuteNonQuery();

        // INSERT ... SELECT ... WHERE NOT EXISTS adds the account only when the table has no rows.
        // Once any account exists, a renamed or deactivated admin is never recreated.
        command.CommandText = """
        INSERT INTO UserAccounts (Username, Role, PasswordHash, IsActive, MustChangePassword)
        SELECT $username, 'Administrateur', $passwordHash, 1, 1
        WHERE NOT EXISTS (SELECT 1 FROM UserAccounts);
        """;
        command.Parameters.AddWithValue("$username", InitialAdminUsername);
        // The password is hashed on every call, even when no row is inserted.
        command.Parameters.AddWithValue("$passwordHash", PasswordHasher.HashPassword(InitialAdminPassword));
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// The empty original phone is bound, but the INSERT does not use it.
    /// </summary>
    public void AddCustomer(Customer customer) => Execute(
        "INSERT INTO Customers (FullName, Phone, LoyaltyPoints, LastVisit, Segment) VALUES ($fullName, $phone, $loyaltyPoints, $lastVisit, $segment);",
        CustomerParameters(customer, string.Empty));

    /// <summary>
    /// Matches on the old phone so the phone itself can change; because Phone is UNIQUE, changing
    /// it to another customer's number fails.
    /// </summary>
    public void UpdateCustomer(string originalPhone, Customer customer) => Execute(
        """
        UPDATE Customers
        SET FullName = $fullName, Phone = $phone, LoyaltyPoints = $loyaltyPoints, LastVisit = $lastVisit, Segment = $segment
        WHERE Phone = $originalPhone;
        """,
        CustomerParameters(customer, originalPhone));

    public void DeleteCustomer(string phone) => Execute("DELETE FROM Customers WHERE Phone = $phone;", ("$phone", phone));

    /// <summary>
    /// LastVisit is stored as a date only, yyyy-MM-dd, and a null segment becomes Standard.
    /// </summary>
    private static (string, object)[] CustomerParameters(Customer customer, string originalPhone) =>
    [
        ("$fullName", customer.FullName), ("$phone", customer.Phone), ("$loyaltyPoints", customer.LoyaltyPoints),
        ("$lastVisit", customer.LastVisit.ToString("yyyy-MM-dd")), ("$segment", customer.Segment ?? "Standard"), ("$originalPhone", originalPhone)
    ];

    /// <summary>
    /// A missing setting yields a new default profile.
    /// </summary>
    public CompanyProfile LoadCompanyProfile() => LoadSetting<CompanyProfile>("company-profile") ?? new CompanyProfile();

    public void SaveCompanyProfile(CompanyProfile profile) => SaveSetting("company-profile", profile);

    /// <summary>
    /// Keys are "company" or "customer:" followed by the phone; a key never saved gives empty details.
    /// </summary>
    public BillingDetails LoadBillingDetails(string key) => LoadSetting<BillingDetails>("billing:" + key) ?? new BillingDetails();

    public void SaveBillingDetails(string key, BillingDetails details) => SaveSetting("billing:" + key, details);

    /// <summary>
    /// A missing key gives default(T), which is null for these classes, so the callers supply
    /// defaults.
    /// </summary>
    private T? LoadSetting<T>(string key) =>
        Query("SELECT Value FROM Settings WHERE Key = $key;", r => JsonSerializer.Deserialize<T>(r.GetString(0)), ("$key", key)).FirstOrDefault();

    /// <summary>
    /// Upsert on Key, so saving replaces the previous JSON value.
    /// </summary>
    private void SaveSetting<T>(string key, T value) => Execute(
        "INSERT INTO Settings (Key, Value) VALUES ($key, $value) ON CONFLICT(Key) DO UPDATE SET Value = excluded.Value;",
        ("$key", key), ("$value", JsonSerializer.Serialize(value)));
}
