/*
 * Stores a licence activation as a small JSON file and checks it again later. Activate validates
 * the establishment name and key through LicenseService against this machine's ComputerId before
 * it writes the file. IsActivated reads the file back and runs that same validation with the
 * current ComputerId on every call.
 */
using System.IO;
using System.Text.Json;

namespace CommerceDeDetail.Licensing;

public sealed record ActivationRecord(string EstablishmentName, string LicenseKey);

public sealed class ActivationService
{
    private readonly string activationFilePath;

    public ActivationService(string? activationFilePath = null)
    {
        // With no path given, the file goes under the user's local application data folder, in a
        // CommerceDeDetail subfolder.
        this.activationFilePath = activationFilePath ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "CommerceDeDetail",
            "activation.json");
    }

    public string ComputerId => HardwareIdService.GetComputerId();

    public bool IsActivated(out string error)
    {
        error = string.Empty;

        try
        {
            if (!File.Exists(activationFilePath))
            {
                error = "Activation requise.";
                return false;
            }

            var json = File.ReadAllText(activationFilePath);
            var record = JsonSerializer.Deserialize<ActivationRecord>(json);
            // A file whose JSON is the literal null deserializes to a null record and ends here.
            if (record is null)
            {
                error = "Fichier d’activation invalide.";
                return false;
            }

            return LicenseService.TryValidateLicense(record.LicenseKey, ComputerId, record.EstablishmentName, out error);
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            error = "Impossible de lire l’activation.";
            return false;
        }
    }

    public bool Activate(string establishmentName, string licenseKey, out string error)
    {
        if (!LicenseService.TryValidateLicense(licenseKey, ComputerId, establishmentName, out error))
        {
            return false;
        }

        // Creates the folder first so the write works on first activation; write errors here are
        // not caught and reach the caller.
        Directory.CreateDirectory(Path.GetDirectoryName(activationFilePath)!);
        File.WriteAllText(
            activationFilePath,
            JsonSerializer.Serialize(new ActivationRecord(establishmentName.Trim(), licenseKey.Trim())));
        return true;
    }
}
