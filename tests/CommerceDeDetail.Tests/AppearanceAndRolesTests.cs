/*
 * xUnit tests for three features. Appearance preferences default to light and fall back to light
 * on an unknown saved value. Each role sees a fixed set of tabs. Supplier photos are fetched
 * through a local HttpListener. The photo test saves three products, gives one a photo, and serves
 * exactly two requests, returning an image only for a path containing "377A".
 */
using System.Net;
using CommerceDeDetail.Services;

namespace CommerceDeDetail.Tests;

public class AppearanceAndRolesTests
{
    [Fact]
    public void AppearanceIsLightUntilSavedThenWhatWasSaved()
    {
        using var folder = new TestFolder();
        var preferences = new AppearancePreferencesService(folder.File("appearance.txt"));
        // No file has been saved yet, so Load returns the light appearance.
        Assert.Equal(CaisseAppearance.LightCatalogue, preferences.Load());

        preferences.Save(CaisseAppearance.DarkCounter);
        // A new service on the same file reads what the first one saved.
        Assert.Equal(CaisseAppearance.DarkCounter, new AppearancePreferencesService(folder.File("appearance.txt")).Load());
        File.WriteAllText(folder.File("appearance.txt"), "7");
        // "7" is not a known appearance, so Load falls back to light.
        Assert.Equal(CaisseAppearance.LightCatalogue, preferences.Load());
    }

    [Theory]
    [InlineData("Administrateur", "Overview,Products,Caisse,Clients,Achats,Stocks,Security,Rapports,Benefices")]
    [InlineData("Gérant", "Overview,Products,Caisse,Clients,Achats,Stocks,Rapports,Benefices")]
    [InlineData("Caissier", "Caisse,Clients")]
    [InlineData("Stagiaire", "Overview")]
    [InlineData(null, "Overview")]
    public void EachRoleSeesItsTabs(string? role, string visible)
    {
        // This order sets the order of the expected strings. Null and "Stagiaire" both see only
        // Overview.
        string[] tabs = ["Overview", "Products", "Caisse", "Clients", "Achats", "Stocks", "Security", "Rapports", "Benefices"];
        Assert.Equal(visible, string.Join(",", tabs.Where(tab => RolePermissions.CanSeeTab(role, tab))));
    }

    [Fact]
    public async Task SupplierPhotosAreDownloadedForProductsWithoutOneAndKeptOnlyWhenImages()
    {
        using var folder = new TestFolder();
        foreach (var sku in new[] { "A", "B", "C" }) folder.Store.SaveProduct(ProductTests.Robe(sku));
        // Product C already has a photo, so it should not be requested.
        folder.Store.SetProductPhoto("C", [9]);
        var port = TestFolder.FreeLoopbackPort();
        using var server = new HttpListener { Prefixes = { $"http://127.0.0.1:{port}/" } };
        server.Start();
        var requested = new List<string>();
        var serving = Task.Run(async () =>
        {
            // Exactly two requests are served, one for each product without a photo.
            for (var i = 0; i < 2; i++)
            {
                var context = await server.GetContextAsync();
                requested.Add(context.Request.Url!.AbsolutePath);
                var isImage = context.Request.Url.AbsolutePath.Contains("377A");
                // Only the response served as image/png is expected to be stored. The text/html
                // body for the other product is not kept.
                context.Response.ContentType = isImage ? "image/png" : "text/html";
                await context.Response.OutputStream.WriteAsync(isImage ? new byte[] { 1, 2 } : "introuvable"u8.ToArray());
                context.Response.Close();
            }
        });
        using var client = new HttpClient();

        var count = await new ProductImportService(folder.Store).DownloadSupplierPhotosAsync($"http://127.0.0.1:{port}/photos/{{barcode}}.png", client);
        // Waiting for the server task ensures both requests are logged before the list is checked.
        await serving;

        Assert.Equal(1, count);
        // The {barcode} placeholder was replaced by each product's barcode, and C was skipped.
        Assert.Equal(["/photos/377A.png", "/photos/377B.png"], requested);
        var photos = folder.Store.LoadProducts(true).ToDictionary(p => p.Sku, p => p.PhotoData);
        Assert.Equal(new byte[] { 1, 2 }, photos["A"]);
        Assert.Null(photos["B"]);
        Assert.Equal(new byte[] { 9 }, photos["C"]);
        // This address has no placeholder, and the call is expected to throw
        // InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => new ProductImportService(folder.Store).DownloadSupplierPhotosAsync("http://127.0.0.1/photo.png", client));
    }
}
