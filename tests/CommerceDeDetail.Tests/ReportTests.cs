/*
 * Checks the file-based services around the store: backups, the sales CSV export, cloud-folder
 * synchronisation, the local HTTP API and the HTML catalogue. Backup and synchronisation work on
 * the database file from GetDatabaseFilePath and replace it whole, so the product list read
 * afterwards shows which copy won.
 */
using CommerceDeDetail.Models;
using CommerceDeDetail.Services;

namespace CommerceDeDetail.Tests;

public class ReportTests
{
    [Fact]
    public void BackupIsMadeListedAndRestoredOverLaterChanges()
    {
        using var folder = new TestFolder();
        var backups = new BackupService(folder.File("Backups"));
        folder.Store.SaveProduct(ProductTests.Robe("A"));
        // The backup copies the database as it is now, so the later save of B is lost when the
        // backup is restored.
        var backup = backups.CreateBackup(folder.Store.GetDatabaseFilePath());
        folder.Store.SaveProduct(ProductTests.Robe("B"));

        Assert.Equal(backup, Assert.Single(backups.ListBackups()));
        backups.RestoreBackup(backup.FullPath, folder.Store.GetDatabaseFilePath());
        Assert.Equal("A", Assert.Single(folder.Store.LoadProducts(false)).Sku);
    }

    [Fact]
    public void SalesReportHasOneRowPerSaleWithItsReturns()
    {
        using var folder = new TestFolder();
        SaleTests.Stock(folder.Store);
        var sale = folder.Store.RecordSale(SaleTests.Draft(new SalePayment("Espèces", 15000)));
        folder.Store.ReturnSale(sale.ReceiptNumber, "R1", 1, false, "", "awa");

        var path = new ReportExportService(folder.File("Reports")).ExportSalesReport(folder.Store.LoadAllSales(), folder.Store.LoadSalesReturns());

        var lines = File.ReadAllLines(path);
        Assert.Equal("Ticket;Date;Caissier;Paiement;Remise;Total;Annulé;Retours", lines[0]);
        // There is one row per sale, with discount 500, total 15000, not cancelled, and 4839 in
        // returns summed from the sales returns passed in.
        Assert.EndsWith(";awa;Espèces;500;15000;non;4839", Assert.Single(lines.Skip(1)));
    }

    [Fact]
    public void CloudFolderExportsImportsAndSynchronizesTheNewerSide()
    {
        using var folder = new TestFolder();
        var database = folder.Store.GetDatabaseFilePath();
        var sync = new SynchronizationService(new BackupService(folder.File("Backups")), folder.File("cloud.txt"));
        Assert.Null(sync.LoadCloudFolderPath());
        // With no cloud folder saved yet, export throws.
        Assert.Throws<InvalidOperationException>(() => sync.ExportToCloud(database));
        sync.SaveCloudFolderPath(Directory.CreateDirectory(folder.File("Cloud")).FullName);

        folder.Store.SaveProduct(ProductTests.Robe("A"));
        sync.ExportToCloud(database);
        folder.Store.SaveProduct(ProductTests.Robe("B"));
        // Import copies the cloud file over the local database, so B, saved after the export, is
        // gone.
        sync.ImportFromCloud(database);
        Assert.Equal("A", Assert.Single(folder.Store.LoadProducts(false)).Sku);

        folder.Store.SaveProduct(ProductTests.Robe("C"));
        // Synchronize compares the local file's last write time with the cloud copy; a newer local
        // file is exported.
        File.SetLastWriteTime(database, DateTime.Now.AddMinutes(1));
        Assert.StartsWith("Exporté", sync.Synchronize(database));
        File.SetLastWriteTime(database, DateTime.Now.AddMinutes(-5));
        folder.Store.DeleteProduct("C");
        // Deleting C writes the database and updates its time, so the time is set back again to
        // make the local side older. The import then restores the exported copy with A and C.
        File.SetLastWriteTime(database, DateTime.Now.AddMinutes(-5));
        Assert.StartsWith("Importé", sync.Synchronize(database));
        Assert.Equal(2, folder.Store.LoadProducts(false).Count);
    }

    [Fact]
    public async Task LocalApiAnswersHealthAndCatalogueOnLoopbackThenStops()
    {
        using var folder = new TestFolder();
        folder.Store.SaveProduct(ProductTests.Robe("A"));
        folder.Store.SaveProduct(ProductTests.Robe("Z"));
        folder.Store.SetProductsArchived(["Z"], true);
        // The API listens on a free loopback port, and "products" is appended straight onto
        // BaseUrl.
        var port = TestFolder.FreeLoopbackPort();
        var api = new BackendApiService(folder.Store, port);

        api.Start();
        Assert.True(await api.CheckHealthAsync());
        using var client = new HttpClient();
        var json = await client.GetStringAsync(api.BaseUrl + "products");
        api.Stop();

        // The products endpoint lists active products only. After Stop, the health check reports
        // false.
        Assert.Contains("\"Sku\":\"A\"", json);
        Assert.DoesNotContain("\"Sku\":\"Z\"", json);
        Assert.False(await api.CheckHealthAsync());
    }

    [Fact]
    public void CataloguePageListsActiveProductsOnly()
    {
        using var folder = new TestFolder();
        var products = new[] { new Product { Sku = "A", Name = "Robe <soie>", UnitPrice = 5000, Stock = 2, PhotoData = [1] }, new Product { Sku = "B", Name = "Ancienne", IsArchived = true } };

        // Generate returns the path of the page it wrote. Names are HTML-encoded, photos are
        // embedded as base64 data URIs, and archived products are left out.
        var html = File.ReadAllText(new EcommerceCatalogService(folder.File("Catalog")).Generate(products, "Boutique"));

        Assert.Contains("Robe &lt;soie&gt;", html);
        Assert.Contains("data:image;base64,AQ==", html);
        Assert.Contains("En stock : 2", html);
        Assert.DoesNotContain("Ancienne", html);
    }
}
