/*
 * Checks the startup gates: licence key validation, activation and the remembered login.
 */
using System.Text.Json;
using CommerceDeDetail.Licensing;

namespace CommerceDeDetail.Tests;

public class StartupTests
{
    [Fact]
    public void LicenseServiceRefusesEmptyMalformedAndUnsignedKeys()
    {
        // Each kind of refusal returns false with its own message: empty, malformed, then a bad
        // signature.
        Assert.False(LicenseService.TryValidateLicense(" ", "ABCDE", "Boutique", out var error));
        Assert.Contains("vide", error);

        Assert.False(LicenseService.TryValidateLicense("pas-une-clé", "ABCDE", "Boutique", out error));
        Assert.Contains("mal formée", error);

        var payload = JsonSerializer.SerializeToUtf8Bytes(new LicensePayload("1", "ABCDE", "Boutique", DateTime.UtcNow, null));
        // The key is the base64 of the JSON payload and the base64 of a signature, with padding
        // removed, joined by a dot. Here the payload is well formed but the signature was not made
        // for it, so the signature check is what refuses it.
        var forged = Convert.ToBase64String(payload).TrimEnd('=') + "." + Convert.ToBase64String(new byte[64]).TrimEnd('=');
        Assert.False(LicenseService.TryValidateLicense(forged, "ABCDE", "Boutique", out error));
        Assert.Contains("signature", error);
    }

    [Fact]
    public void ActivationIsNeededWithoutAnActivationFile()
    {
        using var folder = new TestFolder();
        // Without an activation file, the service reports that activation is required.
        Assert.False(new ActivationService(folder.File("activation.json")).IsActivated(out var error));
        Assert.Equal("Activation requise.", error);
    }

    [Fact]
    public void RememberedCredentialsAreEmptyUntilSavedAndCleared()
    {
        using var folder = new TestFolder();
        var preferences = new LoginPreferencesService(folder.File("login.json"));
        Assert.Null(preferences.LoadRememberedCredentials().Username);

        preferences.SaveRememberedCredentials("awa", null);
        Assert.Equal("awa", preferences.LoadRememberedCredentials().Username);

        // Saving null clears what was remembered, and both fields come back null.
        preferences.SaveRememberedCredentials(null, null);
        var cleared = preferences.LoadRememberedCredentials();
        Assert.Null(cleared.Username);
        Assert.Null(cleared.Password);
    }
}
