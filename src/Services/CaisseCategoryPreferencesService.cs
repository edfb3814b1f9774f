namespace CommerceDeDetail.Services;

/// <summary>
/// The till's quick categories, one a line in caisse-categories.txt of the given folder.
/// </summary>
public sealed class CaisseCategoryPreferencesService
{
    private readonly string path;

    public CaisseCategoryPreferencesService(string folder)
    {
        path = Path.Combine(folder, "caisse-categories.txt");
    }

    /// <summary>
    /// Null when nothing was ever saved, which means all categories.
    /// </summary>
    public HashSet<string>? Load()
    {
        return File.Exists(path)
            ? File.ReadAllLines(path).Where(line => line.Trim().Length > 0).Select(line => line.Trim()).ToHashSet(StringComparer.OrdinalIgnoreCase)
            : null;
    }

    public void Save(IReadOnlyList<string> categories)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllLines(path, categories);
    }
}
