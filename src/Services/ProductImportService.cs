using System.Net.Http;
using System.Globalization;
using CommerceDeDetail.Models;

namespace CommerceDeDetail.Services;

public sealed record ProductImportResult(int Added, int Updated);

/// <summary>
/// Imports products from a CSV file whose header names Product's fields, and photos from a folder
/// of image files named after a product's SKU or barcode.
/// </summary>
public sealed class ProductImportService
{
    private static readonly string[] ImageExtensions = [".jpg", ".jpeg", ".png", ".bmp", ".gif", ".webp"];
    private readonly StoreDataService store;

    public ProductImportService(StoreDataService store)
    {
        this.store = store;
    }

    /// <summary>
    /// Reads a CSV file separated by ';' or ',' (as its header line shows), with quoted fields.
    /// </summary>
    public ProductImportResult ImportCsv(string path)
    {
        var lines = File.ReadAllLines(path).Where(line => line.Trim().Length > 0).ToList();
        if (lines.Count == 0)
        {
            return new ProductImportResult(0, 0);
        }

        var separator = lines[0].Contains(';') ? ';' : ',';
        var header = SplitCsvLine(lines[0], separator);
        return SaveRows(lines.Skip(1).Select(line =>
        {
            var values = SplitCsvLine(line, separator);
            return (IReadOnlyDictionary<string, string>)header
                .Select((name, index) => (name, value: index < values.Count ? values[index] : string.Empty))
                .Where(pair => pair.name.Length > 0)
                .ToDictionary(pair => pair.name, pair => pair.value, StringComparer.OrdinalIgnoreCase);
        }));
    }

    /// <summary>
    /// Adds each row's product, or updates the one with its SKU; rows without a SKU or name are
    /// skipped.
    /// </summary>
    public ProductImportResult SaveRows(IEnumerable<IReadOnlyDictionary<string, string>> rows)
    {
        var existing = store.LoadProducts(false).Select(p => p.Sku).ToHashSet(StringComparer.OrdinalIgnoreCase);
        int added = 0, updated = 0;
        foreach (var row in rows)
        {
            var product = MapProduct(row);
            if (product.Sku.Length == 0 || product.Name.Length == 0)
            {
                continue;
            }

            store.SaveProduct(product);
            if (existing.Add(product.Sku)) added++; else updated++;
        }

        return new ProductImportResult(added, updated);
    }

    /// <summary>
    /// The one mapping from named columns (Product's property names, in any case) to a Product.
    /// </summary>
    public static Product MapProduct(IReadOnlyDictionary<string, string> row)
    {
        string Text(string name) => row.TryGetValue(name, out var value) ? value.Trim() : string.Empty;
        decimal Number(string name) =>
            decimal.TryParse(Text(name).Replace(',', '.').Replace(" ", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out var value) ? value : 0m;

        return new Product
        {
            Sku = Text(nameof(Product.Sku)),
            Name = Text(nameof(Product.Name)),
            Barcode = Text(nameof(Product.Barcode)),
            Category = Text(nameof(Product.Category)),
            Brand = Text(nameof(Product.Brand)),
            Gender = Text(nameof(Product.Gender)),
            Age = Text(nameof(Product.Age)),
            Size = Text(nameof(Product.Size)),
            Unit = Text(nameof(Product.Unit)),
            Stock = (int)Number(nameof(Product.Stock)),
            Threshold = (int)Number(nameof(Product.Threshold)),
            PurchasePrice = Math.Round(Number(nameof(Product.PurchasePrice))),
            UnitPrice = Math.Round(Number(nameof(Product.UnitPrice))),
            WholesalePrice = Math.Round(Number(nameof(Product.WholesalePrice))),
            VatRate = Number(nameof(Product.VatRate)),
            IsArchived = Text(nameof(Product.IsArchived)) is "1" or "true" or "True" or "oui",
        };
    }

    /// <summary>
    /// Sets the photo of each product whose SKU or barcode names an image file of the folder, and
    /// says how many were set.
    /// </summary>
    public int ImportPhotosFromFolder(string folder)
    {
        var products = store.LoadProducts(false);
        var count = 0;
        foreach (var file in Directory.EnumerateFiles(folder))
        {
            if (!ImageExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()))
            {
                continue;
            }

            var name = Path.GetFileNameWithoutExtension(file).Trim();
            var product = products.FirstOrDefault(p => string.Equals(p.Sku, name, StringComparison.OrdinalIgnoreCase))
                ?? products.FirstOrDefault(p => p.Barcode.Length > 0 && p.Barcode == name);
            if (product is not null)
            {
                store.SetProductPhoto(product.Sku, File.ReadAllBytes(file));
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Downloads the photo of each active product that has none from a supplier site's address
    /// holding {sku} or {barcode}, keeps the answers that are images and says how many.
    /// </summary>
    public async Task<int> DownloadSupplierPhotosAsync(string urlTemplate, HttpClient client)
    {
        if (!urlTemplate.Contains("{sku}") && !urlTemplate.Contains("{barcode}"))
        {
            throw new InvalidOperationException("L’adresse doit contenir {sku} ou {barcode}.");
        }

        var count = 0;
        foreach (var product in store.LoadProducts(true).Where(p => p.PhotoData is null && !p.IsArchived))
        {
            if (urlTemplate.Contains("{barcode}") && product.Barcode.Length == 0) continue;
            var url = urlTemplate.Replace("{sku}", Uri.EscapeDataString(product.Sku)).Replace("{barcode}", Uri.EscapeDataString(product.Barcode));
            try
            {
                using var response = await client.GetAsync(url);
                if (!response.IsSuccessStatusCode || response.Content.Headers.ContentType?.MediaType?.StartsWith("image/") != true) continue;
                store.SetProductPhoto(product.Sku, await response.Content.ReadAsByteArrayAsync());
                count++;
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or UriFormatException or InvalidOperationException)
            {
            }
        }

        return count;
    }

    private static List<string> SplitCsvLine(string line, char separator)
    {
        var values = new List<string>();
        var current = new System.Text.StringBuilder();
        var quoted = false;
        for (var i = 0; i < line.Length; i++)
        {
            var c = line[i];
            if (c == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"')
            {
                current.Append('"');
                i++;
            }
            else if (c == '"')
            {
                quoted = !quoted;
            }
            else if (c == separator && !quoted)
            {
                values.Add(current.ToString().Trim());
                current.Clear();
            }
            else
            {
                current.Append(c);
            }
        }

        values.Add(current.ToString().Trim());
        return values;
    }
}
