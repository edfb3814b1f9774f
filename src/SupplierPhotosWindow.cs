/*
 * Builds a WPF window in code with an address box, a download button and a status line. A click
 * disables the button and backs up the database file. It then awaits
 * ProductImportService.DownloadSupplierPhotosAsync with the trimmed address and an HttpClient
 * limited to 20 seconds, shows the count, and calls onImported so the caller can refresh.
 * InvalidOperationException, IOException and SqliteException are shown as status text, and the
 * button is re-enabled in every case.
 */
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using CommerceDeDetail.Services;

namespace CommerceDeDetail;

/// <summary>
/// Downloads the missing product photos from a supplier site, after a backup of the database.
/// </summary>
public sealed class SupplierPhotosWindow : Window
{
    public SupplierPhotosWindow(StoreDataService store, BackupService backupService, Action onImported, CaisseAppearance appearance)
    {
        Title = "Photos des sites fournisseurs";
        Width = 640;
        Height = 300;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        DocumentWindowTheme.Apply(this, appearance);
        var address = new TextBox { Text = "https://", Margin = new Thickness(0, 8, 0, 12) };
        var status = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 12, 0, 0) };
        var download = new Button { Content = "Sauvegarder puis télécharger les photos manquantes", HorizontalAlignment = HorizontalAlignment.Left };
        download.Click += async (_, _) =>
        {
            download.IsEnabled = false;
            try
            {
                // The backup runs first; if it throws, nothing is downloaded.
                status.Text = "Sauvegarde : " + backupService.CreateBackup(store.GetDatabaseFilePath()).FileName + ". Téléchargement…";
                // Each click gets its own client, disposed when the handler ends.
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
                var count = await new ProductImportService(store).DownloadSupplierPhotosAsync(address.Text.Trim(), client);
                status.Text = $"{count} photo(s) importée(s).";
                onImported();
            }
            catch (Exception ex) when (ex is InvalidOperationException or IOException or Microsoft.Data.Sqlite.SqliteException)
            {
                status.Text = ex.Message;
            }
            finally
            {
                // Runs after success or failure, so a new attempt is always possible.
                download.IsEnabled = true;
            }
        };
        var panel = new StackPanel { Margin = new Thickness(24) };
        panel.Children.Add(new TextBlock { Text = "Adresse des images du fournisseur, avec {sku} ou {barcode} (ex. https://fournisseur.example/photos/{sku}.jpg) :", TextWrapping = TextWrapping.Wrap });
        panel.Children.Add(address);
        panel.Children.Add(download);
        panel.Children.Add(status);
        Content = panel;
    }
}
