using Microsoft.Data.Sqlite;

namespace CommerceDeDetail;

public sealed record BackupFileEntry(string FileName, string FullPath, DateTime CreatedAt)
{
    public override string ToString() => $"{CreatedAt:dd/MM/yyyy HH:mm:ss} — {FileName}";
}

/// <summary>
/// Copies of the database made with SQLite's own backup, which is safe while the program runs.
/// </summary>
public sealed class BackupService
{
    public BackupService(string backupFolder)
    {
        BackupFolder = backupFolder;
    }

    public string BackupFolder { get; }

    public BackupFileEntry CreateBackup(string databaseFilePath, string? folder = null)
    {
        folder ??= BackupFolder;
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, $"commerce-{DateTime.Now:yyyyMMdd-HHmmss-fff}.db");
        Copy(databaseFilePath, path);
        return Entry(path);
    }

    public IReadOnlyList<BackupFileEntry> ListBackups(string? folder = null)
    {
        folder ??= BackupFolder;
        return Directory.Exists(folder)
            ? Directory.EnumerateFiles(folder, "*.db").Select(Entry).OrderByDescending(b => b.CreatedAt).ToList()
            : [];
    }

    public void RestoreBackup(string backupFilePath, string databaseFilePath) => Copy(backupFilePath, databaseFilePath);

    private static void Copy(string sourcePath, string targetPath)
    {
        SqliteConnection.ClearAllPools();
        using (var source = new SqliteConnection($"Data Source={sourcePath};Mode=ReadOnly;Pooling=False"))
        using (var target = new SqliteConnection($"Data Source={targetPath};Pooling=False"))
        {
            source.Open();
            target.Open();
            source.BackupDatabase(target);
        }

        File.SetLastWriteTime(targetPath, DateTime.Now);
    }

    private static BackupFileEntry Entry(string path) => new(Path.GetFileName(path), path, File.GetLastWriteTime(path));
}
