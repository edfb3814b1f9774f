namespace CommerceDeDetail.Models;

/// <summary>
/// A catalogue article; prices are whole amounts, PhotoData is null when the product has no photo
/// or was loaded without photos.
/// </summary>
public sealed class Product
{
    public string Sku { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string Barcode { get; set; } = string.Empty;

    public string Category { get; set; } = string.Empty;

    public string Brand { get; set; } = string.Empty;

    public string Gender { get; set; } = string.Empty;

    public string Age { get; set; } = string.Empty;

    public string Size { get; set; } = string.Empty;

    public string Unit { get; set; } = string.Empty;

    public int Stock { get; set; }

    /// <summary>
    /// Low-stock level: the product counts as low once its stock is at or below it.
    /// </summary>
    public int Threshold { get; set; }

    public decimal PurchasePrice { get; set; }

    public decimal UnitPrice { get; set; }

    public decimal WholesalePrice { get; set; }

    public decimal VatRate { get; set; }

    public byte[]? PhotoData { get; set; }

    public bool IsArchived { get; set; }

    public override string ToString() => $"{Name} ({Sku}) — {UnitPrice:N0}";
}

/// <summary>
/// A size and colour of one product, with its own SKU and stock; its price is the product's plus
/// PriceAdjustment.
/// </summary>
public sealed class ProductVariant
{
    public string ProductSku { get; set; } = string.Empty;

    public string Size { get; set; } = string.Empty;

    public string Color { get; set; } = string.Empty;

    public string Sku { get; set; } = string.Empty;

    public int Stock { get; set; }

    public decimal PriceAdjustment { get; set; }
}

/// <summary>
/// Fields to set on several products at once; a null field is left alone.
/// </summary>
public sealed record ProductDetailsUpdate(string? Gender, string? Size, string? Category, string? Brand, string? Unit)
{
    public void Validate()
    {
        if (Gender is null && Size is null && Category is null && Brand is null && Unit is null)
        {
            throw new InvalidOperationException("Cochez au moins un champ à modifier.");
        }
    }
}
