/*
 * Checks the product catalogue: saving and updating by SKU, photos, search, archiving, variants,
 * bulk detail updates, CSV import, photo import from a folder, and the category filter choices.
 * Robe builds the product the other test classes also use: barcode "377" plus the SKU, stock 10,
 * threshold 2, cost 3000, price 5000 and 18 % VAT. Each test works on its own TestFolder store.
 */
using CommerceDeDetail.Models;
using CommerceDeDetail.Services;

namespace CommerceDeDetail.Tests;

public class ProductTests
{
    internal static Product Robe(string sku = "R1", string name = "Robe", int stock = 10) => new()
    {
        Sku = sku, Name = name, Barcode = "377" + sku, Category = "Robes", Gender = "Femme",
        Stock = stock, Threshold = 2, PurchasePrice = 3000, UnitPrice = 5000, VatRate = 18
    };

    [Fact]
    public void ProductIsSavedUpdatedBySkuAndLoadedWithOrWithoutItsPhoto()
    {
        using var folder = new TestFolder();
        var store = folder.Store;
        store.SaveProduct(Robe());
        store.SetProductPhoto("R1", [1, 2, 3]);
        // The lower-case "r1" updates the saved R1 instead of adding a second product, so SKUs
        // match without regard to case.
        var update = Robe("r1", "Robe longue", 7);
        store.SaveProduct(update);

        var withPhoto = Assert.Single(store.LoadProducts(true));
        Assert.Equal(("Robe longue", 7, 5000m, 18m), (withPhoto.Name, withPhoto.Stock, withPhoto.UnitPrice, withPhoto.VatRate));
        // Saving the product again leaves the earlier photo in place.
        Assert.Equal(new byte[] { 1, 2, 3 }, withPhoto.PhotoData);
        // LoadProducts(false) leaves PhotoData null; passing true reads the bytes.
        Assert.Null(store.LoadProducts(false)[0].PhotoData);
        // Setting the photo to null clears it.
        store.SetProductPhoto("R1", null);
        Assert.Null(store.LoadProducts(true)[0].PhotoData);
        store.DeleteProduct("R1");
        Assert.Empty(store.LoadProducts(false));
    }

    [Fact]
    public void SearchMatchesNameSkuBarcodeAndCategoryIgnoringCase()
    {
        using var folder = new TestFolder();
        folder.Store.SaveProduct(Robe());
        folder.Store.SaveProduct(new Product { Sku = "C1", Name = "Chemise", Category = "Hauts" });

        // Search matches part of the name, the category or the barcode, ignoring case.
        Assert.Equal("R1", Assert.Single(folder.Store.SearchProducts("ROB")).Sku);
        Assert.Equal("C1", Assert.Single(folder.Store.SearchProducts("haut")).Sku);
        Assert.Equal("R1", Assert.Single(folder.Store.SearchProducts("377R")).Sku);
    }

    [Fact]
    public void SeveralProductsAreArchivedAndReactivated()
    {
        using var folder = new TestFolder();
        foreach (var sku in new[] { "A", "B", "C" }) folder.Store.SaveProduct(Robe(sku));

        // Archiving takes a list of SKUs and a flag. Archived products still come back from
        // LoadProducts(false).
        folder.Store.SetProductsArchived(["A", "B"], true);
        Assert.Equal(["A", "B"], folder.Store.LoadProducts(false).Where(p => p.IsArchived).Select(p => p.Sku).Order());
        folder.Store.SetProductsArchived(["A"], false);
        Assert.Equal("B", Assert.Single(folder.Store.LoadProducts(false), p => p.IsArchived).Sku);
    }

    [Fact]
    public void VariantsAreAddedFoundByCodeAndDeleted()
    {
        using var folder = new TestFolder();
        var store = folder.Store;
        store.SaveProduct(Robe());
        store.AddVariant(new ProductVariant { ProductSku = "R1", Size = "M", Color = "Bleu", Sku = "R1-M", Stock = 4, PriceAdjustment = 500 });

        var variant = Assert.Single(store.LoadVariants("R1"));
        Assert.Equal(("M", "Bleu", 4, 500m), (variant.Size, variant.Color, variant.Stock, variant.PriceAdjustment));
        // FindProductByCode accepts a variant SKU in any case and returns the product with that
        // variant. A barcode also finds the product, and an unknown code returns null.
        var found = store.FindProductByCode("r1-m");
        Assert.Equal(("R1", "R1-M"), (found?.Product.Sku, found?.Variant?.Sku));
        Assert.Equal("R1", store.FindProductByCode("377R1")?.Product.Sku);
        Assert.Null(store.FindProductByCode("inconnu"));
        store.DeleteVariant("R1-M");
        Assert.Empty(store.LoadVariants("R1"));
    }

    [Fact]
    public void DetailsUpdateSetsOnlyTheTickedFieldsOfEachProduct()
    {
        using var folder = new TestFolder();
        folder.Store.SaveProduct(Robe("A"));
        folder.Store.SaveProduct(Robe("B"));

        // Null fields are left unchanged (Gender stays Femme), while an empty string is written
        // and clears Unit.
        folder.Store.ApplyProductDetails(["A", "B"], new ProductDetailsUpdate(null, "L", "Soirée", null, ""));
        Assert.All(folder.Store.LoadProducts(false), p => Assert.Equal(("Femme", "L", "Soirée", ""), (p.Gender, p.Size, p.Category, p.Unit)));
        // An update with every field null would change nothing, and Validate refuses it.
        Assert.Throws<InvalidOperationException>(() => new ProductDetailsUpdate(null, null, null, null, null).Validate());
    }

    [Fact]
    public void CsvImportAddsNewProductsAndUpdatesBySku()
    {
        using var folder = new TestFolder();
        folder.Store.SaveProduct(Robe());
        // The header is matched without regard to case and may carry extra empty columns. A quoted
        // field may contain the separator.
        File.WriteAllLines(folder.File("produits.csv"),
        [
            "sku;Name;Barcode;UnitPrice;Stock;Category;;",
            "r1;\"Robe; rouge\";377R1;5 500;3;Robes",
            "P2;Pantalon;;4000,00;8;Bas",
            ";Sans SKU;;1;1;",
        ]);

        // Worked values: "5 500" reads as 5500 and "4000,00" as 4000. "r1" updates R1, P2 is new,
        // and the row without a SKU is skipped, giving one added and one updated product.
        var result = new ProductImportService(folder.Store).ImportCsv(folder.File("produits.csv"));

        Assert.Equal(new ProductImportResult(1, 1), result);
        var products = folder.Store.LoadProducts(false).ToDictionary(p => p.Sku);
        Assert.Equal(("Robe; rouge", 5500m, 3), (products["R1"].Name, products["R1"].UnitPrice, products["R1"].Stock));
        Assert.Equal(("Pantalon", 4000m, "Bas"), (products["P2"].Name, products["P2"].UnitPrice, products["P2"].Category));
    }

    [Fact]
    public void FolderPhotosAreMatchedBySkuOrBarcode()
    {
        using var folder = new TestFolder();
        folder.Store.SaveProduct(Robe("A"));
        folder.Store.SaveProduct(Robe("B"));
        var photos = Directory.CreateDirectory(folder.File("photos")).FullName;
        // Photo files match a SKU by file name without regard to case (a.JPG → A) or a barcode
        // (377B.png → B). Z.png has no product and B.txt is not an image, so only two are
        // imported.
        File.WriteAllBytes(Path.Combine(photos, "a.JPG"), [1]);
        File.WriteAllBytes(Path.Combine(photos, "377B.png"), [2]);
        File.WriteAllBytes(Path.Combine(photos, "Z.png"), [3]);
        File.WriteAllText(Path.Combine(photos, "B.txt"), "pas une image");

        Assert.Equal(2, new ProductImportService(folder.Store).ImportPhotosFromFolder(photos));
        var products = folder.Store.LoadProducts(true).ToDictionary(p => p.Sku);
        Assert.Equal(new byte[] { 1 }, products["A"].PhotoData);
        Assert.Equal(new byte[] { 2 }, products["B"].PhotoData);
    }

    [Fact]
    public void FilterChoicesStartWithAllThenDistinctTrimmedValues()
    {
        // Values are trimmed, blanks are dropped and duplicates that differ only in case are
        // merged, then sorted. A null value with the given label comes first.
        var choices = CaisseProductFilters.Choices(["Robe ", "robe", "", "  ", "Jupe"], "Toutes catégories");

        Assert.Equal([null, "Jupe", "Robe"], choices.Select(c => c.Value));
        Assert.Equal("Toutes catégories", choices[0].ToString());
    }
}
