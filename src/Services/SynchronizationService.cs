namespace CommerceDeDetail.Services;

/// <summary>
/// Keeps the database in step with a cloud folder (one that a sync client shares between shops):
/// backups are exported into it and the newest one found there is imported.
/// </summary>
public sealed class SynchronizationService
{
    private readonly BackupService backupService;
    private readonly string settingsFile;

    public SynchronizationService(BackupService backupService, string settingsFile)
    {
        this.backupService = backupService;
        this.settingsFile = settingsFile;
    }

    public string? LoadCloudFolderPath() =>
        File.Exists(settingsFile) && File.ReadAllText(settingsFile).Trim() is { Length: > 0 } path ? path : null;

    public void SaveCloudFolderPath(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(settingsFile))!);
        File.WriteAllText(settingsFile, path.Trim());
    }

    private string CloudFolder() => LoadCloudFolderPath() is { } folder && Directory.Exists(folder)
        ? folder
        : throw new InvalidOperationException("Choisissez d’abord un dossier cloud existant.");

    public BackupFileEntry ExportToCloud(string databaseFilePath) => backupService.CreateBackup(databaseFilePath, CloudFolder());

    public BackupFileEntry ImportFromCloud(string databaseFilePath)
    {
        var newest = backupService.ListBackups(CloudFolder()).FirstOrDefault()
            ?? throw new InvalidOperationException("Le dossier cloud ne contient aucune sauvegarde.");
        backupService.CreateBackup(databaseFilePath);
        backupService.RestoreBackup(newest.FullPath, databaseFilePath);
        return newest;
    }

    /// <summary>
    /// Imports when the cloud folder holds a backup newer than the local database, else exports.
    /// </summary>
    public string Synchronize(string databaseFilePath)
    {
        var newest = backupService.ListBackups(CloudFolder()).FirstOrDefault();
        return newest is not null && newest.CreatedAt > File.GetLastWriteTime(databaseFilePath)
            ? $"Importé depuis le cloud : {ImportFromCloud(databaseFilePath).FileName}"
            : $"Exporté vers le cloud : {ExportToCloud(databaseFilePath).FileName}";
    }
}
