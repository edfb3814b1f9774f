/*
 * Reads and writes the Products and ProductVariants tables of a SQLite database, and each public
 * method opens its own connection through Execute or Query. Every product read goes through
 * QueryProducts, which maps the sixteen columns of ProductColumns and then a seventeenth photo
 * column. So each SELECT it runs must list the columns in that order and end with PhotoData or
 * NULL. Prices are stored as integers and the VAT rate as a real, and they are converted in both
 * directions here. Variants are separate rows keyed by their own SKU and tied to a product through
 * ProductSku.
 */
using CommerceDeDetail.Models;
using Microsoft.Data.Sqlite;

namespace CommerceDeDetail;

public sealed partial class StoreDataService
{
    /// <summary>
    /// This order fixes the reader indexes 0 to 15 in QueryProducts and the VALUES order in
    /// SaveProduct, so adding or moving a column means changing both.
    /// </summary>
    private const string ProductColumns = "Sku, Name, Barcode, Category, Brand, Gender, Age, Size, Unit, Stock, Threshold, PurchasePrice, UnitPrice, WholesalePrice, VatRate, IsArchived";

    public IReadOnlyList<Product> LoadProducts(bool includePhotos)
    {
        // Without photos, the seventeenth column is the literal NULL, so the mapper sets PhotoData
        // to null and no blob is read.
        return QueryProducts($"SELECT {ProductColumns}, {(includePhotos ? "PhotoData" : "NULL")} FROM Products ORDER BY Name;");
    }

    /// <summary>
    /// Matches the text anywhere in the SKU, name, barcode, category or brand, ignoring case.
    /// </summary>
    public IReadOnlyList<Product> SearchProducts(string text)
    {
        // The text is trimmed and wrapped in %, so " robe " becomes "%robe%", and one parameter
        // serves all five LIKE tests. Empty text becomes "%%", which matches every row with
        // non-null values. A % or _ typed by the user acts as a wildcard. SQLite's LIKE folds case
        // only for ASCII letters by default.
        return QueryProducts(
            $"""
            SELECT {ProductColumns}, NULL FROM Products
            WHERE Sku LIKE $text OR Name LIKE $text OR Barcode LIKE $text OR Category LIKE $text OR Brand LIKE $text
            ORDER BY Name;
            """,
            ("$text", $"%{text.Trim()}%"));
    }

    /// <summary>
    /// Finds the product whose SKU or barcode is the code, or the product of the variant whose SKU
    /// is the code; the product comes with its photo.
    /// </summary>
    public (Product Product, ProductVariant? Variant)? FindProductByCode(string code)
    {
        // Trimming first lets a scanned code with surrounding spaces still match both lookups.
        code = code.Trim();
        // Loads every variant of every product and filters in memory. A hit replaces the code with
        // the variant's parent SKU for the product query below.
        var variant = LoadVariants().FirstOrDefault(v => string.Equals(v.Sku, code, StringComparison.OrdinalIgnoreCase));
        // SKU matching ignores case, but the barcode must match exactly. The Barcode <> '' test
        // keeps products with no barcode from matching an empty code. Example: code "r1-m" equals
        // variant SKU "R1-M" of product "R1", so the query looks for "R1".
        var product = QueryProducts(
            $"SELECT {ProductColumns}, PhotoData FROM Products WHERE Sku = $code COLLATE NOCASE OR (Barcode <> '' AND Barcode = $code) LIMIT 1;",
            ("$code", variant?.ProductSku ?? code)).FirstOrDefault();
        // Null when no product row matches, including a variant whose parent row is missing.
        // Variant is null unless the code was a variant SKU.
        return product is null ? null : (product, variant);
    }

    /// <summary>
    /// Adds the product, or updates the one with the same SKU; the photo is set apart, through
    /// SetProductPhoto.
    /// </summary>
    public void SaveProduct(Product product)
    {
        // An upsert keyed on Sku, which relies on Sku being unique, as SQLite requires for an ON
        // CONFLICT target. PhotoData is in neither list, so updating keeps the stored photo. Text
        // is trimmed, so " A1 " is saved as "A1". Decimal prices are cast to long, which drops any
        // fraction: 1500.75 is stored as 1500.
        Execute(
            $"""
            INSERT INTO Products ({ProductColumns})
            VALUES ($sku, $name, $barcode, $category, $brand, $gender, $age, $size, $unit, $stock, $threshold, $purchasePrice, $unitPrice, $wholesalePrice, $vatRate, $isArchived)
            ON CONFLICT(Sku) DO UPDATE SET
                Name = excluded.Name, Barcode = excluded.Barcode, Category = excluded.Category, Brand = excluded.Brand,
                Gender = excluded.Gender, Age = excluded.Age, Size = excluded.Size, Unit = excluded.Unit,
                Stock = excluded.Stock, Threshold = excluded.Threshold, PurchasePrice = excluded.PurchasePrice,
                UnitPrice = excluded.UnitPrice, WholesalePrice = excluded.WholesalePrice, VatRate = excluded.VatRate,
                IsArchived = excluded.IsArchived;
            """,
            ("$sku", product.Sku.Trim()), ("$name", product.Name.Trim()), ("$barcode", product.Barcode.Trim()),
            ("$category", product.Category.Trim()), ("$brand", product.Brand.Trim()), ("$gender", product.Gender.Trim()),
            ("$age", product.Age.Trim()), ("$size", product.Size.Trim()), ("$unit", product.Unit.Trim()),
            ("$stock", product.Stock), ("$threshold", product.Threshold), ("$purchasePrice", (long)product.PurchasePrice),
            ("$unitPrice", (long)product.UnitPrice), ("$wholesalePrice", (long)product.WholesalePrice),
            ("$vatRate", (double)product.VatRate), ("$isArchived", product.IsArchived ? 1 : 0));
    }

    public void DeleteProduct(string sku)
    {
        // Two statements in one command, run in order: the variants are removed first, then the
        // product row.
        Execute("DELETE FROM ProductVariants WHERE ProductSku = $sku; DELETE FROM Products WHERE Sku = $sku;", ("$sku", sku));
    }

    /// <summary>
    /// Each SKU gets its own command and connection. An empty list changes nothing, and a SKU with
    /// no row updates nothing.
    /// </summary>
    public void SetProductsArchived(IEnumerable<string> skus, bool archived)
    {
        foreach (var sku in skus)
        {
            Execute("UPDATE Products SET IsArchived = $archived WHERE Sku = $sku;", ("$archived", archived ? 1 : 0), ("$sku", sku));
        }
    }

    /// <summary>
    /// A null photo removes it.
    /// </summary>
    public void SetProductPhoto(string sku, byte[]? photo)
    {
        // Null becomes DBNull.Value because the parameter needs it to write SQL NULL.
        Execute("UPDATE Products SET PhotoData = $photo WHERE Sku = $sku;", ("$photo", (object?)photo ?? DBNull.Value), ("$sku", sku));
    }

    public void ApplyProductDetails(IEnumerable<string> skus, ProductDetailsUpdate update)
    {
        // Validation runs once, before any row is touched, so an update it rejects throws with the
        // table unchanged.
        update.Validate();
        foreach (var sku in skus)
        {
            // COALESCE keeps a column whose field is null. With only Gender set to "F", only
            // Gender changes. A field that trims to "" is not null, so it writes an empty string.
            Execute(
                """
                UPDATE Products
                SET Gender = COALESCE($gender, Gender),
                    Size = COALESCE($size, Size),
                    Category = COALESCE($category, Category),
                    Brand = COALESCE($brand, Brand),
                    Unit = COALESCE($unit, Unit)
                WHERE Sku = $sku;
                """,
                ("$gender", (object?)update.Gender?.Trim() ?? DBNull.Value), ("$size", (object?)update.Size?.Trim() ?? DBNull.Value),
                ("$category", (object?)update.Category?.Trim() ?? DBNull.Value), ("$brand", (object?)update.Brand?.Trim() ?? DBNull.Value),
                ("$unit", (object?)update.Unit?.Trim() ?? DBNull.Value), ("$sku", sku));
        }
    }

    /// <summary>
    /// The variants of one product, or of every product when no SKU is given.
    /// </summary>
    public IReadOnlyList<ProductVariant> LoadVariants(string? productSku = null) => Query(
        "SELECT ProductSku, Size, Color, Sku, Stock, PriceAdjustment FROM ProductVariants WHERE $productSku IS NULL OR ProductSku = $productSku ORDER BY Sku;",
        r => new ProductVariant
        {
            ProductSku = r.GetString(0), Size = r.GetString(1), Color = r.GetString(2), Sku = r.GetString(3), Stock = r.GetInt32(4), PriceAdjustment = r.GetInt64(5),
        },
        ("$productSku", (object?)productSku ?? DBNull.Value));

    /// <summary>
    /// A plain INSERT with no conflict clause, so the table's own constraints decide what a
    /// repeated SKU does. Size, Color and Sku are trimmed; ProductSku is stored as given.
    /// </summary>
    public void AddVariant(ProductVariant variant)
    {
        Execute(
            """
            INSERT INTO ProductVariants (ProductSku, Size, Color, Sku, Stock, PriceAdjustment)
            VALUES ($productSku, $size, $color, $sku, $stock, $priceAdjustment);
            """,
            ("$productSku", variant.ProductSku), ("$size", variant.Size.Trim()), ("$color", variant.Color.Trim()),
            ("$sku", variant.Sku.Trim()), ("$stock", variant.Stock), ("$priceAdjustment", (long)variant.PriceAdjustment));
    }

    /// <summary>
    /// Removes only the variant row; the parent product's stock is left unchanged.
    /// </summary>
    public void DeleteVariant(string sku)
    {
        Execute("DELETE FROM ProductVariants WHERE Sku = $sku;", ("$sku", sku));
    }

    /// <summary>
    /// IsArchived is true only for the value 1. VatRate comes back as a double and is cast to
    /// decimal. A non-null column 16 is returned as a blob and cast to byte[].
    /// </summary>
    private IReadOnlyList<Product> QueryProducts(string sql, params (string Name, object Value)[] parameters) => Query(
        sql,
        r => new Product
        {
            Sku = r.GetString(0), Name = r.GetString(1), Barcode = r.GetString(2), Category = r.GetString(3), Brand = r.GetString(4),
            Gender = r.GetString(5), Age = r.GetString(6), Size = r.GetString(7), Unit = r.GetString(8), Stock = r.GetInt32(9),
            Threshold = r.GetInt32(10), PurchasePrice = r.GetInt64(11), UnitPrice = r.GetInt64(12), WholesalePrice = r.GetInt64(13),
            VatRate = (decimal)r.GetDouble(14), IsArchived = r.GetInt32(15) == 1, PhotoData = r.IsDBNull(16) ? null : (byte[])r.GetValue(16),
        },
        parameters);

    /// <summary>
    /// Runs the statements of sql with the given parameters.
    /// </summary>
    private void Execute(string sql, params (string Name, object Value)[] parameters)
    {
        // A new connection for each call, with no transaction, disposed when the method returns.
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using var command = Command(connection, null, sql, parameters);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Every row is mapped into the list before the connection closes, so map must not keep the
    /// reader. No rows gives an empty list.
    /// </summary>
    private List<T> Query<T>(string sql, Func<SqliteDataReader, T> map, params (string Name, object Value)[] parameters)
    {
        var rows = new List<T>();
        using var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        using var command = Command(connection, null, sql, parameters);
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            rows.Add(map(reader));
        }

        return rows;
    }

    /// <summary>
    /// A command with its parameters, in the given transaction when there is one.
    /// </summary>
    private static SqliteCommand Command(SqliteConnection connection, SqliteTransaction? transaction, string sql, params (string Name, object Value)[] parameters)
    {
        // The transaction may be null, which runs the command outside any transaction.
        var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = sql;
        foreach (var (name, value) in parameters)
        {
            // AddWithValue infers the SQLite type from the CLR value, which is why callers pass
            // decimals cast to long or double.
            command.Parameters.AddWithValue(name, value);
        }

        return command;
    }
}
