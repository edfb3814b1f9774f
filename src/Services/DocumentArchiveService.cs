namespace CommerceDeDetail.Services;

/// <summary>
/// Keeps a dated copy of each printed document.
/// </summary>
public sealed class DocumentArchiveService
{
    private readonly string folder;

    public DocumentArchiveService(string folder)
    {
        this.folder = folder;
    }

    public string Archive(string name, string text)
    {
        Directory.CreateDirectory(folder);
        var safeName = string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
        var path = Path.Combine(folder, $"{DateTime.Now:yyyyMMdd-HHmmss}-{safeName}.txt");
        File.WriteAllText(path, text);
        return path;
    }
}
