using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace CommerceDeDetail;

public sealed class LoginStoredCredentials
{
    public string? Username { get; init; }

    public string? Password { get; init; }
}

/// <summary>
/// The remembered sign-in, in login.json beside the database by default; the password is kept
/// protected for the current Windows user.
/// </summary>
public sealed class LoginPreferencesService
{
    private readonly string path;

    public LoginPreferencesService(string? path = null)
    {
        this.path = path ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "CommerceDeDetail",
            "login.json");
    }

    public LoginStoredCredentials LoadRememberedCredentials()
    {
        try
        {
            var stored = File.Exists(path) ? JsonSerializer.Deserialize<StoredLogin>(File.ReadAllText(path)) : null;
            if (stored is null)
            {
                return new LoginStoredCredentials();
            }

            var password = string.IsNullOrEmpty(stored.ProtectedPassword)
                ? null
                : Encoding.UTF8.GetString(ProtectedData.Unprotect(
                    Convert.FromBase64String(stored.ProtectedPassword), null, DataProtectionScope.CurrentUser));
            return new LoginStoredCredentials { Username = stored.Username, Password = password };
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or FormatException or CryptographicException)
        {
            return new LoginStoredCredentials();
        }
    }

    /// <summary>
    /// Null for both clears what is remembered.
    /// </summary>
    public void SaveRememberedCredentials(string? username, string? password)
    {
        if (username is null && password is null)
        {
            if (File.Exists(path)) File.Delete(path);
            return;
        }

        var protectedPassword = string.IsNullOrEmpty(password)
            ? null
            : Convert.ToBase64String(ProtectedData.Protect(
                Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(new StoredLogin(username, protectedPassword)));
    }

    private sealed record StoredLogin(string? Username, string? ProtectedPassword);
}
