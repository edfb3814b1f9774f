using System.Security.Cryptography;
using System.Text.Json;

namespace CommerceDeDetail.Licensing;

/// <summary>
/// A licence key is the Base64url JSON of a LicensePayload, a dot, and the Base64url ECDSA P-256
/// (SHA-256) signature of that JSON. Only the public key is here: keys are issued by the
/// activation server.
/// </summary>
public static class LicenseService
{
    public const string CurrentVersion = "1";

    private const string PublicKey =
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAECooaPMmRNAqMG/AHG7esVnGhydzy+khMkMb78SSo9f/xbOF3xmeLFZ4RtEGW4MaxhVjUdJbxZZg8JsTT6CKBIg==";

    public static bool TryValidateLicense(string? licenseKey, string computerId, string establishmentName, out string error)
    {
        if (string.IsNullOrWhiteSpace(licenseKey))
        {
            error = "La clé de licence est vide.";
            return false;
        }

        byte[] payloadBytes;
        byte[] signature;
        LicensePayload? payload;
        try
        {
            var parts = licenseKey.Trim().Split('.');
            if (parts.Length != 2)
            {
                throw new FormatException();
            }

            payloadBytes = FromBase64Url(parts[0]);
            signature = FromBase64Url(parts[1]);
            payload = JsonSerializer.Deserialize<LicensePayload>(payloadBytes);
        }
        catch (Exception ex) when (ex is FormatException or JsonException)
        {
            payload = null;
            payloadBytes = signature = [];
        }

        if (payload is null)
        {
            error = "La clé de licence est mal formée.";
            return false;
        }

        using var ecdsa = ECDsa.Create();
        ecdsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(PublicKey), out _);
        if (!ecdsa.VerifyData(payloadBytes, signature, HashAlgorithmName.SHA256))
        {
            error = "La signature de la clé de licence est invalide.";
            return false;
        }

        error = payload switch
        {
            _ when !string.Equals(payload.ComputerId, computerId, StringComparison.OrdinalIgnoreCase)
                => "Cette licence a été émise pour un autre ordinateur.",
            _ when !string.Equals(payload.EstablishmentName?.Trim(), establishmentName.Trim(), StringComparison.OrdinalIgnoreCase)
                => "Cette licence a été émise pour un autre établissement.",
            _ when payload.Version != CurrentVersion => "Version de licence inconnue.",
            _ when payload.ExpiresAtUtc is DateTime expires && expires < DateTime.UtcNow => "La licence a expiré.",
            _ => string.Empty
        };
        return error.Length == 0;
    }

    private static byte[] FromBase64Url(string text)
    {
        var base64 = text.Replace('-', '+').Replace('_', '/');
        return Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
    }
}
