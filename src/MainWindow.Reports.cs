/*
 * Handles the reports and backup panels. Each action reads the database path from storeDataService
 * on every use, calls a service with it, writes the result to a status text and usually calls
 * ReloadReports, which refreshes the backup list, the audit grid and the API status. Restore and
 * reset replace the data, so they also refresh the dashboard. Each cloud action first saves the
 * folder path typed in the box, so the service works with what the user currently sees.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace CommerceDeDetail;

/// <summary>
/// The Rapports tab and the till's backup tab: report export, backups, reset, cloud folder,
/// local API, web catalogue and audit log.
/// </summary>
public partial class MainWindow
{
    private string DatabasePath => storeDataService.GetDatabaseFilePath();

    private void ReloadReports()
    {
        // Refills the existing collection in place rather than replacing it, so anything already
        // holding backupFiles sees the new list.
        backupFiles.Clear();
        foreach (var backup in backupService.ListBackups()) backupFiles.Add(backup);
        BackupFilesText.Text = $"{backupFiles.Count} sauvegarde(s) dans {backupService.BackupFolder}";
        AuditLogsGrid.ItemsSource = storeDataService.LoadAuditLogs();
        BackendStatusText.Text = backendApiService.IsRunning ? $"API locale démarrée sur {backendApiService.BaseUrl}" : "API locale arrêtée";
    }

    private void ExportReport_Click(object sender, RoutedEventArgs e) => Run("Rapport", () =>
        ExportStatusText.Text = "Rapport exporté : " + reportExportService.ExportSalesReport(storeDataService.LoadAllSales(), storeDataService.LoadSalesReturns()));

    private void CreateBackup_Click(object sender, RoutedEventArgs e) => Run("Sauvegarde", () =>
    {
        var backup = backupService.CreateBackup(DatabasePath);
        // Both the Rapports panel and the till's backup panel show the same message; the reload
        // then makes the new file appear in the list.
        BackupStatusText.Text = CashBackupStatusText.Text = "Sauvegarde créée : " + backup.FileName;
        ReloadReports();
    });

    /// <summary>
    /// Restores the backup chosen in the list beside the button that was clicked.
    /// </summary>
    private void RestoreBackup_Click(object sender, RoutedEventArgs e)
    {
        // The clicked button's parent must be a Panel or the cast throws. If that panel holds the
        // till combo, that combo is used, and any other button falls back to BackupFilesCombo.
        var combo = ((Panel)((Button)sender).Parent).Children.Contains(CashBackupFilesCombo) ? CashBackupFilesCombo : BackupFilesCombo;
        // With nothing selected the click does nothing, with no message.
        if (combo.SelectedItem is not BackupFileEntry backup) return;
        if (MessageBox.Show(this, $"Remplacer toutes les données par la sauvegarde {backup.FileName} ?", "Restauration", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
        Run("Restauration", () =>
        {
            backupService.RestoreBackup(backup.FullPath, DatabasePath);
            // The entry is written after the restore so it lands in the restored data rather than
            // in the data it just replaced.
            storeDataService.AddAuditLog(CashierName, "Restauration", backup.FileName);
            BackupStatusText.Text = CashBackupStatusText.Text = "Sauvegarde restaurée : " + backup.FileName;
            ReloadReports();
            ReloadDashboard();
        });
    }

    private void ResetDatabase_Click(object sender, RoutedEventArgs e)
    {
        if (MessageBox.Show(this, "Effacer toutes les données ? Seul le compte admin initial sera recréé.", "Réinitialisation", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
        storeDataService.ResetDatabase();
        // Logged after the reset for the same reason, so the entry survives the wipe.
        storeDataService.AddAuditLog(CashierName, "Réinitialisation", "Données effacées");
        ReloadReports();
        ReloadDashboard();
    }

    private void SaveCloudFolder()
    {
        // A blank or whitespace-only box leaves the stored path unchanged; otherwise the text is
        // saved as typed, untrimmed.
        if (CloudFolderPathBox.Text.Trim().Length > 0) synchronizationService.SaveCloudFolderPath(CloudFolderPathBox.Text);
    }

    private void Synchronize_Click(object sender, RoutedEventArgs e) => Run("Synchronisation", () =>
    {
        SaveCloudFolder();
        SyncStatusText.Text = synchronizationService.Synchronize(DatabasePath);
        ReloadReports();
    });

    private void BrowseCloudFolder_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFolderDialog { Title = "Dossier cloud partagé" };
        // ShowDialog returns bool?, so both cancel (false) and null leave the box untouched.
        if (dialog.ShowDialog(this) != true) return;
        CloudFolderPathBox.Text = dialog.FolderName;
        SaveCloudFolder();
    }

    private void ExportToCloud_Click(object sender, RoutedEventArgs e) => Run("Cloud", () =>
    {
        SaveCloudFolder();
        // No reload here because exporting does not change local data, unlike the import below.
        CloudSyncStatusText.Text = "Exporté : " + synchronizationService.ExportToCloud(DatabasePath).FileName;
    });

    private void ImportFromCloud_Click(object sender, RoutedEventArgs e) => Run("Cloud", () =>
    {
        SaveCloudFolder();
        CloudSyncStatusText.Text = "Importé : " + synchronizationService.ImportFromCloud(DatabasePath).FileName;
        ReloadReports();
    });

    private void StartBackend_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            backendApiService.Start();
        }
        catch (System.Net.HttpListenerException ex)
        {
            // Only listener failures are caught, and the reload below runs either way so the
            // status line shows whether the API actually started.
            ShowError("API locale", ex);
        }

        ReloadReports();
    }

    private void StopBackend_Click(object sender, RoutedEventArgs e)
    {
        backendApiService.Stop();
        ReloadReports();
    }

    /// <summary>
    /// The status text is set only once the health check finishes, so it stays unchanged until
    /// then.
    /// </summary>
    private async void CheckBackend_Click(object sender, RoutedEventArgs e) =>
        BackendStatusText.Text = await backendApiService.CheckHealthAsync() ? $"API locale en service sur {backendApiService.BaseUrl}" : "API locale injoignable";

    private void GenerateCatalog_Click(object sender, RoutedEventArgs e) => Run("Catalogue", () =>
        CatalogStatusText.Text = "Catalogue généré : " + ecommerceCatalogService.Generate(storeDataService.LoadProducts(true), storeDataService.LoadCompanyProfile().Name));

    private void OpenCatalog_Click(object sender, RoutedEventArgs e)
    {
        // If the file is missing, the generate handler is called first with the same arguments, so
        // Open always has a catalogue to show.
        if (!File.Exists(ecommerceCatalogService.CatalogPath)) GenerateCatalog_Click(sender, e);
        ecommerceCatalogService.Open();
    }
}
