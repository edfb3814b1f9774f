using System.Text.Json;

namespace CommerceDeDetail.Services;

/// <summary>
/// The printer names chosen for receipts and for documents; null means the default printer.
/// </summary>
public sealed class PrinterPreferences
{
    public string? ReceiptPrinter { get; set; }

    public string? DocumentPrinter { get; set; }
}

public sealed class PrinterPreferencesService
{
    private readonly string path;

    public PrinterPreferencesService(string path)
    {
        this.path = path;
    }

    public PrinterPreferences Load()
    {
        try
        {
            return File.Exists(path) ? JsonSerializer.Deserialize<PrinterPreferences>(File.ReadAllText(path)) ?? new() : new();
        }
        catch (JsonException)
        {
            return new PrinterPreferences();
        }
    }

    public void Save(PrinterPreferences preferences)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllText(path, JsonSerializer.Serialize(preferences));
    }
}
