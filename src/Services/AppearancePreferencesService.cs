namespace CommerceDeDetail;

public enum CaisseAppearance
{
    LightCatalogue,
    DarkCounter
}

/// <summary>
/// The till's appearance, kept by name in appearance.txt (in the data folder by default).
/// </summary>
public sealed class AppearancePreferencesService
{
    private readonly string path;

    public AppearancePreferencesService(string? path = null)
    {
        this.path = path ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CommerceDeDetail", "appearance.txt");
    }

    public CaisseAppearance Load() =>
        File.Exists(path) && Enum.TryParse<CaisseAppearance>(File.ReadAllText(path).Trim(), out var appearance) && Enum.IsDefined(appearance)
            ? appearance
            : CaisseAppearance.LightCatalogue;

    public void Save(CaisseAppearance appearance)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllText(path, appearance.ToString());
    }
}
