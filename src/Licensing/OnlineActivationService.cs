using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

namespace CommerceDeDetail.Licensing;

public sealed record OnlineActivationResult(bool IsValid, string Message);

/// <summary>
/// Asks the activation server, whose address is in COMMERCEDEDETAIL_ACTIVATION_URL, for a licence
/// key and stores it through ActivationService, which validates it.
/// </summary>
public sealed class OnlineActivationService
{
    public const string ServerUrlVariable = "COMMERCEDEDETAIL_ACTIVATION_URL";

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };
    private readonly ActivationService activation;
    private readonly string? serverUrl;

    public OnlineActivationService(ActivationService? activation = null, string? serverUrl = null)
    {
        this.activation = activation ?? new ActivationService();
        this.serverUrl = serverUrl ?? Environment.GetEnvironmentVariable(ServerUrlVariable);
    }

    public string ComputerId => activation.ComputerId;

    public Task<OnlineActivationResult> CheckAsync() =>
        Task.Run(() => new OnlineActivationResult(activation.IsActivated(out var error), error));

    public Task<OnlineActivationResult> ActivateAsync(string establishmentName, string licenseKey) =>
        RequestAsync("activate", establishmentName, licenseKey);

    public Task<OnlineActivationResult> StartTrialAsync(string establishmentName) =>
        RequestAsync("trial", establishmentName, string.Empty);

    private async Task<OnlineActivationResult> RequestAsync(string action, string establishmentName, string licenseKey)
    {
        if (string.IsNullOrWhiteSpace(establishmentName))
        {
            return new(false, "Le nom de l’établissement est obligatoire.");
        }

        if (string.IsNullOrWhiteSpace(serverUrl))
        {
            return new(false, $"Aucun serveur d’activation n’est configuré ({ServerUrlVariable}).");
        }

        ActivationReply? reply;
        try
        {
            using var response = await Http.PostAsJsonAsync(
                serverUrl.TrimEnd('/') + "/" + action,
                new ActivationRequest(ComputerId, establishmentName.Trim(), licenseKey.Trim()));
            reply = await response.Content.ReadFromJsonAsync<ActivationReply>();
            if (!response.IsSuccessStatusCode || string.IsNullOrWhiteSpace(reply?.LicenseKey))
            {
                return new(false, reply?.Message ?? $"Activation refusée ({(int)response.StatusCode}).");
            }
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException or InvalidOperationException or UriFormatException)
        {
            return new(false, "Serveur d’activation injoignable : " + ex.Message);
        }

        return activation.Activate(establishmentName, reply.LicenseKey, out var error)
            ? new(true, reply.Message ?? "Activation réussie.")
            : new(false, error);
    }

    private sealed record ActivationRequest(string ComputerId, string EstablishmentName, string LicenseKey);

    private sealed record ActivationReply(string? LicenseKey, string? Message);
}
